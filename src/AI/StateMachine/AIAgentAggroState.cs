/*
 * The aggro state of an agent's state machine. Entering it adds the Ground walkable tag, clears
 * the cached cast flags, applies a behaviour preset and starts a cooldown coroutine. Each update
 * does nothing until the inherited m_bAggroStateSwitchAllowed flag is set. After that it ticks the
 * idle conditions, and the alert conditions when allowed. While an ability is in use it only
 * records whether those conditions were met; otherwise it tries to switch to Alert or Idle.
 * Exiting removes the Ground tag unless the entity is a companion.
 */
using ELLEDEX.AI.Waypoints;

namespace ELLEDEX.AI.StateMachine
{
	public class AIAgentAggroState : AIAgentStateBase
	{
		#region Private Members

		/// <summary>
		/// Filled by CacheConditionStates while an ability is in use and read by TryEnterState once
		/// it ends, so a condition met mid-cast still causes the switch afterwards.
		/// </summary>
		private bool m_bWasIdleConditionMetWhileCasting;
		private bool m_bWasAlertConditionMetWhileCasting;

		#endregion Private Members

		#region Constructors

		public AIAgentAggroState(
			Entities.SubComponents.EntityAIAgent _aiAgent,
			Entities.EntityAIData _aiData,
			AIAgentStateMachine _aiAgentStateMachine)
		: base(_aiAgent, _aiData, _aiAgentStateMachine)
		{
			// The conditions for entering this state are set up once, here, against the agent's
			// entity.
			m_aiData.EnterAggroConditions.bInitializeConditionsEventBased(m_aiAgent.Entity);
		}

		#endregion Constructors

		#region Inherited Members

		protected override void OnEnterStateInternal()
		{
			// Walker agent should not be allowed to go under stuff.
			m_aiAgent.AgentPath.AddWalkableTag((int)EWalkableTag.Ground);

			// Clear previous cached states.
			m_bWasAlertConditionMetWhileCasting = false;
			m_bWasIdleConditionMetWhileCasting = false;

			// A custom preset, when one is set, takes priority over the aggro preset from the AI
			// data.
			m_aiAgent.SetBehaviourPreset(m_customBehaviourPreset != null ? m_customBehaviourPreset : m_aiData.AggroBehaviourPreset);

			// We can't start aggro state switch immediately since it might make agents stop casting if we are in this state due to them being out of range.
			m_aiAgent.StartCoroutine(coroWaitForAggroSwitchCooldown(m_aiAgent.AIConstants.fAggroStateSwitchCooldown));
		}

		protected override void OnUpdateStateInternal(float _fDeltaTime)
		{
			base.OnUpdateStateInternal(_fDeltaTime);

			// Until switching is allowed, conditions are neither ticked nor cached, so nothing
			// seen during the cooldown can trigger a transition.
			if (!m_bAggroStateSwitchAllowed)
			{
				return;
			}

			if (m_aiData.bCanTransitionFromAggroToAlert)
			{
				UpdateConditions(m_aiData.EnterAlertConditions, _fDeltaTime);
			}
			// Idle conditions are always ticked; alert conditions only when the data permits going
			// from aggro to alert.
			UpdateConditions(m_aiData.EnterIdleConditions, _fDeltaTime);

			// No transition happens mid-cast; the results are only cached so they are not lost
			// when the cast ends.
			if (m_aiAgent.Entity.SubComponent<Entities.SubComponents.EntityAbilityHandler>().bUsingAbility)
			{
				CacheConditionStates(ref m_bWasIdleConditionMetWhileCasting, m_aiData.EnterIdleConditions);

				if (m_aiData.bCanTransitionFromAggroToAlert)
				{
					CacheConditionStates(ref m_bWasAlertConditionMetWhileCasting, m_aiData.EnterAlertConditions);
				}
			}
			else
			{
				TryEnterState();
			}
		}

		/// <summary>
		/// Alert is checked before Idle, and the idle check still runs afterwards in the same call.
		/// A cached flag counts even if the live check now fails. Sets without conditions
		/// (bHasConditions false) are skipped entirely.
		/// </summary>
		private void TryEnterState()
		{
			if (m_aiData.bCanTransitionFromAggroToAlert)
			{
				if (m_aiData.EnterAlertConditions.bHasConditions)
				{
					if (bCanEnterState(m_aiData.EnterAlertConditions) || m_bWasAlertConditionMetWhileCasting)
					{
						m_aiAgentStateMachine.EnterState(Behaviors.AIAction.AIAgentStates.Alert);
					}
				}
			}
			if (m_aiData.EnterIdleConditions.bHasConditions)
			{
				if (bCanEnterState(m_aiData.EnterIdleConditions) || m_bWasIdleConditionMetWhileCasting)
				{
					m_aiAgentStateMachine.EnterState(Behaviors.AIAction.AIAgentStates.Idle);
				}
			}
		}

		protected override void OnExitStateInternal()
		{
			// Allow the agent to go underground if needed.
			// But not if this is a Companion!
			if (!m_aiAgent.Entity.bHasKeyword<Keywords.CompanionKeyword>())
			{
				m_aiAgent.AgentPath.RemoveWalkableTag((int)EWalkableTag.Ground);
			}
		}

		public override Behaviors.AIAction.AIAgentStates eGetStateType()
		{
			return Behaviors.AIAction.AIAgentStates.Aggro;
		}

		#endregion Inherited Members
	}
}
