using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Encounter.DataConditions;
using ELLEDEX.GenericGameEvents;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// With the Is comparer, this is met while the timeline plays, and otherwise while it does not.
    /// </summary>
    public class GameEventTimelinePlayingCondition : EncounterDataConditionBase<IsComparer, GameEventTimeline>
    {
        #region State Check Override
        
        /// <summary>
        /// A missing timeline always makes the condition false, whatever the comparer.
        /// </summary>
        protected override bool bGetConditionMetStateInternal(Encounter.Encounter _checkTarget, Encounter.Encounter _checkSource = null)
        {
            // If the target is null return false
            if (m_eTCompareValue == null)
            {
                return false;
            }

            // check for a game event state that equals the provides state
            return m_eTCompareValue.bIsPlaying == (m_eTComparer == IsComparer.Is);
        }
        
        #endregion
        
        #region State Check Event Based 

        /// <summary>
        /// Only the finished event is listened to, so a timeline starting to play does not
        /// re-evaluate event based states.
        /// </summary>
        protected override void StartEventListener()
        {
            if (m_eTCompareValue == null)
            {
                return;
            }

            // register the check method to the event
            m_eTCompareValue.OnTimelineFinished += OnTimelineFinished;
        }

        // State Check event listener
        private void OnTimelineFinished()
        {
            // since this method is registered if the game event state is changed, the conditions need to be checked,
            // everything linked with the game event returns true, at the moment so does anything
            // only really notify the target, when the values also match the needed ones
            this.UpdateEventBasedConditionMetState();
        }

        /// <summary>
        /// Must stay paired with StartEventListener, so the timeline holds no stale delegate to
        /// this condition.
        /// </summary>
        protected override void StopEventListener()
        {
            if (m_eTCompareValue == null)
            {
                return;
            }

            // unregister the event
            m_eTCompareValue.OnTimelineFinished -= OnTimelineFinished;
        }
        
        #endregion
    }
}
