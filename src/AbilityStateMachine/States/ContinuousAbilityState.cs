/*
 * State for continuous and channeled abilities. On entry it marks the usage data as having reached
 * an activation state, picks a room or scripted target, caches the current ability target and
 * spawns the on-target effect. It then chooses the tick interval and activates once straight away,
 * or interrupts as out of resource if a subclass refuses. Each update first checks for a hard-lock
 * target loss. If the target holds, it advances two timers: a tick accumulator that can
 * re-activate the ability every interval, and a channel timer that finishes a channeled ability
 * once its channel time passes. Exit recycles the particles, plays the end sound and stops the
 * loop.
 */
namespace ELLEDEX.AbilityStateMachine.States
{
    using Audio;
    using EntityAbilities;
    using GameConstants;
    using Entities.SubComponents;
    using LB_ObjectPooling.Unity.AutoRecycleComponents;
    using UnityEngine;

    /// <summary>
    /// Base State when the ability type is Continuous.
    /// </summary>
    public class ContinuousAbilityState<TAbilityHandler> : GenericAbilityStateBase<TAbilityHandler> where TAbilityHandler : class, IAbilityHandler
    {
        /// <summary>
        /// Target captured on entry. Under hard lock, bShouldInterrupt treats its loss, or a change
        /// of the handler's target, as target loss.
        /// </summary>
        protected Transform m_tAbilityTargetCache;

        /// <summary>
        /// On-target particle instance. It is spawned at most once, because of the null check, and
        /// recycled on exit.
        /// </summary>
        protected AutoRecycleParticleSystem m_vfxOnTargetInstance;

        /// <summary>
        /// Self-attached continuous particle instance, recycled on exit when set.
        /// </summary>
        protected AutoRecycleParticleSystem m_vfxContinuous;

        /// <summary>
        /// Handle returned by PlayLoopSfx; it is stopped through TryStopLoopSfx on exit.
        /// </summary>
        protected AutoRecycleAudioSource m_sfxContinuous;

        /// <summary>
        /// Total time in this state including the start offset. It is compared to the channel time
        /// to end channeled abilities.
        /// </summary>
        protected float m_fChannelTimer;

        /// <summary>
        /// Tick accumulator. On each tick the interval is subtracted rather than the value reset,
        /// so leftover time carries into the next tick.
        /// </summary>
        protected float m_fContinuousTime;

        /// <summary>
        /// Seconds between ticks: the ability's own value if it sets a custom tick rate, otherwise
        /// the shared constant.
        /// </summary>
        protected float m_fTickRate;
        
        protected AbilityConstants.AbilityPotency m_abilityPotency;

        /// <summary>
        /// Initial Random position.
        /// </summary>
        protected Vector3 m_v3InitialRoomTargetPosition;

        public override AbilityStateType eStateType { get { return AbilityStateType.Continuous; } }

        public ContinuousAbilityState(TAbilityHandler _IAbilityHandler, GenericAbilityStateMachine<TAbilityHandler> _abilityStateMachine) : 
            base(_IAbilityHandler, _abilityStateMachine)
        {
        }

        public override void OnEnterState(AbilityUsageData _abilityUsageData, float _fStartTimeOffset)
        {
            // Records on the shared usage data that an activation state was reached.
            _abilityUsageData.m_bEnteredAnyActivationState = true;

            //Get a random position
            if (_abilityUsageData.TargetingData.m_eTargetingType == AbilityBase.TargetingType.Room)
            {
                m_v3InitialRoomTargetPosition = m_abilityHandler.IGetRoomTargetPosition();
                m_abilityStateMachine.SetRoomTargetToRandomPoint(m_v3InitialRoomTargetPosition, _abilityUsageData);
            }
            else if (_abilityUsageData.TargetingData.m_eTargetingType == AbilityBase.TargetingType.Scripted)
            {
                m_abilityHandler.ISetRoomTargetPosition(Entities.ScriptedAbilityTargetProvider.Instance.GetRandomAbilityTarget().position);
            }

            // The target is cached before the on-target effect spawns. Later updates compare the
            // handler's target against this cached one.
            m_tAbilityTargetCache = m_abilityHandler.tGetAbilityTarget();

            // With no target no effect is spawned. Under hard lock, the first update will then
            // interrupt with target loss.
            if (m_tAbilityTargetCache != null)
            {
                TrySpawnOnTargetVFX(_abilityUsageData);
            }

            m_fTickRate = _abilityUsageData.ActivationData.m_bCustomTickRate ? _abilityUsageData.ActivationData.m_fTickRate : m_abilityStateMachine.AbilityConstants.fContinuousAbilityTickRate;

            // Both timers start at the entry offset, so time overshot in the charge state counts
            // toward the first tick and toward the channel duration.
            m_fChannelTimer = _fStartTimeOffset;
            m_fContinuousTime = _fStartTimeOffset;

            // The base check always allows activation; subclasses override it, and a refusal is
            // reported as running out of resource.
            if (bCanActivateOnEnterState(_abilityUsageData))
            {
                ActivateOnEnterState(_abilityUsageData);
            }
            else
            {
                m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedOutOfResource);
            }
        }

        protected virtual bool bCanActivateOnEnterState(AbilityUsageData _abilityUsageData)
        {
            return true;
        }

        /// <summary>
        /// The first activation happens on entry, not after the first tick interval.
        /// </summary>
        protected virtual void ActivateOnEnterState(AbilityUsageData _abilityUsageData)
        {
            //Spawn VFX.
            if (!_abilityUsageData.TargetingData.bIsTrajectory)
            {
                // Trajectory abilities skip the preview here.
                TrySpawnAreaPreviewVFX(_abilityUsageData);
            }

            m_abilityStateMachine.PlayOneShotSfx
                                                (
                                                _abilityUsageData.ActivationData.m_sfxActivateOneShot
                                                , _abilityUsageData.IAbilityGetter as ScriptableObject
                                                , _abilityUsageData.ActivationData.m_audio3dSettings
                                                );
            m_sfxContinuous = m_abilityStateMachine.PlayLoopSfx
                                                    (
                                                    _abilityUsageData.ActivationData.m_sfxContinuousLoop
                                                    , _abilityUsageData.IAbilityGetter as ScriptableObject
                                                    , _abilityUsageData.ActivationData.m_audio3dSettings
                                                    );
            
            // Activate Ability
            m_abilityStateMachine.ActivateAbility();
        }

        public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _fDeltaTime)
        {
            // Interruption is checked before the timers move, so an interrupted update neither
            // ticks nor completes the channel.
            if (bShouldInterrupt(_abilityUsageData, out EntityAbilityHandler.FinishUsingAbilityMode eInterruptMode))
            {
                m_abilityHandler.IInterruptAbility(eInterruptMode);
            }
            else
            {
                DoContinuousUpdate(_abilityUsageData, _fDeltaTime);
            }
        }

        protected bool bShouldInterrupt(AbilityUsageData _abilityUsageData, out EntityAbilityHandler.FinishUsingAbilityMode o_eInterruptMode)
        {
            // Defaults to None, which is what every path returning false reports.
            o_eInterruptMode = EntityAbilityHandler.FinishUsingAbilityMode.None;

            // Only hard-lock targeting can interrupt; any other lock mode never does.
            if (_abilityUsageData.TargetingData.m_eTargetLockModeWhileCasting != Entities.PlayerTargetingData.TargetingState.HardLock)
                return false;

            if (m_tAbilityTargetCache == null)
            {
                o_eInterruptMode = EntityAbilityHandler.FinishUsingAbilityMode.InterruptedTargetLoss;
                return true;
            }

            // Guided areas add their own target-loss rule, checked after the missing-target case
            // and before the target-change case.
            if (_abilityUsageData.AreaData.eMovementType == AbilityArea.AbilityAreaData.MovementType.Guided && bInterruptGuided(_abilityUsageData))
            {
                o_eInterruptMode = EntityAbilityHandler.FinishUsingAbilityMode.InterruptedTargetLoss;
                return true;
            }

            // Interrupts when the handler now points at a different transform than the one cached
            // on entry.
            if (m_tAbilityTargetCache != m_abilityHandler.tGetAbilityTarget())
            {
                o_eInterruptMode = EntityAbilityHandler.FinishUsingAbilityMode.InterruptedTargetLoss;
                return true;
            }

            return false;
        }

        /// <summary>
        /// This is true only when keep-first-target and block-switch-while-casting are both set,
        /// the area object has started, and its first affected target is gone or is no longer the
        /// closest one. For example, if the first target moves away and another becomes closest,
        /// the ability is interrupted.
        /// </summary>
        private bool bInterruptGuided(AbilityUsageData _abilityUsageData)
        {
            return _abilityUsageData.TargetingData.m_bKeepFirstTarget && 
                   _abilityUsageData.TargetingData.m_bBlockTargetSwitchWhileCasting && 
                   _abilityUsageData.AbiltiyAreaObject.bStarted && 
                   (_abilityUsageData.AbiltiyAreaObject.FirstAffectedTarget == null || _abilityUsageData.AbiltiyAreaObject.FirstAffectedTarget != _abilityUsageData.AbiltiyAreaObject.ClosestAffectedTarget);
        }

        protected void DoContinuousUpdate(AbilityUsageData _abilityUsageData, float _fDeltaTime)
        {
            // Update Channel Timer
            m_fChannelTimer += _fDeltaTime;
            m_fContinuousTime += _fDeltaTime;

            // Update Whether we've hit a Tick
            if (m_fContinuousTime >= m_fTickRate)
            {
                // When a subclass refuses activation on a tick, the ability is interrupted as out
                // of resource. The interval is still subtracted afterward.
                if (bCanActivateOnUpdateState(_abilityUsageData))
                {
                    // Re-activation on a tick only happens for projectiles or areas whose duration
                    // is not Continuous. A non-projectile continuous area keeps running from its
                    // first activation, and its ticks only run the resource check.
                    if (_abilityUsageData.TargetingData.bIsProjectile || _abilityUsageData.AreaData.eDuration != AbilityArea.AbilityAreaData.Duration.Continuous)
                    {
                        // Generate Room Position
                        if (_abilityUsageData.TargetingData.m_eTargetingType == AbilityBase.TargetingType.Room && _abilityUsageData.TargetingData.m_bRandomizeContinuously)
                        {
                            // Continuous randomization picks the new room point around the
                            // position captured on entry, not around the previous random point.
                            m_abilityStateMachine.SetGenerateRoom(true);
                            m_abilityStateMachine.SetRoomTargetToRandomPoint(m_v3InitialRoomTargetPosition, _abilityUsageData);
                        }

                        // The old preview is recycled or detached before the new one spawns, so
                        // each tick gets its own preview.
                        TryRecycleAreaPreviewVFX(_abilityUsageData, false);
                        TrySpawnAreaPreviewVFX(_abilityUsageData);
                        m_abilityStateMachine.ActivateAbility();
                    }
                }
                else
                {
                    OnBeforeStopAbility(_abilityUsageData);
                    this.m_abilityHandler.IInterruptAbility(Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode.InterruptedOutOfResource);
                }

                // Only one tick is handled per update. For example, with a 0.5 interval an
                // accumulator of 1.2 fires once and leaves 0.7, which fires again on the next
                // update.
                m_fContinuousTime -= m_fTickRate;
            }

            // If this is channeled, check if we've completed the channel.
            if (_abilityUsageData.ActivationData.m_bIsChanneled && m_fChannelTimer >= _abilityUsageData.ActivationData.m_fChannelTime)
            {
                // The overshoot is passed on to finishing. For example, a channel time of 3.0
                // reached at 3.1 passes 0.1.
                OnBeforeStopAbility(_abilityUsageData);
                m_abilityStateMachine.FinishUsingAbility(EntityAbilityHandler.FinishUsingAbilityMode.FinishedAbility, m_fChannelTimer - _abilityUsageData.ActivationData.m_fChannelTime);
            }
        }

        /// <summary>
        /// Hook for subclasses, called just before this state stops the ability itself on a failed
        /// tick or a completed channel. It is not called on target-loss interrupts.
        /// </summary>
        protected virtual void OnBeforeStopAbility(AbilityUsageData _abilityUsageData)
        {
        }

        protected virtual bool bCanActivateOnUpdateState(AbilityUsageData _abilityUsageData)
        {
            return true;
        }

        /// <summary>
        /// Stop playing the skill cast VFX.
        /// </summary>
        public override void OnExitState(AbilityUsageData _abilityUsageData, Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            // The room-generation flag is set on every exit, whatever the finish mode.
            m_abilityStateMachine.SetGenerateRoom(true);

            TryRecycleAreaPreviewVFX(_abilityUsageData, true);

            // Recycle VFX
            if (m_vfxOnTargetInstance != null)
            {
                // Recycles only when an on-target instance was actually spawned on entry.
                RecycleParticleSystem(_abilityUsageData.ActivationData.m_vfxOnTarget, ref m_vfxOnTargetInstance, true);
            }

            if (m_vfxContinuous != null)
            {
                RecycleParticleSystem(_abilityUsageData.ActivationData.m_vfxContinuousOnSelf, ref m_vfxContinuous, false);
            }

            // The end sound plays only if the ability defines one. It is played before the loop
            // sound is stopped.
            if (_abilityUsageData.ActivationData.m_sfxOnEndOneShot != null)
            {
                m_abilityStateMachine.PlayOneShotSfx
                                                    (
                                                    _abilityUsageData.ActivationData.m_sfxOnEndOneShot
                                                    , _abilityUsageData.IAbilityGetter as ScriptableObject
                                                    , _abilityUsageData.ActivationData.m_audio3dSettings
                                                    );
            }
            m_abilityStateMachine.TryStopLoopSfx(ref m_sfxContinuous);
        }

        /// <summary>
        /// Uses the target cached on entry rather than asking the handler again.
        /// </summary>
        private void TrySpawnOnTargetVFX(AbilityUsageData _abilityUsageData)
        {
            // Early out if we've already spawned
            if (m_vfxOnTargetInstance != null)
            {
                return;
            }

            m_vfxOnTargetInstance = SpawnParticleSystem
                                    (
                                    _abilityUsageData.ActivationData.m_vfxOnTarget
                                    , m_tAbilityTargetCache
                                    , true
                                    );
        }

        /// <summary>
        /// Non-trajectory previews are recycled through the power-level area data. Trajectory
        /// previews are only unparented with their world position kept, so they stay in the world.
        /// </summary>
        private void TryRecycleAreaPreviewVFX(AbilityUsageData _abilityUsageData, bool _bExitState = false)
        {
            if (!_abilityUsageData.TargetingData.bIsTrajectory)
            {
                RecycleParticleSystem(_abilityUsageData.GetAreaDataByPowerlevel().VfxAreaPreview, ref _abilityUsageData.m_vfxAreaPreviewInstance, true);
            }
            else
            {
                if (_abilityUsageData.m_vfxAreaPreviewInstance != null)
                {
                    _abilityUsageData.m_vfxAreaPreviewInstance.transform.SetParent(null, true);
                }
            }
        }

        /// <summary>
        /// Unlike the charge state's version, this one does not check for an existing preview; it
        /// spawns from the power-level area data and overwrites the stored instance. Trajectory
        /// previews are unparented right after spawning so they do not follow the target.
        /// </summary>
        protected void TrySpawnAreaPreviewVFX(AbilityUsageData _abilityUsageData)
        {
            AbilityArea.AbilityAreaData abilityAreaData = _abilityUsageData.GetAreaDataByPowerlevel();

            if (abilityAreaData.VfxAreaPreview == null) { return; }

            _abilityUsageData.m_vfxAreaPreviewInstance = SpawnParticleSystem
                                                        (
                                                        abilityAreaData.VfxAreaPreview
                                                        , m_abilityHandler.tGetAbilityTarget()
                                                        , true
                                                        );

            if (_abilityUsageData.m_vfxAreaPreviewInstance != null && _abilityUsageData.TargetingData.bIsTrajectory)
            {
                _abilityUsageData.m_vfxAreaPreviewInstance.transform.SetParent(null, true);
            }
        }
    }
}
