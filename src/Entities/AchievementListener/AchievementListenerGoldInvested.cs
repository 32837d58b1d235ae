/*
 * Unlocks a progression milestone the first time the player's credits resource is modified while
 * the game is in the Dungeon state. The listener may start only while that milestone is still
 * locked. It subscribes its handler to the static resource-modified event on the player
 * controller. After unlocking, it calls StopListener.
 */
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameState;
using ELLEDEX.PlayerProgression;
using UnityEngine;

namespace ELLEDEX.Entities.AchievementListener
{
    public class AchievementListenerGoldInvested : AchievementListenerBase
    {
        [SerializeField]
        private ProgressionMilestoneBase_SO m_anyCreditGainedMilestone = null;
        
        
        
        protected override bool bCanStartListener()
        {
            return !ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_anyCreditGainedMilestone);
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
            PlayerEntityController.OnPlayerResourceModified += OnPlayerResourceModified;
        }

        protected override void RemoveListener()
        {
            PlayerEntityController.OnPlayerResourceModified -= OnPlayerResourceModified;
        }


        private void OnPlayerResourceModified(PlayerResourceModifiedEvent _event)
        {
            // Modifications outside the Dungeon state, or of any resource other than credits, are
            // ignored. Neither the size nor the sign of the change is checked.
            if (GameStateManager.eGameState != GameStateManager.GameState.Dungeon)
                return;

            if (_event.m_eResourceType != PlayerResources.ResourceType.Credits)
                return;

            ProgressionSaveData.bUnlockProgressionMilestone(m_anyCreditGainedMilestone);

            StopListener();
        }
    }
}
