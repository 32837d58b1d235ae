/*
 * Game event that resets an Inspector-assigned GameEventTimeline through ResetTimeline when
 * activated, and does nothing if none is assigned.
 */
using UnityEngine;
using ELLEDEX.GenericGameEvents;

namespace ELLEDEX.Entities
{

    public class StopEventTimelineGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private GameEventTimeline m_eventTimeline;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (m_eventTimeline == null)
            {
                return;
            }

            m_eventTimeline.ResetTimeline();
        }        
    }
}
