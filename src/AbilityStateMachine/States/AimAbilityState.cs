/*
 * Aim state of the generic ability state machine, a short step before the ability proper. On entry
 * it spawns the area preview particle effect at the handler's ability target, but only if the area
 * data defines one. On its first update it detaches that preview from its parent and moves
 * straight on to the charge, continuous or single-activation state, checked in that order. Each
 * transition passes a zero start offset. Leaving the state asks the usage data to stop the area
 * preview.
 */
namespace ELLEDEX.AbilityStateMachine.States
{
    using EntityAbilities;

    using UnityEngine;

    public class AimAbilityState<TAbilityHandler> : GenericAbilityStateBase<TAbilityHandler> where TAbilityHandler : class, IAbilityHandler
    {
        public override AbilityStateType eStateType { get { return AbilityStateType.Aim; } }

        public AimAbilityState(TAbilityHandler _IAbilityHandler, GenericAbilityStateMachine<TAbilityHandler> _abilityStateMachine) : base(_IAbilityHandler, _abilityStateMachine)
        {
        }

        public override void OnEnterState(AbilityUsageData _abilityUsageData, float _dStartTimeOffset)
        {
            TrySpawnAreaPreviewVFX(_abilityUsageData);
        }

        public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _dDeltaTime)
        {
            // Clearing the parent keeps the preview at its current world position instead of
            // following the target transform it was spawned on.
            if (_abilityUsageData.m_vfxAreaPreviewInstance != null)
            {
                _abilityUsageData.m_vfxAreaPreviewInstance.transform.parent = null;
            }

            // A charged ability always goes to Charge first, even when it is also flagged
            // continuous. The continuous flag is only checked when the ability has no charge.
            if (_abilityUsageData.ActivationData.bIsChargedAbility)
            {
                m_abilityStateMachine.EnterState(m_abilityStateMachine.ChargeAbilityState, 0f);
            }
            else if (_abilityUsageData.ActivationData.bIsContinuousAbility)
            {
                this.m_abilityStateMachine.EnterState(this.m_abilityStateMachine.ContinuousAbilityState, 0f);
            }
            else
            {
                this.m_abilityStateMachine.EnterState(this.m_abilityStateMachine.SingleActivationAbilityState, 0f);
            }
        }

        public override void OnExitState(AbilityUsageData _abilityUsageData, Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            _abilityUsageData.TryStopAreaPreview();
        }

        /// <summary>
        /// The spawned instance is stored on the shared usage data rather than on this state, so
        /// later states and the usage data's own stop call can reach it.
        /// </summary>
        protected void TrySpawnAreaPreviewVFX(AbilityUsageData _abilityUsageData)
        {
            if (_abilityUsageData.AreaData.VfxAreaPreview != null)
            {
                _abilityUsageData.m_vfxAreaPreviewInstance = SpawnParticleSystem
                                                                (
                                                                _abilityUsageData.AreaData.VfxAreaPreview
                                                                , this.m_abilityHandler.tGetAbilityTarget()
                                                                , true
                                                                );
            }
        }
    }
}
