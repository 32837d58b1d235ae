using UnityEngine;

namespace WelroRix.Unity.AnimationRigging
{
    /// <summary>
    /// Moves the aim target of a look-at rig. With a look-at target set, not disabled and not
    /// moving, the aim target eases toward it; otherwise it eases back to a point straight ahead
    /// of the source transform.
    /// </summary>
    public class RigLookAtTarget : MonoBehaviour
    {
        [SerializeField, Tooltip("Transform the rig's aim constraint points at.")]
        private Transform m_tAimTarget;
        [SerializeField, Min(0f)] private float m_fForwardDistance = 2f;
        [SerializeField, Min(0f)] private float m_fSmoothTime = 0.15f;

        /// <summary>
        /// While true the rig looks ahead instead of at the target.
        /// </summary>
        public bool m_bMoving;

        /// <summary>
        /// While true the rig looks ahead instead of at the target.
        /// </summary>
        public bool m_bDisable;

        private Transform m_tSource;
        private Transform m_tLookAt;
        private Vector3 m_v3Velocity;

        /// <summary>
        /// The transform the rig looks from, usually the head's centre.
        /// </summary>
        public void SetSourceTransform(Transform _tSource)
        {
            m_tSource = _tSource;
        }

        public void SetLookAtTarget(Transform _tLookAt)
        {
            m_tLookAt = _tLookAt;
        }

        /// <summary>
        /// Clears the target and flags and puts the aim target straight ahead, so a reused visual
        /// starts looking forward.
        /// </summary>
        public void OnBeforeRecycle()
        {
            m_tLookAt = null;
            m_bMoving = false;
            m_bDisable = false;
            m_v3Velocity = Vector3.zero;

            if (m_tSource != null && m_tAimTarget != null)
            {
                m_tAimTarget.position = v3ForwardPoint;
            }
        }

        private Vector3 v3ForwardPoint => m_tSource.position + m_tSource.forward * m_fForwardDistance;

        private void LateUpdate()
        {
            if (m_tSource == null || m_tAimTarget == null)
            {
                return;
            }

            bool bLookAtTarget = m_tLookAt != null && !m_bDisable && !m_bMoving;
            Vector3 v3Goal = bLookAtTarget ? m_tLookAt.position : v3ForwardPoint;
            m_tAimTarget.position = Vector3.SmoothDamp(m_tAimTarget.position, v3Goal, ref m_v3Velocity, m_fSmoothTime);
        }
    }
}
