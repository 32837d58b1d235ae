/*
 * Counts enemy defeats in which the defeated enemy carries, or has recently shed, an effect group
 * owned by a player entity whose originating ability or ability chain has an artifact held by that
 * same player. StartInternal records the entities possessed by players one and two and subscribes
 * to BeforeEntityDefeatedEvent. Each event passes affiliation, scene-unload and defeat-restriction
 * filters before the artifact scan. A match raises the counter and OnTaskUpdated; on completion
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
    using ELLEDEX.EntityAbilities;
    using ELLEDEX.EntityAbilities.Chains;
    using ELLEDEX.TaskSystem;
    using Sirenix.OdinInspector;
    using UnityEngine;
    public class DefeatEntityAffectedByArtifact_SO : TaskBase_SO
    {
        /// <summary>
        /// Set in the inspector; picks which cause of defeat is accepted, and is read in
        /// bFitsDefeatRestrictions only for damage and special-effect defeats.
        /// </summary>
        [SerializeField] private DefeatEntityTask_SO.DefeatRestriction m_eDefeatRestriction;

        /// <summary>
        /// Filled in StartInternal; player two stays null without a second controller, and
        /// bAffectedByArtifactEffectGroup then returns false for it.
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

            // The handler stays registered until Dispose runs, either on completion or when called
            // from outside.
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<BeforeEntityDefeatedEvent>(BeforeEntityDefeated);
        }

        /// <summary>
        /// Cheap filters come first: non-enemy senders and scene-unload destruction are dropped
        /// before the restriction and effect-group scans.
        /// </summary>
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

            // Short-circuit OR skips player two's scan once player one matches, so one defeat adds
            // at most one to the counter.
            if (bAffectedByArtifactEffectGroup(m_playerOneEntity, _event.m_entitySender)
                || bAffectedByArtifactEffectGroup(m_playerTwoEntity, _event.m_entitySender))
            {
                IncreaseTaskCounter();
            }
        }

        /// <summary>
        /// True when the defeated entity has a removal-timeline entry or an active group owned by
        /// _checkEntity whose origin has an artifact in _checkEntity's EntityArtifacts; the
        /// timeline is scanned first and either scan returns on its first hit.
        /// </summary>
        private bool bAffectedByArtifactEffectGroup(Entity _checkEntity, Entity _defeatedEntity)
        {
            if (_checkEntity == null)
            {
                return false;
            }

            EntityArtifacts playerArtifacts = _checkEntity.SubComponent<EntityArtifacts>();
            EntityEffectHandler effectHandler = _defeatedEntity.SubComponent<EntityEffectHandler>();

            bool bEntityHasExpiredModifiedEffectGroup()
            {
                foreach (EffectGroupRemovalTimelineEntry removedEffectGroup in effectHandler.liEffectGroupRemovalTimeline)
                {
                    if (removedEffectGroup.EffectGroupOwner != _checkEntity)
                    {
                        continue;
                    }

                    // The origin may be a single ability or a chain; any other origin type matches
                    // neither branch and the loop moves on.
                    if (removedEffectGroup.OriginatedAbility is AbilityBase ability && playerArtifacts.bHasAnyArtifactForAbility(ability))
                    {
                        return true;
                    }
                    else if (removedEffectGroup.OriginatedAbility is AbilityChain abilityChain && playerArtifacts.bHasAnyArtifactForAbilityChain(abilityChain))
                    {
                        return true;
                    }
                }

                return false;
            }

            bool bEntityHasActiveModifiedEffectGroup()
            {
                foreach (EntityEffectGroup activeEffectGroup in effectHandler.liActiveEffectGroupInstances)
                {
                    if (activeEffectGroup.EntityOwner != _checkEntity)
                    {
                        continue;
                    }

                    // Active groups without usage data have no original ability to look up, so
                    // they are skipped.
                    if (activeEffectGroup.AbilityUsageData == null)
                    {
                        continue;
                    }

                    if (activeEffectGroup.AbilityUsageData.IOriginalAbility is AbilityBase ability && playerArtifacts.bHasAnyArtifactForAbility(ability))
                    {
                        return true;
                    }
                    else if (activeEffectGroup.AbilityUsageData.IOriginalAbility is AbilityChain abilityChain && playerArtifacts.bHasAnyArtifactForAbilityChain(abilityChain))
                    {
                        return true;
                    }
                }

                return false;
            }

            return bEntityHasExpiredModifiedEffectGroup() || bEntityHasActiveModifiedEffectGroup();
        }

        /// <summary>
        /// Returns false only for kill-zone defeats or a broken restriction; other destroy reasons,
        /// and restriction values other than CausedByPlayer and CausedBySelf, pass. Example:
        /// CausedByPlayer with a damage effect whose owner is not player-controlled returns false.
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
                        // of the effect that defeated it.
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
                        // A null original owner is never equal to the sender, so this check also
                        // rejects it.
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
        /// When the task completes, Dispose is called from inside the event callback, so the
        /// listener is removed while this event is still being handled.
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

            // The same method group as in StartInternal is passed, so the handler added there is
            // the one removed.
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<BeforeEntityDefeatedEvent>(BeforeEntityDefeated);
        }
    }
}
