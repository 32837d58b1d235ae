using WelroRix.Singletons;
using ELLEDEX.GenericGameEvents;
using WelroRix.Unity.EventManager;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class ChangeCameraFOVGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private bool m_bClearCameraFOVChange;
        [SerializeField]
        private float m_fCameraFOV;
        /// <summary>
        /// Values of 0 or less fall back to the camera controller's default smooth time.
        /// </summary>
        [SerializeField, Tooltip("If greater than 0, this Smooth Time is used instead of default value from Camera Controller.")] 
        private float m_fOverrideZoomSmoothTime = 0.4f;
        [SerializeField]
        private float m_fDuration;

        /// <summary>
        /// A null sender is used, and the event is broadcast to every camera rather than sent to
        /// one.
        /// </summary>
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // Triggers an event that is picked up by every camera individually, this is done since 
            // we need the individual camera settings for min and max fov to clamp the fov value
            // accordingly.
            MonoBehaviourSingleton<UnityEventManager<GeneralGameEvent>>.Instance.TriggerEvent(
                new ChangeCameraFOVEvent(null, m_fCameraFOV, m_fOverrideZoomSmoothTime, m_fDuration, m_bClearCameraFOVChange)
                );
        }
    }
}
