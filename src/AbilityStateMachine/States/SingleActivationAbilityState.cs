/*
 * Single-activation state in which the whole activation happens inside OnEnterState. After picking
 * a room or scripted target, it spawns the on-target effect, plays the activation sound, activates
 * the ability and finishes it straight away, unless a subclass refuses, which interrupts as out of
 * resource. Updates do nothing. Exit recycles the on-target effect and plays the end sound. Two
 * helpers spawn and recycle an area preview using the power-level area data.
 */
namespace ELLEDEX.AbilityStateMachine.States
{
    using EntityAbilities;
    using Entities;
    using Entities.SubComponents;
    using LB_ObjectPooling.Unity.AutoRecycleComponents;
    using UnityEngine;

    /// <summary>
    /// State used when the Ability is a Single Activation.
    /// </summary>
    public class SingleActivationAbilityState<TAbilityHandler> : GenericAbilityStateBase<TAbilityHandler> where TAbilityHandler : class, IAbilityHandler
    {
        /// <summary>
        /// Initial Random position.
        /// </summary>
        Vector3 m_v3InitialRoomTargetPosition;

        public override AbilityStateType eStateType { get { return AbilityStateType.SingleActivation; } }

        public SingleActivationAbilityState(TAbilityHandler _IAbilityHandler, GenericAbilityStateMachine<TAbilityHandler> _abilityStateMachine) : 
            base(_IAbilityHandler, _abilityStateMachine)
        {
        }

        public override void OnEnterState(AbilityUsageData _abilityUsageData, float _fStartTimeOffset)
        {
            // Records on the shared usage data that an activation state was reached.
            _abilityUsageData.m_bEnteredAnyActivationState = true;

            // Get a random position
            if (_abilityUsageData.TargetingData.m_eTargetingType == AbilityBase.TargetingType.Room)
            {
                // The current room target is saved first so the random point is picked relative to
                // it.
                m_v3InitialRoomTargetPosition = m_abilityHandler.IGetRoomTargetPosition();
                m_abilityStateMachine.SetRoomTargetToRandomPoint(m_v3InitialRoomTargetPosition, _abilityUsageData);
            }
            else if (_abilityUsageData.TargetingData.m_eTargetingType == AbilityBase.TargetingType.Scripted)
            {
                m_abilityHandler.ISetRoomTargetPosition(ScriptedAbilityTargetProvider.Instance.GetRandomAbilityTarget().position);
            }

            // The base check always allows activation; a subclass refusal is reported as running
            // out of resource.
            if (bCanActivateOnEnterState(_abilityUsageData))
            {
                ActivateAbility(_abilityUsageData, _fStartTimeOffset);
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
        /// Activation and finishing happen in one call, so this state never needs an update tick.
        /// </summary>
        protected virtual void ActivateAbility(AbilityUsageData _abilityUsageData, float _fStartTimeOffset)
        {
            // Play VFX if they aren't already playing VFX
            if (_abilityUsageData.m_vfxOnTargetInstance == null)
            {
                // The instance lives on the usage data, not the state, so an effect already stored
                // there is reused instead of spawned again.
                _abilityUsageData.m_vfxOnTargetInstance = SpawnParticleSystem
                                                            (
                                                            _abilityUsageData.ActivationData.m_vfxOnTarget
                                                            , m_abilityHandler.tGetAbilityTarget()
                                                            , true                                            
                                                            );
            }

            // The activation sound is chosen by the ability's power level.
            m_abilityStateMachine.PlayOneShotSfx
                ( 
                _abilityUsageData.GetActivateOneShotSfxByPowerlevel() 
                , _abilityUsageData.IAbilityGetter as ScriptableObject
                , _abilityUsageData.ActivationData.m_audio3dSettings
                );

            m_abilityStateMachine.ActivateAbility();
            // The entry offset is passed as the time argument, so the overshoot from the previous
            // state carries on into finishing.
            m_abilityStateMachine.FinishUsingAbility(EntityAbilityHandler.FinishUsingAbilityMode.FinishedAbility, _fStartTimeOffset);
        }

        public override void OnExitState(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            // The room-generation flag is set on every exit, as in the continuous state.
            m_abilityStateMachine.SetGenerateRoom(true);
            
            // Recycle VFX
            if (_abilityUsageData.m_vfxOnTargetInstance != null)
            {
                RecycleParticleSystem(
                                        _abilityUsageData.ActivationData.m_vfxOnTarget
                                        , ref _abilityUsageData.m_vfxOnTargetInstance
                                        , false
                                    );
            }

            // The end sound plays only when the ability defines one.
            if (_abilityUsageData.ActivationData.m_sfxOnEndOneShot != null)
            {
                m_abilityStateMachine.PlayOneShotSfx
                                                    (
                                                    _abilityUsageData.ActivationData.m_sfxOnEndOneShot
                                                    , _abilityUsageData.IAbilityGetter as ScriptableObject
                                                    , _abilityUsageData.ActivationData.m_audio3dSettings
                                                    );
            }
        }

        /// <summary>
        /// Nothing to update, because the ability is activated and finished on entry.
        /// </summary>
        public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _dDeltaTime)
        {

        }

        protected void TrySpawnAreaPreviewVFX(AbilityUsageData _abilityUsageData)
        {
            // Have we already spawned AoE vfx?
            if (_abilityUsageData.m_vfxAreaPreviewInstance != null)
            {
                return;
            }

            // Spawn AoE vfx
            AbilityArea.AbilityAreaData abilityAreaData = _abilityUsageData.GetAreaDataByPowerlevel();
            if (abilityAreaData.VfxAreaPreview != null)
            {
                // A preview is spawned only for trajectories or areas with a positive activation
                // delay. The delay is read from AreaData, while the preview itself comes from the
                // power-level data.
                if (_abilityUsageData.TargetingData.bIsTrajectory || _abilityUsageData.AreaData.fActivationDelay > 0f)
                {
                    _abilityUsageData.m_vfxAreaPreviewInstance = SpawnParticleSystem
                                                                (
                                                                abilityAreaData.VfxAreaPreview
                                                                , m_abilityHandler.tGetAbilityTarget()
                                                                , false
                                                                );
                }
            }
        }

        /// <summary>
        /// The instance is tested through its implicit bool conversion rather than a null
        /// comparison before it is recycled.
        /// </summary>
        protected void TryRecycleAreaPreviewVFX(AbilityUsageData _abilityUsageData)
        {
            if (_abilityUsageData.m_vfxAreaPreviewInstance)
            {
                RecycleParticleSystem(
                                        _abilityUsageData.GetAreaDataByPowerlevel().VfxAreaPreview
                                        , ref _abilityUsageData.m_vfxAreaPreviewInstance
                                        , false
                                    );
            }
        }
    }
}
