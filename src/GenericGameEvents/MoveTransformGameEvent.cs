/*
 * Instantly moves a Transform to a target pose when the event fires. The position and rotation
 * come either from another Transform's world pose or from serialized vectors, depending on the
 * target mode. A missing moved or target Transform is logged as an error and cancels the move.
 */
using ELLEDEX.GenericGameEvents;
using UnityEngine;
using UnityEngine.UI;
using WelroRix.Unity;

namespace ELLEDEX.GenericGameEvents
{
    public class MoveTransformGameEvent : GenericGameEventBase
    {
        #region Variables for Inspector Binding

        [SerializeField] private Transform m_tMoveTransform = null;
        [SerializeField] private TargetMode m_eTargetMode = TargetMode.Transform;
        [SerializeField] private Transform m_tTargetTransform = null;
        /// <summary>
        /// Read only in Vector mode, and treated as a world-space position.
        /// </summary>
        [SerializeField] private Vector3 m_v3TargetPosition = Vector3.zero;
        /// <summary>
        /// Euler angles in degrees, converted with Quaternion.Euler; read only in Vector mode.
        /// </summary>
        [SerializeField] private Vector3 m_v3TargetRotation = Vector3.zero;
        #endregion Variables for Inspector Binding
        /// <summary>
        /// Picks where the target pose comes from: Transform copies m_tTargetTransform's world
        /// pose, and Vector uses the two serialized vectors.
        /// </summary>
        private enum TargetMode
        {
            Transform,
            Vector
        }
        #region Methods
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if(m_tMoveTransform == null)
            {
                Debug.LogError("Missing Move Transform in MoveTransformGameEvent!");
                return;
            }

            Vector3 v3TargetPosition;
            Quaternion qTargetRotation;
            if(m_eTargetMode == TargetMode.Transform)
            {
                if(m_tTargetTransform == null)
                {
                    Debug.LogError("Missing Target Transform in MoveTransformGameEvent!");
                    return;
                }
                v3TargetPosition = m_tTargetTransform.position;
                qTargetRotation = m_tTargetTransform.rotation;
            }
            else
            {
                v3TargetPosition = m_v3TargetPosition;
                qTargetRotation = Quaternion.Euler(m_v3TargetRotation);
            }

            // Sets the world-space pose in a single call. For example, Vector mode with rotation
            // (0,90,0) turns the transform's forward axis to world +X.
            m_tMoveTransform.SetPositionAndRotation(v3TargetPosition, qTargetRotation);
        }
        #endregion
    }
}
