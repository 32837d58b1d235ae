/*
 * Starts the configured timeline with this activation's interactor and owner; the timeline ignores
 * the call while it is already playing.
 */
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class StartEventTimelineGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private GameEventTimeline m_eventTimeline = null;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (m_eventTimeline == null)
                return;

            m_eventTimeline.StartPlayback(_goInteractor, _goEventOwner);
        }
    }
}
