using System;
using UnityEngine;

namespace WelroRix.Unity.Colliders
{
    /// <summary>
    /// Serialized description of one collider: its shape and the sizes that shape uses. It can
    /// create the matching engine collider on a GameObject or write its values into an existing
    /// one.
    /// </summary>
    [Serializable]
    public class GenericColliderData
    {
        /// <summary>
        /// EntityShaped follows the entity's model with a convex mesh collider built from the
        /// given mesh; ground detection needs another shape for it.
        /// </summary>
        public enum ColliderType
        {
            Box,
            Sphere,
            Capsule,
            Mesh,
            EntityShaped,
        }

        [SerializeField] private ColliderType m_eColliderType = ColliderType.Capsule;
        [SerializeField] private Vector3 m_v3Center = Vector3.zero;
        [SerializeField, Tooltip("Box only.")] private Vector3 m_v3Size = Vector3.one;
        [SerializeField, Tooltip("Sphere and capsule.")] private float m_fRadius = 0.5f;
        [SerializeField, Tooltip("Capsule only.")] private float m_fHeight = 2f;
        [SerializeField, Tooltip("Capsule axis: 0 = X, 1 = Y, 2 = Z.")] private int m_iDirection = 1;
        [SerializeField, Tooltip("Mesh and entity shaped.")] private Mesh m_mesh;
        [SerializeField, Tooltip("Mesh only; entity shaped colliders are always convex.")] private bool m_bConvex = true;
        [SerializeField] private bool m_bIsTrigger;

        public GenericColliderData()
        {
        }

        public GenericColliderData(GenericColliderData _other)
        {
            CopyFrom(_other);
        }

        public ColliderType eColliderType => m_eColliderType;
        public Vector3 v3Center => m_v3Center;
        public Vector3 v3Size => m_v3Size;
        public float fRadius => m_fRadius;
        public float fHeight => m_fHeight;
        public int iDirection => m_iDirection;
        public Mesh Mesh => m_mesh;
        public bool bConvex => m_eColliderType == ColliderType.EntityShaped || m_bConvex;
        public bool bIsTrigger => m_bIsTrigger;

        public void CopyFrom(GenericColliderData _other)
        {
            m_eColliderType = _other.m_eColliderType;
            m_v3Center = _other.m_v3Center;
            m_v3Size = _other.m_v3Size;
            m_fRadius = _other.m_fRadius;
            m_fHeight = _other.m_fHeight;
            m_iDirection = _other.m_iDirection;
            m_mesh = _other.m_mesh;
            m_bConvex = _other.m_bConvex;
            m_bIsTrigger = _other.m_bIsTrigger;
        }

        /// <summary>
        /// Scales center and sizes by the factor; a mesh keeps its own size.
        /// </summary>
        public void ScaleCollider(float _fScaleFactor)
        {
            m_v3Center *= _fScaleFactor;
            m_v3Size *= _fScaleFactor;
            m_fRadius *= _fScaleFactor;
            m_fHeight *= _fScaleFactor;
        }

        /// <summary>
        /// Adds a collider of this data's type to the GameObject and fills in the values.
        /// </summary>
        public Collider GenerateCollider(GameObject _go)
        {
            Collider collider;
            switch (m_eColliderType)
            {
                case ColliderType.Box:
                    collider = _go.AddComponent<BoxCollider>();
                    break;
                case ColliderType.Sphere:
                    collider = _go.AddComponent<SphereCollider>();
                    break;
                case ColliderType.Capsule:
                    collider = _go.AddComponent<CapsuleCollider>();
                    break;
                case ColliderType.Mesh:
                case ColliderType.EntityShaped:
                    collider = _go.AddComponent<MeshCollider>();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(m_eColliderType), m_eColliderType, null);
            }

            CopyDataToCollider(collider);
            return collider;
        }

        /// <summary>
        /// Writes the values that fit the collider's kind; values of other shapes are ignored.
        /// </summary>
        public void CopyDataToCollider(Collider _collider)
        {
            _collider.isTrigger = m_bIsTrigger;

            switch (_collider)
            {
                case BoxCollider boxCollider:
                    boxCollider.center = m_v3Center;
                    boxCollider.size = m_v3Size;
                    break;
                case SphereCollider sphereCollider:
                    sphereCollider.center = m_v3Center;
                    sphereCollider.radius = m_fRadius;
                    break;
                case CapsuleCollider capsuleCollider:
                    capsuleCollider.center = m_v3Center;
                    capsuleCollider.radius = m_fRadius;
                    capsuleCollider.height = m_fHeight;
                    capsuleCollider.direction = m_iDirection;
                    break;
                case MeshCollider meshCollider:
                    meshCollider.sharedMesh = m_mesh;
                    meshCollider.convex = bConvex;
                    break;
            }
        }
    }
}
