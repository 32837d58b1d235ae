/*
 * Unlocks a milestone once the player holds more than one artifact while in the Dungeon state. It
 * subscribes to artifact-changed events on the player event manager singleton and calls
 * StopListener after unlocking. The listener may start only while the milestone is still locked.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameState;
using ELLEDEX.PlayerProgression;
using UnityEngine;

namespace ELLEDEX.Entities.AchievementListener
{
    public class AchievementListenerHoldArtifacts : AchievementListenerBase
    {
        [SerializeField]
        private ProgressionMilestoneBase_SO m_heldTwoArtifactsMilestone = null;

        
        
        protected override bool bCanStartListener()
        {
            return !ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_heldTwoArtifactsMilestone);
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
            // Because of ?., a missing event manager instance makes registration do nothing
            // instead of throwing.
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance?.AddListener<PlayerArtifactsChangedEvent>(OnPlayerArtifactsChangedEvent);
        }

        protected override void RemoveListener()
        {
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance?.RemoveListener<PlayerArtifactsChangedEvent>(OnPlayerArtifactsChangedEvent);
        }

        private void OnPlayerArtifactsChangedEvent(PlayerArtifactsChangedEvent _event)
        {
            if (GameStateManager.eGameState != GameStateManager.GameState.Dungeon)
                return;
            
            // Counts the artifact keys in the event's data. One key does nothing, while two or
            // more unlock the milestone; for example, Count 2 passes the > 1 test.
            if (_event.m_playerArtifactData.liArtifactDataKeys.Count > 1)
            {
                ProgressionSaveData.bUnlockProgressionMilestone(m_heldTwoArtifactsMilestone);

                StopListener();
            }
        }
    }
}
