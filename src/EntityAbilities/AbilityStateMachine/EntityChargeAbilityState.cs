/*
 * Runs an entity's charge phase of an ability. On entry it checks range, draws a line to a
 * targeted entity, starts a rumble lasting the charge time, applies charge movement and animator
 * settings, and interrupts if the activation cost can't be covered or a hard-locked target is
 * gone. Each update re-checks target and range, drains resource in fixed ticks, advances cast time
 * and broadcasts progress. Once charging is finished, and aiming is done where needed, it hands
 * off to the continuous or single-activation state, passing the overshoot as the start offset.
 * OnExitState removes what entry added and recycles target VFX, rumble and line.
 */
using ELLEDEX.AbilityStateMachine.States;
using ELLEDEX.Audio;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.InputUtils;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.AbilityStateMachine
{
    public class EntityChargeAbilityState : ChargeAbilityState<EntityAbilityHandler>
    {
        /// <summary>
        /// Time accumulated toward the next resource drain; it is seeded with the entry time offset
        /// and carries any remainder past one tick interval.
        /// </summary>
        private float m_fResourceTickTime;
        /// <summary>
        /// Resource drained per tick, computed once per entry after the base state has entered.
        /// </summary>
        private int m_iResourceDrainRate;
        /// <summary>
        /// Built once in the constructor and reused on every cast; its icon and charge-bar fields
        /// are overwritten before each trigger.
        /// </summary>
        private EntityStartCastingEvent m_startCastingEvent;
        private EntityUpdateCastEvent m_updateCastEvent;
        
        /// <summary>
        /// Rumble handle kept so OnExitState can stop it; it stays null if entry returned before
        /// starting it.
        /// </summary>
        private RumbleRuntimeData m_chargeRampRumble;
        private AbilityLine m_abilityLine;

        public EntityChargeAbilityState(EntityAbilityHandler _entityAbilityHandler, EntityAbilityStateMachine _abilityStateMachine) : base(_entityAbilityHandler, _abilityStateMachine)
        {
            // Event objects are bound to this entity for the state's lifetime rather than created
            // per cast.
            m_startCastingEvent = new EntityStartCastingEvent(_entityAbilityHandler.Entity, false, true);
            m_updateCastEvent = new EntityUpdateCastEvent(_entityAbilityHandler.Entity, false, true);
        }
        
        public override void OnEnterState(AbilityUsageData _abilityUsageData, float _fStartTimeOffset)
        {
            // Out of range on entry: nothing is set up, so none of the movement, animator or
            // rumble changes below take place.
            if (!bIsTargetInRange(_abilityUsageData, true))
                return;

            TryCreateAbilityLine(_abilityUsageData);
            
            // start paying for resource from the start of activation time
            m_fResourceTickTime = _fStartTimeOffset;
            
            // The rumble duration equals the charge time.
            m_chargeRampRumble = ControllerRumble.Instance.StartControllerRumble(m_abilityHandler.Entity.iPlayerId, RewiredControllerManager.Instance.RumbleConstants.ChargeAbilityRumble, _abilityUsageData.ActivationData.m_fChargeTime);
            
            // change move speed
            var characterController = m_abilityHandler.Entity.SubComponent<EntityCharacterController>();
            // Both the modifier kind and its custom speed are passed, and the same pair is removed
            // in OnExitState, so they must match.
            characterController.AddMovementModifier(_abilityUsageData.MovementData.m_eChargeMoveSpeedModifier, _abilityUsageData.MovementData.m_fCustomChargeMoveSpeed);
            TryAddStationaryMovementModifierOnStateEnter(_abilityUsageData, characterController);
            
            // Set animator params
            var entityAnimation = m_abilityHandler.Entity.SubComponent<EntityAnimation>();
            entityAnimation.SetBool(EntityAnimatorParameters.s_iIsChargingAnimParam, true);
            // Some abilities force a fixed power-charge level on the animator instead of leaving
            // it to the caster.
            if (_abilityUsageData.ActivationData.m_bSimulatePowerchargeLevel)
            {
                entityAnimation.SetInteger(EntityAnimatorParameters.s_iPowerChargeLevelAnimParam, _abilityUsageData.ActivationData.m_iSimulatedPowerchargeLevel);
            }
            SetBoolAnimParams(_abilityUsageData, entityAnimation, true);

            // Cost and target checks come after the movement and animator setup but before
            // base.OnEnterState, so a failed check skips the base entry, the start event and the
            // charge VFX.
            if (!m_abilityHandler.bHasEnoughResourceForAbility(_abilityUsageData.ActivationData.m_iActivationCost))
            {
                m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedOutOfResource);
                return;
            }
            
            if (bLostTarget(_abilityUsageData))
            {
                m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedTargetLoss);
                return;
            }

            base.OnEnterState(_abilityUsageData, _fStartTimeOffset);
            // Drain per tick is cost divided by charge time, times the tick interval, truncated by
            // the int cast; cost 30, charge 2 s, tick 0.5 s gives 15 per second times 0.5, which
            // is 7.5 and becomes 7.
            m_iResourceDrainRate = (int)((_abilityUsageData.ActivationData.m_iActivationCost / _abilityUsageData.ActivationData.m_fChargeTime) * GameConstants.GameConstants.Instance.EntityConstants.fManaGainTickRate);
            
            m_startCastingEvent.m_abilityIcon = _abilityUsageData.Ability.Icon;
            m_startCastingEvent.m_bShowChargeBar = _abilityUsageData.ActivationData.m_bShowChargeBar;
            m_updateCastEvent.m_bShowChargeBar = _abilityUsageData.ActivationData.m_bShowChargeBar;
            UnityEventManager<EntityEvent>.Instance.TriggerEvent(m_startCastingEvent);
            
            _abilityUsageData.m_vfxOnTargetInstance = SpawnParticleSystem(_abilityUsageData.ActivationData.m_vfxOnTarget, m_abilityHandler.tGetAbilityTarget());
            // Spawned unparented, so OnUpdateState moves it to the VFX anchor every frame.
            m_vfxCharge = SpawnUseAbilityParticleSystem(_abilityUsageData.ActivationData.m_vfxChargeOnSelf, m_abilityHandler.Entity.tUseAbilityVfxAnchor, false);
        }
        
        /// <summary>
        /// Sets every animator bool named by the ability to the given value, hashing each name; a
        /// null name is hashed as an empty string. The same list is set true on entry and false on
        /// exit.
        /// </summary>
        private void SetBoolAnimParams(AbilityUsageData _abilityUsageData, EntityAnimation _entityAnimation, bool _bValue)
        {
            if (_abilityUsageData.Ability.bActivateAnimatorBoolParameterDuringCast)
            {
                for (int i = 0; i < _abilityUsageData.Ability.arAnimatorBoolParameterDuringCast.Length; i++)
                {
                    _entityAnimation.SetBool(Animator.StringToHash(_abilityUsageData.Ability.arAnimatorBoolParameterDuringCast[i] ?? ""), _bValue);
                }
            }
        }        

        /// <summary>
        /// Only abilities with the Target targeting type get a line, drawn to the handler's current
        /// target entity.
        /// </summary>
        private void TryCreateAbilityLine(AbilityUsageData _abilityUsageData)
        {
            if (_abilityUsageData.TargetingData.m_eTargetingType != AbilityBase.TargetingType.Target)
                return;
            
            m_abilityLine = m_abilityStateMachine.TryCreateAbilityLineToAffectedEntity(_abilityUsageData.ActivationData.ChargeAbilityLine,
                                                                         m_abilityHandler.GetTargetEntity());
        }

        public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _fDeltaTime)
        {
            // Unlike entry, losing the target or range here interrupts the ability rather than
            // returning quietly.
            if (bLostTarget(_abilityUsageData) || !bIsTargetInRange(_abilityUsageData, false))
            {
                m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedTargetLoss);
                return;
            }
            
            UpdatePositionOfTransform(m_vfxCharge?.transform, m_abilityHandler.Entity.tUseAbilityVfxAnchor);
            m_abilityLine?.UpdateLineRendererPositions();
            // drain resources continuously while charging
            m_fResourceTickTime += _fDeltaTime;
            if (!bFinishedCharging)
            {
                // At most one tick is drained per frame; with a 0.5 s tick and a 0.7 s frame, one
                // drain happens and 0.2 s carries over to the next frame.
                if (m_fResourceTickTime >= GameConstants.GameConstants.Instance.EntityConstants.fManaGainTickRate)
                {
                    m_abilityHandler.bTryDrainResource(m_iResourceDrainRate);
                    m_fResourceTickTime -= GameConstants.GameConstants.Instance.EntityConstants.fManaGainTickRate;
                }
                
                // Cast time only advances during charging, so once charged it stays put while an
                // aimed ability waits for aiming to finish.
                m_fCurrentCastTime += _fDeltaTime;
                UpdateChargeProgress(_abilityUsageData);

                TryUpdateChargeLoopPitch(_abilityUsageData);
                
                // Progress is copied into the reused event before it is broadcast.
                m_updateCastEvent.m_fProgress = m_fChargeProgress;
                UnityEventManager<EntityEvent>.Instance.TriggerEvent(m_updateCastEvent);
            }
            
            
            // Aimed continuous abilities don't wait for aiming to finish before moving on.
            bool bIsAimedContinuousAbility = ((_abilityUsageData.TargetingData.bIsAimed) && (_abilityUsageData.ActivationData.bIsContinuousAbility));

            if (bFinishedCharging)
            {
                // The area preview is spawned on every frame after charging finishes, including
                // frames spent waiting for aiming.
                TrySpawnAreaPreviewVFX(_abilityUsageData);

                // Non-aimed abilities move on at once; aimed ones wait for the handler to report
                // aiming or power charging done, except aimed continuous ones.
                if (!_abilityUsageData.TargetingData.bIsAimed || m_abilityHandler.bFinishedAimingOrPowerCharging || bIsAimedContinuousAbility)
                {
                    if (_abilityUsageData.TargetingData.bIsAimed)
                    {
                        // For aimed abilities the cast time is clamped to the charge time, so the
                        // next state's offset below is zero and the time spent aiming isn't
                        // carried over.
                        m_fCurrentCastTime = m_fChargeTime;
                    }

                    if (_abilityUsageData.ActivationData.bIsContinuousAbility)
                    {
                        // The offset is the time charged past the charge time; with a 1.0 s charge
                        // and 1.03 s of cast time, the next state starts 0.03 s in.
                        m_abilityStateMachine.EnterState(m_abilityStateMachine.ContinuousAbilityState,
                                                         m_fCurrentCastTime - m_fChargeTime,
                                                         EntityAbilityHandler.FinishUsingAbilityMode.None);    
                    }
                    else
                    {
                        m_abilityStateMachine.EnterState(m_abilityStateMachine.SingleActivationAbilityState,
                                                         m_fCurrentCastTime - m_fChargeTime,
                                                         EntityAbilityHandler.FinishUsingAbilityMode.None);
                    }
                }
            }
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

        public override void OnExitState(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            var characterController = m_abilityHandler.Entity.SubComponent<EntityCharacterController>();
            characterController.RemoveMovementModifier(_abilityUsageData.MovementData.m_eChargeMoveSpeedModifier, _abilityUsageData.MovementData.m_fCustomChargeMoveSpeed);
            // OnExitState undoes each change made in OnEnterState: movement modifiers, the
            // charging bool and the ability's own animator bools.
            TryRemoveStationaryMovementModifierOnStaterExit(characterController);
            
            var entityAnimation = m_abilityHandler.Entity.SubComponent<EntityAnimation>();
            entityAnimation.SetBool(EntityAnimatorParameters.s_iIsChargingAnimParam, false);
            SetBoolAnimParams(_abilityUsageData, entityAnimation, false);

            base.OnExitState(_abilityUsageData, _eFinishAbilityMode);

            // Target VFX is spawned into the usage data on entry, so it is recycled through that
            // same reference.
            if (_abilityUsageData.m_vfxOnTargetInstance != null)
                RecycleParticleSystem(_abilityUsageData.ActivationData.m_vfxOnTarget, ref _abilityUsageData.m_vfxOnTargetInstance,
                                      true);

            if (m_chargeRampRumble != null)
                ControllerRumble.Instance.StopRumble(m_chargeRampRumble);

            if (m_abilityLine != null)
                m_abilityStateMachine.RecycleAbilityLine(ref m_abilityLine);
        }
        
        /// <summary>
        /// The area preview is placed on the ability target rather than on the caster.
        /// </summary>
        protected override Transform tGetAreaPreviewTarget()
        {
            return m_abilityHandler.tGetAbilityTarget();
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
