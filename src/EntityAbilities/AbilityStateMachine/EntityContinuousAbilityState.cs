/*
 * Runs an entity's channeling phase of an ability. Entry sets continuous movement and animator
 * state, interrupts on a lost hard-locked target, and otherwise hands over to the base state.
 * Activation on entry is free when the ability was charged, since the charge state drained
 * resource beforehand; otherwise it needs the full activation cost, and update-time activation
 * needs the channeling cost. For hard-lock abilities it listens for target-lock changes and
 * interrupts the cast when this entity loses its lock, unsubscribing when the ability stops and
 * again on exit. Exit removes the movement changes, clears animator bools one frame later and
 * recycles VFX, rumble and line.
 */
using ELLEDEX.AbilityStateMachine.States;
using ELLEDEX.Audio;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.InputUtils;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using System.Collections;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.AbilityStateMachine
{
    public class EntityContinuousAbilityState : ContinuousAbilityState<EntityAbilityHandler>
    {
        /// <summary>
        /// One-use flag: it is set on entry for charged abilities and cleared on activation, so
        /// only the entry activation can be free.
        /// </summary>
        private bool m_bFirstTickFree;
        /// <summary>
        /// Only the looping rumble is kept; the one-shot activation rumble is not stored and is
        /// never stopped here.
        /// </summary>
        private RumbleRuntimeData m_loopRumble;
        private AbilityLine m_abilityLine;
        
        public EntityContinuousAbilityState(EntityAbilityHandler _entityAbilityHandler, EntityAbilityStateMachine _abilityStateMachine) : base(_entityAbilityHandler, _abilityStateMachine)
        {
            
        }

        public override void OnEnterState(AbilityUsageData _abilityUsageData, float _fStartTimeOffset)
        {
            // Out of range on entry returns before any setup or listener registration.
            if (!bIsTargetInRange(_abilityUsageData, true))
                return;
            
            TryCreateAbilityLine(_abilityUsageData);

            // the first tick is free for charged abilities
            m_bFirstTickFree = _abilityUsageData.ActivationData.bIsChargedAbility;

            // change move speed for entity
            var characterController =  m_abilityHandler.Entity.SubComponent<EntityCharacterController>();
            characterController.AddMovementModifier(_abilityUsageData.MovementData.m_eContinuousMoveSpeedModifier, _abilityUsageData.MovementData.m_fCustomContinuousMoveSpeed);
            TryAddStationaryMovementModifierOnStateEnter(_abilityUsageData, characterController);
            
            // Set animator param
            var entityAnimation = m_abilityHandler.Entity.SubComponent<EntityAnimation>();
            entityAnimation.SetBool(EntityAnimatorParameters.s_iChannelAbilityAnimParam, true);
            if (_abilityUsageData.ActivationData.m_bSimulatePowerchargeLevel)
            {
                // Some abilities force a fixed power-charge level on the animator instead of
                // leaving it to the caster.
                m_abilityHandler.Entity.SubComponent<EntityAnimation>().SetInteger(EntityAnimatorParameters.s_iPowerChargeLevelAnimParam, _abilityUsageData.ActivationData.m_iSimulatedPowerchargeLevel);
            }
            
            // This check runs after the movement and animator setup, and before the listener is
            // added and the base entry runs.
            if (bLostTarget(_abilityUsageData))
            {
                m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedTargetLoss);
                return;
            }

            if (_abilityUsageData.TargetingData.bTargetLockModeIsHardLock)
            {
                // The listener is added only for hard-lock abilities; the same condition guards
                // its removal in OnBeforeStopAbility and OnExitState.
                UnityEventManager<PlayerEntityEvent>.Instance.AddListener<PlayerTargetLockChangedEvent>(OnPlayerTargetLockChanged);   
            }
            
            base.OnEnterState(_abilityUsageData, _fStartTimeOffset);
        }

        /// <summary>
        /// True only when the lock is hard, target switching is blocked while casting, and the
        /// entity's cursor has no snap target.
        /// </summary>
        private bool bLostTarget(AbilityUsageData _abilityUsageData)
        {
            return (_abilityUsageData.TargetingData.bTargetLockModeIsHardLock && 
                    _abilityUsageData.TargetingData.m_bBlockTargetSwitchWhileCasting && 
                    (m_abilityHandler.Entity.EntityCursor.CurrentSnapTargetEntity == null));
        }

        /// <summary>
        /// Only abilities with the Target targeting type get a line, using the continuous line
        /// prefab and drawn to the handler's current target entity.
        /// </summary>
        private void TryCreateAbilityLine(AbilityUsageData _abilityUsageData)
        {
            if (_abilityUsageData.TargetingData.m_eTargetingType != AbilityBase.TargetingType.Target)
                return;
            
            m_abilityLine = m_abilityStateMachine.TryCreateAbilityLineToAffectedEntity(_abilityUsageData.ActivationData.ContinuousAbilityLine,
                                                                       m_abilityHandler.GetTargetEntity());
        }

        protected override bool bCanActivateOnEnterState(AbilityUsageData _abilityUsageData)
        {
            // If the first tick is not free, the ability only activates if the activation cost can be paid.
            if (m_bFirstTickFree || m_abilityHandler.bTryDrainResource(_abilityUsageData.ActivationData.m_iActivationCost))
                return true;
            return false;
        }
        
        protected override void ActivateOnEnterState(AbilityUsageData _abilityUsageData)
        {
            m_bFirstTickFree = false;
            
            // The activation VFX is not stored, while the looping VFX is kept in m_vfxContinuous.
            SpawnUseAbilityParticleSystem(_abilityUsageData.ActivationData.m_vfxActivateOnSelf, m_abilityHandler.Entity.tUseAbilityVfxAnchor, true);
            m_vfxContinuous = SpawnUseAbilityParticleSystem(_abilityUsageData.ActivationData.m_vfxContinuousOnSelf, m_abilityHandler.Entity.tUseAbilityVfxAnchor);
            
            ControllerRumble.Instance.StartControllerRumble(m_abilityHandler.Entity.iPlayerId, RewiredControllerManager.Instance.RumbleConstants.AbilityActivationRumble, -1);
            m_loopRumble = ControllerRumble.Instance.StartControllerRumble(m_abilityHandler.Entity.iPlayerId, RewiredControllerManager.Instance.RumbleConstants.ContinuousAbilityCastingRumble, -1);
            
            base.ActivateOnEnterState(_abilityUsageData);
        }

        /// <summary>
        /// Events come from every player, so any sender other than this entity is ignored; only
        /// losing the lock during a cast sequence interrupts.
        /// </summary>
        private void OnPlayerTargetLockChanged(PlayerTargetLockChangedEvent _event)
        {
            if (_event.m_entitySender != m_abilityHandler.Entity)
                return;

            if (!_event.m_bLockedOnTarget)
            {
                if (m_abilityHandler.bInCastSequence)
                {
                    m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedTargetLoss);
                }
            }
        }

        protected override bool bCanActivateOnUpdateState(AbilityUsageData _abilityUsageData)
        {
            // Update-time activation happens only if the channeling cost can be drained this time.
            if (m_abilityHandler.bTryDrainResource(_abilityUsageData.ActivationData.m_iChannelingCost))
                return true;
            return false;
        }

        public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _fDeltaTime)
        {
            // Out of range here skips the line refresh and the base update for this frame, without
            // interrupting.
            if (!bIsTargetInRange(_abilityUsageData, true))
                return;
            
            m_abilityLine?.UpdateLineRendererPositions();
            base.OnUpdateState(_abilityUsageData, _fDeltaTime);
        }

        protected override void OnBeforeStopAbility(AbilityUsageData _abilityUsageData)
        {
            if (_abilityUsageData.TargetingData.bTargetLockModeIsHardLock)
            {
                UnityEventManager<PlayerEntityEvent>.Instance.RemoveListener<PlayerTargetLockChangedEvent>(OnPlayerTargetLockChanged);   
            }
        }

        public override void OnExitState(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            var characterController = m_abilityHandler.Entity.SubComponent<EntityCharacterController>();
            characterController.RemoveMovementModifier(_abilityUsageData.MovementData.m_eContinuousMoveSpeedModifier, _abilityUsageData.MovementData.m_fCustomContinuousMoveSpeed);
            TryRemoveStationaryMovementModifierOnStaterExit(characterController);

            // Runs on the shared coroutine host, so the animator reset still happens after this
            // state has exited.
            Coroutiner.Instance.StartCoroutine(coroDelayAnimationParameters());

            base.OnExitState(_abilityUsageData, _eFinishAbilityMode);
            
            if (_abilityUsageData.TargetingData.bTargetLockModeIsHardLock)
            {
                UnityEventManager<PlayerEntityEvent>.Instance.RemoveListener<PlayerTargetLockChangedEvent>(OnPlayerTargetLockChanged);   
            }
            
            if (_abilityUsageData.m_vfxOnTargetInstance != null)
                RecycleParticleSystem(_abilityUsageData.ActivationData.m_vfxOnTarget, ref _abilityUsageData.m_vfxOnTargetInstance, false);

            if (m_loopRumble != null)
                ControllerRumble.Instance.StopRumble(m_loopRumble);

            if (m_abilityLine != null)
                m_abilityStateMachine.RecycleAbilityLine(ref m_abilityLine);
        }

        /// <summary>
        /// Waits one frame (yield return null) before clearing the continuous and channel animator
        /// bools.
        /// </summary>
        private IEnumerator coroDelayAnimationParameters()
        {
            yield return null;
            m_abilityHandler.Entity.SubComponent<EntityAnimation>().SetBool(EntityAnimatorParameters.s_iContinuousAbilityAnimParam, false);
            m_abilityHandler.Entity.SubComponent<EntityAnimation>().SetBool(EntityAnimatorParameters.s_iChannelAbilityAnimParam, false);
        }
        
        /// <summary>
        /// The target transform argument is ignored; the entity spawns the VFX at its own anchor,
        /// parented or not according to the flag.
        /// </summary>
        protected override AutoRecycleParticleSystem SpawnUseAbilityParticleSystem(AutoRecycleParticleSystem _prefab, 
                                                                                   Transform _tTarget, bool _bParented = true)
        {
            return m_abilityHandler.Entity.SpawnUseAbilityVfx(_prefab, _bParented);
        }
    }
}
