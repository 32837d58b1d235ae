/*
 * Charge state that runs before a charged ability fires. On entry it reads the charge time, picks
 * a room or scripted target, seeds the elapsed time with the start offset, plays the enter
 * one-shot sound and starts the charge loop sound. Each update advances the elapsed time,
 * recomputes a 0..1 progress value and can raise the loop's pitch. Once the elapsed time reaches
 * the charge time, it spawns the area preview and enters the continuous or single-activation
 * state, passing on the overshoot. On exit it recycles the charge particle and stops the loop
 * sound. It then either stops the area preview or detaches it, depending on trajectory and finish
 * mode.
 */
namespace ELLEDEX.AbilityStateMachine.States
{
    using Audio;
    using EntityAbilities;
    using GameConstants;

    using LB_ObjectPooling.Unity.AutoRecycleComponents;

    using UnityEngine;

    /// <summary>
    /// State used when the ability is charged before activation.
    /// </summary>
    public class ChargeAbilityState<TAbilityHandler> : GenericAbilityStateBase<TAbilityHandler> where TAbilityHandler : class, IAbilityHandler
    {
        /// <summary>
        /// Self-attached charge particle instance. It is passed by ref to RecycleParticleSystem on
        /// exit.
        /// </summary>
        protected AutoRecycleParticleSystem m_vfxCharge;

        /// <summary>
        /// Copied from the activation data on entry; bFinishedCharging compares the elapsed time
        /// against it.
        /// </summary>
        protected float m_fChargeTime;

        /// <summary>
        /// Elapsed charge time. It starts at the entry offset rather than zero, so time carried
        /// over from the previous state counts toward the charge.
        /// </summary>
        protected float m_fCurrentCastTime;

        /// <summary>
        /// Charge fraction, capped at 1, that drives the loop pitch ramp.
        /// </summary>
        protected float m_fChargeProgress;

        /// <summary>
        /// Handle returned by PlayLoopSfx; it is passed by ref to TryStopLoopSfx on exit.
        /// </summary>
        protected AutoRecycleAudioSource m_sfxCharge;

        protected AbilityConstants.AbilityPotency m_abilityPotency;

        /// <summary>
        /// Random initial position.
        /// </summary>
        protected Vector3 m_v3InitialRoomTargetPosition;

        /// <summary>
        /// Have we finished charging?
        /// </summary>
        public bool bFinishedCharging { get { return m_fCurrentCastTime >= m_fChargeTime; } }

        public override AbilityStateType eStateType { get { return AbilityStateType.Charge; } }

        public ChargeAbilityState(TAbilityHandler _IAbilityHandler, GenericAbilityStateMachine<TAbilityHandler> _abilityStateMachine) :
            base(_IAbilityHandler, _abilityStateMachine)
        {
        }

        public override void OnEnterState(AbilityUsageData _abilityUsageData, float _fStartTimeOffset)
        {
            m_fChargeTime = _abilityUsageData.ActivationData.m_fChargeTime;
            m_fChargeProgress = 0f;

            // Get a random initial target position
            if (_abilityUsageData.TargetingData.m_eTargetingType == AbilityBase.TargetingType.Room)
            {
                // The handler's current room target is saved first, so the random point is picked
                // relative to it.
                m_v3InitialRoomTargetPosition = m_abilityHandler.IGetRoomTargetPosition();
                m_abilityStateMachine.SetRoomTargetToRandomPoint(m_v3InitialRoomTargetPosition, _abilityUsageData);
            }
            else if (_abilityUsageData.TargetingData.m_eTargetingType == AbilityBase.TargetingType.Scripted)
            {
                // Scripted targeting asks the provider singleton for a random target and writes
                // that target's position as the room target.
                m_abilityHandler.ISetRoomTargetPosition(Entities.ScriptedAbilityTargetProvider.Instance.GetRandomAbilityTarget().position);
            }

            // For example, an offset of 0.05 means the charge begins 0.05 seconds in.
            m_fCurrentCastTime = _fStartTimeOffset;
            m_abilityStateMachine.PlayOneShotSfx
                (
                _abilityUsageData.ActivationData.m_sfxChargeOnEnter
                , _abilityUsageData.IAbilityGetter as ScriptableObject
                , _abilityUsageData.ActivationData.m_audio3dSettings
                );
            //Play the SFX for casting.
            m_sfxCharge = m_abilityStateMachine.PlayLoopSfx
                            (
                            _abilityUsageData.ActivationData.m_sfxChargeLoop
                            , _abilityUsageData.IAbilityGetter as ScriptableObject
                            , _abilityUsageData.ActivationData.m_audio3dSettings
                            );
        }

        public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _fDeltaTime)
        {
            // These are two separate checks, not an if/else, so an update that crosses the
            // threshold both advances the time and transitions in the same call. If the start
            // offset already meets the charge time, the first update transitions without advancing
            // the time at all.
            if (!bFinishedCharging)
            {
                //Update the charge time.
                m_fCurrentCastTime += _fDeltaTime;
                UpdateChargeProgress(_abilityUsageData);
                TryUpdateChargeLoopPitch(_abilityUsageData);
            }

            if (bFinishedCharging)
            {
                TrySpawnAreaPreviewVFX(_abilityUsageData);

                //When done casting, initialize / perform the charged ability effects.
                if (_abilityUsageData.ActivationData.bIsContinuousAbility)
                {
                    // The overshoot becomes the next state's start offset. For example, a charge
                    // time of 1.0 reached at 1.02 starts the next state at 0.02.
                    m_abilityStateMachine.EnterState(m_abilityStateMachine.ContinuousAbilityState, m_fCurrentCastTime - m_fChargeTime);
                }
                else
                {
                    m_abilityStateMachine.EnterState(m_abilityStateMachine.SingleActivationAbilityState, m_fCurrentCastTime - m_fChargeTime);
                }
            }
        }

        protected void UpdateChargeProgress(AbilityUsageData _abilityUsageData)
        {
            // The divisor is floored at 0.001, so a zero charge time cannot divide by zero. For
            // example, 0.5 seconds elapsed of a 2.0 second charge gives 0.25.
            m_fChargeProgress = Mathf.Min(1f, m_fCurrentCastTime / Mathf.Max(0.001f, _abilityUsageData.ActivationData.m_fChargeTime));
        }

        /// <summary>
        /// Pitch moves linearly from the loop clip's configured pitch to the max charge pitch by
        /// progress. For example, a base of 1, a max of 1.5 and progress 0.4 give a pitch of 1.2.
        /// </summary>
        protected void TryUpdateChargeLoopPitch(AbilityUsageData _abilityUsageData)
        {
            // Nothing changes when no loop sound is playing or the pitch ramp is turned off.
            if (m_sfxCharge == null || !_abilityUsageData.ActivationData.m_bIncreaseChargeLoopPitch)
            {
                return;
            }

            // Update Charge Loop Pitch
            m_sfxCharge.AudioSource.pitch = Mathf.Lerp
                                            (
                                            _abilityUsageData.ActivationData.m_sfxChargeLoop.m_settings.m_fPitch
                                            , _abilityUsageData.ActivationData.m_fMaxChargePitch
                                            , m_fChargeProgress
                                            );
        }

        /// <summary>
        /// Stop playing the skill cast VFX.
        /// </summary>
        public override void OnExitState(AbilityUsageData _abilityUsageData, Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            // The charge particle and loop sound are cleaned up whatever the reason for leaving.
            RecycleParticleSystem(_abilityUsageData.ActivationData.m_vfxChargeOnSelf, ref m_vfxCharge, false);

            m_abilityStateMachine.TryStopLoopSfx(ref m_sfxCharge);

            // The preview is stopped unless the ability is a trajectory and finished normally. In
            // that one case it is unparented with its world position kept, so it stays where it is
            // instead of following the target.
            if (_abilityUsageData.TargetingData.bIsTrajectory == false || _eFinishAbilityMode != Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode.FinishedAbility)
            {
                _abilityUsageData.TryStopAreaPreview();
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
        /// This returns early when a preview already exists, for example one spawned in the Aim
        /// state, so charging never creates a second one.
        /// </summary>
        protected void TrySpawnAreaPreviewVFX(AbilityUsageData _abilityUsageData)
        {
            // Have we already spawned AoE vfx?
            if (_abilityUsageData.m_vfxAreaPreviewInstance != null)
            {
                return;
            }

            // Spawn AoE vfx
            if (_abilityUsageData.AreaData.VfxAreaPreview != null)
            {
                _abilityUsageData.m_vfxAreaPreviewInstance = SpawnParticleSystem
                                                                (
                                                                _abilityUsageData.AreaData.VfxAreaPreview
                                                                , tGetAreaPreviewTarget()
                                                                , true
                                                                );
            }
        }

        /// <summary>
        /// Virtual, so subclasses can anchor the preview somewhere other than the handler's ability
        /// target.
        /// </summary>
        protected virtual Transform tGetAreaPreviewTarget()
        {
            return this.m_abilityHandler.tGetAbilityTarget();
        }
    }
}
