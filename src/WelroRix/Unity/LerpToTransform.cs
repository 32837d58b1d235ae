using UnityEngine;

namespace WelroRix.Unity
{
    /// <summary>
    /// Smoothly follows a target transform in world space. Initialize detaches this object from
    /// its parent and snaps it onto the target; afterwards it trails the target's position and
    /// rotation with the set smooth time.
    /// </summary>
    public class LerpToTransform : MonoBehaviour
    {
        [SerializeField, Min(0f)] private float m_fSmoothTime = 0.1f;

        private Transform m_tTarget;
        private Vector3 m_v3Velocity;

        public void Initialize(Transform _tTarget)
        {
            m_tTarget = _tTarget;
            m_v3Velocity = Vector3.zero;

            transform.SetParent(null, true);
            if (m_tTarget != null)
            {
                transform.SetPositionAndRotation(m_tTarget.position, m_tTarget.rotation);
            }
        }

        public void SetSmoothTime(float _fSmoothTime)
        {
            m_fSmoothTime = Mathf.Max(0f, _fSmoothTime);
        }

        private void LateUpdate()
        {
            if (m_tTarget == null)
            {
                return;
            }

            if (m_fSmoothTime <= 0f)
            {
                transform.SetPositionAndRotation(m_tTarget.position, m_tTarget.rotation);
                return;
            }

            Vector3 v3Position = Vector3.SmoothDamp(transform.position, m_tTarget.position, ref m_v3Velocity, m_fSmoothTime);
            // Same time constant as the position: the gap shrinks to about 37 % per smooth time.
            Quaternion qRotation = Quaternion.Slerp(transform.rotation, m_tTarget.rotation, 1f - (float)System.Math.Exp(-Time.deltaTime / m_fSmoothTime));
            transform.SetPositionAndRotation(v3Position, qRotation);
        }
    }
}
