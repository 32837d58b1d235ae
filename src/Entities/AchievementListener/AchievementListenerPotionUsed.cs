/*
 * Unlocks a milestone the first time the player finishes using a consumable ability in the Dungeon
 * state. It listens for stop-casting events on the entity event manager and filters them by game
 * state, sender and finish mode. It then inspects the sender's ability in use and, after
 * unlocking, calls StopListener. The listener may start only while the milestone is locked.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameState;
using ELLEDEX.PlayerProgression;
using UnityEngine;

namespace ELLEDEX.Entities.AchievementListener
{
    public class AchievementListenerPotionUsed : AchievementListenerBase
    {
        [SerializeField]
        private ProgressionMilestoneBase_SO m_potionUsedMilestone = null;
        
        
        
        protected override bool bCanStartListener()
        {
            return !ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_potionUsedMilestone);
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
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance?.AddListener<EntityStopCastingEvent>(OnEntityStopCastingEvent);
        }

        protected override void RemoveListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance?.RemoveListener<EntityStopCastingEvent>(OnEntityStopCastingEvent);
        }

        private void OnEntityStopCastingEvent(EntityStopCastingEvent _event)
        {
            if (GameStateManager.eGameState != GameStateManager.GameState.Dungeon)
                return;

            // Casts by non-player entities are skipped, as are casts that ended in any finish mode
            // other than FinishedAbility.
            if (!_event.m_entitySender.bIsPlayerEntity)
                return;

            if (_event.m_eFinishMode != EntityAbilityHandler.FinishUsingAbilityMode.FinishedAbility)
                return;
            
            // Whether the ability was consumable is read from the ability in use on the sender's
            // handler at the moment the event fires.
            if (_event.m_entitySender.SubComponent<EntityAbilityHandler>().AbilityDataInUse.IAbilityGetter.bIsConsumable)
            {
                ProgressionSaveData.bUnlockProgressionMilestone(m_potionUsedMilestone);

                StopListener();
            }
        }
    }
}
