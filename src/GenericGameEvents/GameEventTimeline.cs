/*
 * Plays a list of game events on a timer that advances each frame. StartPlayback stores the
 * interactor and owner, then starts a coroutine that adds the frame delta to the playback time and
 * asks every entry whether its invoke time has been reached. An entry fires its event at most once
 * until it is reset. The timeline counts fired entries, and when that count equals the array
 * length it stops, resets all state and raises OnTimelineFinished. Calling StartPlayback while
 * already playing does nothing.
 */
using WelroRix.Unity.Extensions;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class GameEventTimeline : SerializedMonoBehaviour
    {
        [SerializeField]
        private GameEventEntry[] m_arTimeline = null;

        private bool m_bIsPlaying = false;
        /// <summary>
        /// Seconds since playback started, summed from Time.deltaTime, so it follows scaled game
        /// time.
        /// </summary>
        private float m_fPlaybackTime = 0.0f;
        /// <summary>
        /// Number of entries that have fired in this run; it is compared against the array length
        /// to detect the end.
        /// </summary>
        private int m_iEventsInvoked = 0;

        private GameObject m_goInteractor = null;
        private GameObject m_goEventOwner = null;

        /// <summary>
        /// Handle of the running playback coroutine, passed by ref to the extension helpers that
        /// start and stop it.
        /// </summary>
        private IEnumerator m_coroPlayback = null;

        public delegate void TimelineEvent();
        public event TimelineEvent OnTimelineStarted;
        public event TimelineEvent OnTimelineFinished;

        public bool bIsPlaying { get { return m_bIsPlaying; } }

        /// <summary>
        /// Drops all subscribers so the events hold no listeners once this component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            OnTimelineStarted = null;
            OnTimelineFinished = null;
        }

        private IEnumerator coroUpdatePlayback()
        {
            int iLength = m_arTimeline.Length;

            while(m_bIsPlaying)
            {
                // Update timer
                m_fPlaybackTime += Time.deltaTime;

                // Update entries and see if any wants to be triggered 
                // at this point
                for (int i = 0; i < iLength; i++)
                {
                    GameEventEntry timelineEvent = m_arTimeline[i];
                    if (timelineEvent == null)
                        continue;

                    // Example: entries at 0.5 and 1.0 seconds with playback time 0.6 means the
                    // first fires this frame and the second returns false until a later frame
                    // passes 1.0.
                    if (timelineEvent.bOnUpdate(m_fPlaybackTime, m_goInteractor, m_goEventOwner))
                    {
                        m_iEventsInvoked++;

                        // Finishing inside the loop ends playback in the same frame as the last
                        // entry fires.
                        if(m_iEventsInvoked == iLength)
                        {
                            FinishPlayback();
                            yield break;
                        }
                    }
                }

                yield return null;
            }
        }

        public void StartPlayback(GameObject _goInteractor, GameObject _goEventOwner = null, TimelineEvent _onFinishedCallback = null)
        {
            if (m_bIsPlaying)
                return;

            m_goInteractor = _goInteractor;
            m_goEventOwner = _goEventOwner;
            m_bIsPlaying = true;

            if(_onFinishedCallback != null)
            {
                OnTimelineFinished += _onFinishedCallback;
            }

            this.StartCoroutine(ref m_coroPlayback, coroUpdatePlayback());
        }

        /// <summary>
        /// Reset runs before OnTimelineFinished is raised, so handlers see a stopped timeline and
        /// may call StartPlayback again.
        /// </summary>
        private void FinishPlayback()
        {
            if (!m_bIsPlaying)
                return;

            this.StopCoroutine(ref m_coroPlayback);
            m_bIsPlaying = false;

            ResetTimeline();

            OnTimelineFinished?.Invoke();
        }

        /// <summary>
        /// Public, so it can also abort a running timeline; aborting this way does not raise
        /// OnTimelineFinished.
        /// </summary>
        public void ResetTimeline()
        {
            this.StopCoroutine(ref m_coroPlayback);

            m_bIsPlaying = false;
            m_fPlaybackTime = 0.0f;
            m_iEventsInvoked = 0;

            m_goInteractor = null;
            m_goEventOwner = null;

            for (int i = 0; i < m_arTimeline.Length; i++)
            {
                GameEventEntry timelineEvent = m_arTimeline[i];
                if (timelineEvent == null)
                    continue;

                timelineEvent.Reset();
            }
        }

        private class GameEventEntry
        {
            [SerializeField, TextArea(1,2)]
            private string m_strDescription = null;

            [SerializeField, Min(0.0f)]
            private float m_fInvokeTime = 0.0f;
            internal float fInvokeTime { get { return m_fInvokeTime; } }

            [OdinSerialize]
            private GenericGameEventBase m_gameEvent = null;

            private bool m_bHasInvokedEvent = false;

            /// <summary>
            /// Returns true only on the single call where the entry fires, which is what the
            /// timeline counts.
            /// </summary>
            public bool bOnUpdate(float _fTime, GameObject _goInteractor, GameObject _goEventOwner = null)
            {
                if (m_bHasInvokedEvent)
                    return false;

                if (_fTime < m_fInvokeTime)
                    return false;

                if (m_gameEvent != null)
                {
                    m_gameEvent.OnActivation(_goInteractor, _goEventOwner);
                }

                // An entry with no event still counts as fired once its time is reached.
                m_bHasInvokedEvent = true;
                return true;
            }

            public void Reset()
            {
                m_bHasInvokedEvent = false;
            }
        }
    }
}
