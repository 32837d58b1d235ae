/*
 * Runs an optional loading-screen fade in followed by an optional fade out, each with its own
 * transition type and list of events fired when that transition completes. With fade in enabled,
 * the fade out is started from the fade-in completion callback; with only fade out enabled, it
 * starts at once. The fade out waits only when auto fade out is on and its delay is positive,
 * using a coroutine on the shared Coroutiner; otherwise it starts immediately.
 */
using WelroRix.Unity;
using ELLEDEX.LoadingScreenSystem;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class LoadingScreenGameEvent : GenericGameEventBase
    {
        #region FadeIn
        [SerializeField]
        private bool m_bFadeIn = false;
        [OdinSerialize]
        private FadeInTransitionData m_fadeInTransition = null;

        /// <summary>
        /// Adds the black-screen choice, which only the fade-in request takes.
        /// </summary>
        private class FadeInTransitionData : TransitionData
        {
            [SerializeField]
            private bool m_bBlackScreenTransition = true;

            internal override void Start(GameObject _goInteractor, GameObject _goEventOwner, Action _finishedCallback = null)
            {
                LoadingScreen.RequestFadeIn(m_eTransitionType, () =>
                {
                    // Completion events run before the finished callback, so they have run before
                    // any fade out begins.
                    InvokeTransitionEvents(_goInteractor, _goEventOwner);

                    _finishedCallback?.Invoke();
                }, m_bBlackScreenTransition);
            }
        }
        #endregion
        #region FadeOut
        [SerializeField]
        private bool m_bFadeOut = false;

        [SerializeField]
        private bool m_bAutoFadeOut = true;
        [SerializeField]
        private float m_fAutoFadeOutDelay = 0.0f;

        [OdinSerialize]
        private FadeOutTransitionData m_fadeOutTransition = null;

        private class FadeOutTransitionData : TransitionData
        {
            /// <summary>
            /// Called from this class without a finished callback, so only the transition's own
            /// events follow the fade out.
            /// </summary>
            internal override void Start(GameObject _goInteractor, GameObject _goEventOwner, Action _finishedCallback = null)
            {
                LoadingScreen.RequestFadeOut(m_eTransitionType, () =>
                {
                    InvokeTransitionEvents(_goInteractor, _goEventOwner);

                    _finishedCallback?.Invoke();
                });
            }
        }
        #endregion
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // Fade in takes priority; if it is enabled but has no data, the fade-out branch is
            // checked instead.
            if(m_bFadeIn && m_fadeInTransition != null)
            {
                m_fadeInTransition.Start(_goInteractor, _goEventOwner, () =>
                {
                    OnFadeInCompleted(_goInteractor, _goEventOwner);
                });
            }
            else if(m_bFadeOut && m_fadeOutTransition != null)
            {
                // Reuses the fade-in completion path as the entry to the fade out, so delay
                // handling is the same in both cases.
                OnFadeInCompleted(_goInteractor, _goEventOwner);
            }
        }

        private void OnFadeInCompleted(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // Ends the chain when only a fade in is configured.
            if (!m_bFadeOut || m_fadeOutTransition == null)
                return;

            // Example: auto fade out on with a delay of 2 waits 2 seconds; a delay of 0, or auto
            // fade out off, starts the fade out at once.
            if (m_bAutoFadeOut && m_fAutoFadeOutDelay > 0.0f)
            {
                Coroutiner.Instance.StartCoroutine(coroFadeOutAfterDelay(_goInteractor, _goEventOwner));
            }
            else
            {
                m_fadeOutTransition.Start(_goInteractor, _goEventOwner);
            }
        }

        private IEnumerator coroFadeOutAfterDelay(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            // WaitForSeconds uses scaled time.
            yield return new WaitForSeconds(m_fAutoFadeOutDelay);

            m_fadeOutTransition.Start(_goInteractor, _goEventOwner);
        }

        /// <summary>
        /// Shared settings for one transition: its type and the events fired when it completes.
        /// </summary>
        private abstract class TransitionData
        {
            [SerializeField]
            protected TransitionType m_eTransitionType = TransitionType.Fade;

            [Tooltip("These Events are invoked when the transition has completed.")]
            [OdinSerialize]
            private GenericGameEventBase[] m_arEventsOnTransitionComplete = null;

            internal abstract void Start(GameObject _goInteractor, GameObject _goEventOwner, Action _finishedCallback = null);

            protected void InvokeTransitionEvents(GameObject _goInteractor, GameObject _goEventOwner)
            {
                // A null or empty list means the completion fires no events.
                if (m_arEventsOnTransitionComplete == null || m_arEventsOnTransitionComplete.Length == 0)
                    return;

                for (int i = 0, imax = m_arEventsOnTransitionComplete.Length; i < imax; i++)
                {
                    GenericGameEventBase gameEvent = m_arEventsOnTransitionComplete[i];

                    if(gameEvent != null)
                    {
                        gameEvent.OnActivation(_goInteractor, _goEventOwner);
                    }
                }
            }
        }
    }
}
