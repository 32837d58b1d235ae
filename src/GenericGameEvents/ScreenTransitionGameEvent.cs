/*
 * Plays a loading-screen transition and fires one list of events when the screen has faded in and
 * another when it has faded out again. Without waiting, the whole transition is requested in one
 * call with both callbacks. With waiting, only the fade in is requested; its callback fires the
 * fade-in events and starts a coroutine on the shared Coroutiner. That coroutine waits one fixed
 * update or the black-screen duration, then requests the fade out. The local functions capture the
 * activation's interactor and owner so both event lists receive them.
 */
using WelroRix.Unity;
using ELLEDEX.LoadingScreenSystem;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class ScreenTransitionGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private TransitionType m_eTransitionType = TransitionType.Fade;
        [SerializeField]
        private bool m_bBlackScreenTransition = true;

        [Tooltip("If true, the transition will not immediately fade out again but wait for a set amount of time.")]
        [SerializeField]
        private bool m_bWaitToFadeOut = false;
        /// <summary>
        /// Only used when waiting to fade out, and it takes precedence over the black-screen
        /// duration.
        /// </summary>
        [SerializeField]
        private bool m_bWaitForFixedUpdate = false;
        /// <summary>
        /// In seconds of scaled time; read only when waiting without the fixed-update option.
        /// </summary>
        [SerializeField, Min(0)]
        private float m_fBlackScreenDuration = 0.0f;

        [Tooltip("These Events are invoked when the transition has faded in and the screen is black.")]
        [OdinSerialize]
        private GenericGameEventBase[] m_arEventsOnTransitionFadeIn = null;

        [Tooltip("These Events are invoked when the transition has faded out and the screen is normal again.")]
        [OdinSerialize]
        private GenericGameEventBase[] m_arEventsOnTransitionFadeOut = null;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (m_bWaitToFadeOut)
            {
                // Start fade in transition first and invoke first events after fade in
                // is completed and start a timer to execute the fadeOut transition and 
                // second events

                LoadingScreen.RequestFadeIn(m_eTransitionType, () =>
                {
                    onFadeIn();
                    // The fade-in events run before the timer starts, so the wait is counted after
                    // they return.
                    Coroutiner.Instance.StartCoroutine(coroWaitToFadeOutTimer());
                }, m_bBlackScreenTransition);
            }
            else
            {
                // Start full transition and invoke the events at specified points
                LoadingScreen.RequestTransition(m_eTransitionType, m_bBlackScreenTransition, onFadeIn, onFadeOut);
            }

            // ################ LOCAL FUNCTIONS ################ //
            IEnumerator coroWaitToFadeOutTimer()
            {
                if(m_bWaitForFixedUpdate)
                {
                    yield return new WaitForFixedUpdate();
                }
                else
                {
                    yield return new WaitForSeconds(m_fBlackScreenDuration);
                }

                // The black-screen flag is not passed to the fade-out request.
                LoadingScreen.RequestFadeOut(m_eTransitionType, onFadeOut);
            }

            void onFadeIn() => invokeEvent(m_arEventsOnTransitionFadeIn);
            void onFadeOut() => invokeEvent(m_arEventsOnTransitionFadeOut);
                
            // Null lists, empty lists and null entries are skipped, so either list may be left
            // unset.
            void invokeEvent(GenericGameEventBase[] _arEvents)
            {
                if (_arEvents == null || _arEvents.Length == 0)
                    return;

                for (int i = 0, imax = _arEvents.Length; i < imax; i++)
                {
                    GenericGameEventBase gameEvent = _arEvents[i];

                    if(gameEvent != null)
                    {
                        gameEvent.OnActivation(_goInteractor, _goEventOwner);
                    }
                }
            }
        }
    }
}
