/*
 * Resting state of the ability state machine. It reports the Idle type, and its enter, update and
 * exit hooks do nothing. The machine therefore stays in this state until other code enters another
 * one.
 */
namespace ELLEDEX.AbilityStateMachine.States
{
    using EntityAbilities;
    using Entities.SubComponents;

    using UnityEngine;

    public class IdleAbilityState<TAbilityHandler> : GenericAbilityStateBase<TAbilityHandler> where TAbilityHandler : class, IAbilityHandler
    {
        public override AbilityStateType eStateType { get { return AbilityStateType.Idle; } }

        public IdleAbilityState(TAbilityHandler _IAbilityHandler, GenericAbilityStateMachine<TAbilityHandler> _abilityStateMachine) : base(_IAbilityHandler, _abilityStateMachine)
        {
        }

        public override void OnEnterState(AbilityUsageData _abilityUsageData, float _dStartTimeOffset)
        {
        }

        public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _dDeltaTime) 
        { 
        }

        public override void OnExitState(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
        }

    }
}
