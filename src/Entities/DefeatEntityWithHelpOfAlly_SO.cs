/*
 * Counts enemy defeats in which the defeated enemy carries, or has shed, an effect group owned by
 * a player entity and at least one group owned by another entity that counts as friendly for that
 * player. StartInternal records the entities of players one and two and subscribes to
 * BeforeEntityDefeatedEvent. Each event passes affiliation, scene-unload and defeat-restriction
 * filters before the ally scan. A match raises the counter and OnTaskUpdated; on completion
 * OnTaskCompleted fires and Dispose removes the listener. The recorded player entities keep the
 * values they had at start.
 */
namespace ELLEDEX.Entities
{
    using WelroRix.Singletons;
    using WelroRix.Unity.EventManager;
    using ELLEDEX.Entities.Effects.EffectGroup;
    using ELLEDEX.Entities.PossessionSystem;
    using ELLEDEX.Entities.SubComponents;
    using ELLEDEX.Entities.Tasks;
    using ELLEDEX.EntityAffiliations;
    using ELLEDEX.TaskSystem;
    using UnityEngine;
    using static ELLEDEX.Entities.EntityDataEnums;

    public class DefeatEntityWithHelpOfAlly_SO : TaskBase_SO
    {
        /// <summary>
        /// Set in the inspector; read in bFitsDefeatRestrictions only for damage and special-effect
        /// defeats.
        /// </summary>
        [SerializeField] private DefeatEntityTask_SO.DefeatRestriction m_eDefeatRestriction;

        /// <summary>
        /// Player two stays null without a second controller, and the scan then returns false for
        /// it.
        /// </summary>
        private Entity m_playerOneEntity = null;
        private Entity m_playerTwoEntity = null;

        protected override void StartInternal()
        {
            // Controller 0 is used without a null check, so a first player controller must exist
            // before the task starts.
            PlayerEntityController playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0);
            m_playerOneEntity = playerController.CurrentPossessedEntity;

            playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(1);
            if (playerController != null)
            {
                m_playerTwoEntity = playerController.CurrentPossessedEntity;
            }

            // The handler stays registered until Dispose runs.
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<BeforeEntityDefeatedEvent>(BeforeEntityDefeated);
        }

        private void BeforeEntityDefeated(BeforeEntityDefeatedEvent _event)
        {
            if (_event.m_entitySender.DataSheet.eAffiliation != EntityDataEnums.Affiliation.Enemy)
            {
                return;
            }

            if (_event.m_destroyData.m_eDestroyReason == EntityDestroyData.DestroyReason.SceneUnloaded)
            {
                return;
            }

            if (bFitsDefeatRestrictions(_event) == false)
            {
                return;
            }

            // Short-circuit OR means one defeat adds at most one, even when both players qualify.
            if (bAffectedByArtifactEffectGroup(m_playerOneEntity, _event.m_entitySender)
                || bAffectedByArtifactEffectGroup(m_playerTwoEntity, _event.m_entitySender))
            {
                IncreaseTaskCounter();
            }
        }

        /// <summary>
        /// Despite its name, this checks for player-plus-ally involvement and no artifacts; it
        /// returns false for a null _checkEntity.
        /// </summary>
        private bool bAffectedByArtifactEffectGroup(Entity _checkEntity, Entity _defeatedEntity)
        {
            if (_checkEntity == null)
            {
                return false;
            }

            EntityEffectHandler effectHandler = _defeatedEntity.SubComponent<EntityEffectHandler>();

            // Both the removal timeline and the active groups feed one flag and one counter, so
            // the player's group and the ally's group may come from different lists.
            bool bEntityHasExpiredOrActiveEffectGroupByAlly()
            {
                bool bHasBeenAffTectedByCompanion = false;
                int iFriendlyDispositionAmount = 0;
                foreach (EffectGroupRemovalTimelineEntry removedEffectGroup in effectHandler.liEffectGroupRemovalTimeline)
                {
                    // Groups without an owner count neither as the player's nor as an ally's.
                    if (removedEffectGroup.EffectGroupOwner == null)
                    {
                        continue;
                    }

                    if (removedEffectGroup.EffectGroupOwner == _checkEntity)
                    {
                        bHasBeenAffTectedByCompanion = true;
                    }
                    else
                    {
                        // Every group owned by someone else is tested, so one ally with two groups
                        // adds two to the counter; only reaching one matters.
                        evaluateDispositionStateAfterModifiedEffectGroupTermination(ref iFriendlyDispositionAmount, _checkEntity, removedEffectGroup.EffectGroupOwner);
                    }
                }

                foreach (EntityEffectGroup activeEffectGroup in effectHandler.liActiveEffectGroupInstances)
                {
                    if (activeEffectGroup.EntityOwner == null)
                    {
                        continue;
                    }

                    if (activeEffectGroup.EntityOwner == _checkEntity)
                    {
                        bHasBeenAffTectedByCompanion = true;
                    }
                    else
                    {
                        evaluateDispositionStateAfterModifiedEffectGroupTermination(ref iFriendlyDispositionAmount, _checkEntity, activeEffectGroup.EntityOwner);
                    }
                }

                // Example: the timeline holds a player group and an ally group judged Friendly,
                // giving true and 1, so the result is true; with only the player's own groups the
                // counter stays 0 and the result is false.
                return bHasBeenAffTectedByCompanion && iFriendlyDispositionAmount >= 1;
            }

            // Static local function: it captures nothing, so the counter is passed by ref and the
            // entities as arguments.
            static void evaluateDispositionStateAfterModifiedEffectGroupTermination(ref int _iFriendlyDispositionAmount, Entity _checkEntity, Entity _effectOwner)
            {
                // The disposition is requested for the pair in the order player, then effect
                // owner.
                Disposition dispositionAfterApplyingModifiedEffectGroup = MonoBehaviourSingleton<EntityManager>.Instance.eGetEntityDisposition(_checkEntity, _effectOwner);

                // A group counts only when the Friendly preset flag is present in the returned
                // disposition.
                if (EntityDispositionHelper.bDispositionPresetHasFlag(EntityDataEnums.DispositionPreset.Friendly, dispositionAfterApplyingModifiedEffectGroup))
                {
                    _iFriendlyDispositionAmount += 1;
                }
            }

            return bEntityHasExpiredOrActiveEffectGroupByAlly();
        }

        /// <summary>
        /// Returns false only for kill-zone defeats or a broken restriction; other destroy reasons
        /// and other restriction values pass.
        /// </summary>
        private bool bFitsDefeatRestrictions(BeforeEntityDefeatedEvent _event)
        {
            switch (_event.m_destroyData.m_eDestroyReason)
            {
                case EntityDestroyData.DestroyReason.DamageOrHitpointEffect:

                    if (m_eDefeatRestriction == DefeatEntityTask_SO.DefeatRestriction.CausedByPlayer)
                    {
                        if (_event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOwner == null || _event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOwner.bIsPlayerEntityOrControlledByPlayer == false)
                        {
                            return false;
                        }
                    }
                    else if (m_eDefeatRestriction == DefeatEntityTask_SO.DefeatRestriction.CausedBySelf)
                    {
                        // CausedBySelf passes only when the defeated enemy is the original owner
                        // of the damaging effect.
                        if (_event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOriginalOwner == null || _event.m_entitySender != _event.m_destroyData.m_entityDamageOrHitpointEffectImplementation.EntityOriginalOwner)
                        {
                            return false;
                        }
                    }

                    break;
                case EntityDestroyData.DestroyReason.KillZone:

                    return false;

                case EntityDestroyData.DestroyReason.SpecialEffect:

                    if (m_eDefeatRestriction == DefeatEntityTask_SO.DefeatRestriction.CausedByPlayer)
                    {
                        if (_event.m_destroyData.m_entitySpecialEffectImplementation.EntityOwner == null || _event.m_destroyData.m_entitySpecialEffectImplementation.EntityOwner.bIsPlayerEntityOrControlledByPlayer == false)
                        {
                            return false;
                        }
                    }
                    else if (m_eDefeatRestriction == DefeatEntityTask_SO.DefeatRestriction.CausedBySelf)
                    {
                        // A null original owner is never equal to the sender, so it is rejected
                        // here too.
                        if (_event.m_entitySender != _event.m_destroyData.m_entitySpecialEffectImplementation.EntityOriginalOwner)
                        {
                            return false;
                        }
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// On completion Dispose runs from inside the event callback and removes the listener
        /// mid-handling.
        /// </summary>
        private void IncreaseTaskCounter()
        {
            m_iCurrentAmount++;

            OnTaskUpdated?.Invoke(this);

            if (bIsCompleted())
            {
                OnTaskCompleted?.Invoke(this);
                Dispose();
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            // Matches the method group added in StartInternal.
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<BeforeEntityDefeatedEvent>(BeforeEntityDefeated);
        }
    }
}
