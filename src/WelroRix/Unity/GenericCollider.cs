using UnityEngine;
using WelroRix.Unity.Colliders;

namespace WelroRix.Unity
{
    /// <summary>
    /// Creates its GameObject's collider from serialized data when asked, so the shape is set up
    /// as data rather than as a collider component.
    /// </summary>
    public class GenericCollider : MonoBehaviour
    {
        [SerializeField] private GenericColliderData m_colliderData = new GenericColliderData();

        private Collider m_collider;

        /// <summary>
        /// Centre of the collider in the GameObject's local space.
        /// </summary>
        public Vector3 v3ColliderCenter => m_colliderData.v3Center;

        /// <summary>
        /// Creates the collider on the first call; later calls write the data into it again.
        /// </summary>
        public void GenerateCollider()
        {
            if (m_collider == null)
            {
                m_collider = m_colliderData.GenerateCollider(gameObject);
            }
            else
            {
                m_colliderData.CopyDataToCollider(m_collider);
            }
        }
    }
}
