/*
 * Sends camera focus settings through the general game event channel. If the clear option is set,
 * the settings are zeroed first. With a positive duration, a coroutine on the shared Coroutiner
 * waits that long and then sends a focus event with null and zero values to reset the camera.
 */
using System;
using System.Collections;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    [System.Serializable]
    public class CameraFocusGameEvent : GenericGameEventBase
    {
        [SerializeField] bool m_bClearCameraFocusOverride;
        [SerializeField] Transform m_tCameraFocusTransform;
        [SerializeField] float m_fCameraAnchorSmoothTime;
        [SerializeField] float m_fCameraFOV;
        [SerializeField] float m_fZoomSmoothTime;

        [SerializeField] float m_fDuration = 0f;
        
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // Clear all the custom camera focus settings if necessary.
            if (m_bClearCameraFocusOverride)
            {
                // Clearing overwrites the serialized fields themselves, so the configured focus
                // stays cleared on every later activation of this instance.
                m_tCameraFocusTransform = null;
                m_fCameraAnchorSmoothTime = 0f;
                m_fCameraFOV = 0f;
                m_fZoomSmoothTime = 0f;
            }
            // Send Focus settings to Camera script.
            UnityEventManager<GeneralGameEvent>.Instance.TriggerEvent(
                new SetCameraFocusEvent(
                    _goInteractor, 
                    m_tCameraFocusTransform, 
                    m_fCameraAnchorSmoothTime, 
                    m_fCameraFOV, 
                    m_fZoomSmoothTime
                )
            );
            // Each activation starts its own reset coroutine, and a later activation does not stop
            // any of them.
            if (m_fDuration > 0)
            {
                MonoBehaviourSingletonLazy<Coroutiner>.Instance.StartCoroutine(coroResetFocusAfterDuration());
            }
        }

        IEnumerator coroResetFocusAfterDuration()
        {
            // m_fDuration is read when the coroutine starts, so the wait uses the value at that
            // moment.
            yield return new WaitForSeconds(m_fDuration);
            
            // Clear the focus on Camera.
            UnityEventManager<GeneralGameEvent>.Instance.TriggerEvent(
                new SetCameraFocusEvent(
                    null, 
                    null, 
                    0f,
                    0f,
                    0f
                )
            );
        }
    }
}
