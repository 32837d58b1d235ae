/*
 * Recovery state that waits out an ability's recovery time. It counts time from the entry offset
 * and, once the duration passes, calls OnRecoveryFinished on the machine with the stored finish
 * mode and the overshoot.
 */
namespace ELLEDEX.AbilityStateMachine.States
{
    using EntityAbilities;
    using Entities.SubComponents;

    using UnityEngine;

    public class RecoveryAbilityState<TAbilityHandler> : GenericAbilityStateBase<TAbilityHandler> where TAbilityHandler : class, IAbilityHandler
    {
        /// <summary>
        /// Not assigned in this class. Whatever value it holds when the timer runs out is forwarded
        /// unchanged to OnRecoveryFinished.
        /// </summary>
        public EntityAbilityHandler.FinishUsingAbilityMode m_eFinishUsingAbilityMode;

        protected float m_fRecoveryTimer;
        protected float m_fRecoveryDuration;

        public override AbilityStateType eStateType { get { return AbilityStateType.Recovery; } }

        public RecoveryAbilityState(TAbilityHandler _IAbilityHandler,
            GenericAbilityStateMachine<TAbilityHandler> _abilityStateMachine) : base(_IAbilityHandler, _abilityStateMachine)
        {
        }

        public override void OnEnterState(AbilityUsageData _abilityUsageData, float _fStartTimeOffset)
        {
            m_fRecoveryTimer = _fStartTimeOffset;
            // Floored at 0.001, so a zero or negative recovery time still finishes on the first
            // update.
            m_fRecoveryDuration = Mathf.Max(0.001f, _abilityUsageData.ActivationData.m_fRecoveryTime);
        }

        public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _fDeltaTime)
        {
            m_fRecoveryTimer += _fDeltaTime;

            // For example, a duration of 0.5 reached at 0.53 reports 0.03 as the overshoot.
            if (m_fRecoveryTimer >= m_fRecoveryDuration)
            {
                // Done with the recovery!  We can complete and enter the animating finish state
                m_abilityStateMachine.OnRecoveryFinished(m_eFinishUsingAbilityMode, m_fRecoveryTimer - m_fRecoveryDuration, true);
            }
        }

        public override void OnExitState(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
        }
    }
}
