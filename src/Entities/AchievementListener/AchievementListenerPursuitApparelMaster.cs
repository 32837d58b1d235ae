/*
 * Unlocks a milestone when the progression save data reports that all non-default customization
 * pieces are unlocked, then calls StopListener. Unlike the other listeners it has no game-state
 * check, so this event unlocks the milestone in any state. The listener may start only while the
 * milestone is locked.
 */
using ELLEDEX.PlayerProgression;
using UnityEngine;

namespace ELLEDEX.Entities.AchievementListener
{
    public class AchievementListenerPursuitApparelMaster : AchievementListenerBase
    {
        [SerializeField]
        private ProgressionMilestoneBase_SO m_pursuitApparelMasterMilestone = null;
        
        
        
        protected override bool bCanStartListener()
        {
            return !ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_pursuitApparelMasterMilestone);
        }

        protected override void StartListener()
        {
            base.StartListener();
        }

        protected override void StopListener()
        {
            base.StopListener();
        }

        protected override void AddListener()
        {
            // This subscribes to a static event on the save data, so RemoveListener has to
            // unsubscribe the same handler.
            ProgressionSaveData.OnAllNonDefaultCustomizationPiecesUnlocked += OnAllNonDefaultCustomizationPiecesUnlocked;
        }

        private void OnAllNonDefaultCustomizationPiecesUnlocked()
        {
            ProgressionSaveData.bUnlockProgressionMilestone(m_pursuitApparelMasterMilestone);

            StopListener();
        }

        protected override void RemoveListener()     
        {
            ProgressionSaveData.OnAllNonDefaultCustomizationPiecesUnlocked -= OnAllNonDefaultCustomizationPiecesUnlocked;
        }
    }
}
