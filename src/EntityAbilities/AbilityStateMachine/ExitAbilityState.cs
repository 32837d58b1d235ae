/*
 * Ends an ability's state sequence: entering it immediately asks the state machine to finish the
 * cast with FinishedAbility, and its exit and update do nothing.
 */
namespace ELLEDEX.EntityAbilities.AbilityStateMachine
{
	public class ExitAbilityState : EntityAbilityStateBase
	{
		public ExitAbilityState(Entities.SubComponents.EntityAbilityHandler _entityAbilityHandler, EntityAbilityStateMachine _abilityStateMachine) : base(_entityAbilityHandler, _abilityStateMachine)
		{
		}
		
		public override void OnEnterState(AbilityUsageData _abilityUsageData)
		{
			m_abilityStateMachine.FinishCastSequence(Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode.FinishedAbility);
		}

		public override void OnExitState(AbilityUsageData _abilityUsageData, Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
		{
		}

		public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _fDeltaTime)
		{
		}
	}
}
