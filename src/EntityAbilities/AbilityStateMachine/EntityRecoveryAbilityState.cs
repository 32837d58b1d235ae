/*
 * Runs the recovery phase after an ability resolves. Entry tells the entity state machine that
 * recovery began, sets the recovery animation flag and movement modifier, runs the base setup and
 * then raises a start-cast event flagged true. Each update advances the recovery timer, publishes
 * the fraction done and reports completion with the overshoot. Exit clears both recovery animation
 * flags and removes the modifier.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityStateMachine.States;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.AbilityStateMachine
{
	public class EntityRecoveryAbilityState : RecoveryAbilityState<EntityAbilityHandler>
	{
		private EntityStartCastingEvent m_startCastingEvent;
		private EntityUpdateCastEvent m_updateCastEvent;
		/// <summary>
		/// A reference typed to the concrete machine, which is needed to call
		/// OnSpellEnteredRecovery.
		/// </summary>
		private EntityAbilityStateMachine m_entityAbilityStateMachine;

		public EntityRecoveryAbilityState(EntityAbilityHandler _entityAbilityHandler, EntityAbilityStateMachine _abilityStateMachine) : base(_entityAbilityHandler, _abilityStateMachine)
		{
			m_entityAbilityStateMachine = _abilityStateMachine;
			m_startCastingEvent = new EntityStartCastingEvent(m_abilityHandler.Entity, true);
			m_updateCastEvent = new EntityUpdateCastEvent(m_abilityHandler.Entity, true);
		}

		public override void OnEnterState(AbilityUsageData _abilityUsageData, float _fStartTimeOffset)
		{
			m_entityAbilityStateMachine.OnSpellEnteredRecovery(_abilityUsageData);

			m_abilityHandler.Entity.SubComponent<EntityAnimation>().SetBool(EntityAnimatorParameters.s_iAbilityRecoveryActiveAnimParam, true);
			m_abilityHandler.Entity.SubComponent<EntityCharacterController>().AddMovementModifier(_abilityUsageData.MovementData.m_eRecoveryMoveSpeedModifier, _abilityUsageData.MovementData.m_fCustomRecoveryMoveSpeed);
			// The base runs after the modifier is added and before the cast event is raised.
			base.OnEnterState(_abilityUsageData, _fStartTimeOffset);
			
			m_startCastingEvent.m_abilityIcon = _abilityUsageData.Ability.Icon;
			m_startCastingEvent.m_bShowChargeBar = _abilityUsageData.ActivationData.m_bShowChargeBar;
			m_updateCastEvent.m_bShowChargeBar = _abilityUsageData.ActivationData.m_bShowChargeBar;
			UnityEventManager<EntityEvent>.Instance.TriggerEvent(m_startCastingEvent);
		}

		public override void OnUpdateState(AbilityUsageData _abilityUsageData, float _fDeltaTime)
		{
			m_fRecoveryTimer += _fDeltaTime;

			// For example, 0.3 seconds of a 0.6-second recovery publishes 0.5; on the final frame
			// the value can pass 1.
			m_updateCastEvent.m_fProgress = m_fRecoveryTimer / m_fRecoveryDuration;
			UnityEventManager<EntityEvent>.Instance.TriggerEvent(m_updateCastEvent);

			if (m_fRecoveryTimer >= m_fRecoveryDuration)
			{
				// The overshoot is passed on, for example 0.62 - 0.6 = 0.02 seconds, so the next
				// step can start offset by it.
				m_abilityStateMachine.OnRecoveryFinished(m_eFinishUsingAbilityMode, m_fRecoveryTimer - m_fRecoveryDuration);
			}
		}

		public override void OnExitState(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
		{
			m_abilityHandler.Entity.SubComponent<EntityAnimation>().SetBool(EntityAnimatorParameters.s_iAbilityRecoveryActiveAnimParam, false);
			// Both recovery flags are cleared, including the one this state never sets.
			m_abilityHandler.Entity.SubComponent<EntityAnimation>().SetBool(EntityAnimatorParameters.s_iAbilityRecoveryAnimParam, false);
			m_abilityHandler.Entity.SubComponent<EntityCharacterController>().RemoveMovementModifier(_abilityUsageData.MovementData.m_eRecoveryMoveSpeedModifier, _abilityUsageData.MovementData.m_fCustomRecoveryMoveSpeed);
		}
	}
}
