/*
 * Runs an agent while it is alert. On entry it clears its cached flags, applies the custom or
 * alert preset and starts a cooldown that blocks switching. Each update after the cooldown, it
 * ticks the idle and aggro condition lists. Unless an ability is in use, it then asks the state
 * machine to move to aggro or idle. While an ability is in use, any match is only remembered, so
 * the switch still happens once the ability ends.
 */
using ELLEDEX.AI.Behaviors;
using static ELLEDEX.AI.Behaviors.AIAction;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.AI.StateMachine
{
    public class AIAgentAlertState : AIAgentStateBase
    {
        /// <summary>
        /// Latches true when the aggro conditions held at any update during ability use and stays
        /// true until the next entry. A brief match while casting is therefore not lost.
        /// </summary>
        private bool m_bWasAggroConditionMetWhileCasting;
        private bool m_bWasIdleConditionMetWhileCasting;

        public AIAgentAlertState(EntityAIAgent _aiAgent, EntityAIData _aiData, AIAgentStateMachine _aiAgentStateMachine) : base(_aiAgent, _aiData, _aiAgentStateMachine)
        {
            m_aiData.EnterAlertConditions.bInitializeConditionsEventBased(m_aiAgent.Entity);
        }

        protected override void OnEnterStateInternal()
        {
            m_bWasAggroConditionMetWhileCasting = false;
            m_bWasIdleConditionMetWhileCasting = false;

            m_aiAgent.SetBehaviourPreset(m_customBehaviourPreset != null
                ? m_customBehaviourPreset
                : m_aiData.AlertBehaviourPreset);
            m_aiAgent.StartCoroutine(coroWaitForAggroSwitchCooldown(m_aiAgent.AIConstants.fAggroStateSwitchCooldown));
        }

        protected override void OnUpdateStateInternal(float _fDeltaTime)
        {
            base.OnUpdateStateInternal(_fDeltaTime);
            if (!m_bAggroStateSwitchAllowed)
            {
                return;
            }

            UpdateConditions(m_aiData.EnterIdleConditions, _fDeltaTime);
            UpdateConditions(m_aiData.EnterAggroConditions, _fDeltaTime);

            if (m_aiAgent.Entity.SubComponent<EntityAbilityHandler>().bUsingAbility)
            {
                CacheConditionStates(ref m_bWasAggroConditionMetWhileCasting, m_aiData.EnterAggroConditions);
                CacheConditionStates(ref m_bWasIdleConditionMetWhileCasting, m_aiData.EnterIdleConditions);
                return;
            }
            TryEnterStates();
        }

        private void TryEnterStates()
        {
            // Aggro is tested first, so if both lists match in the same update the agent escalates
            // rather than calming down. A list with no conditions never triggers its state.
            if (m_aiData.EnterAggroConditions.bHasConditions &&
                (bCanEnterState(m_aiData.EnterAggroConditions) || m_bWasAggroConditionMetWhileCasting))
            {
                m_aiAgentStateMachine.EnterState(AIAgentStates.Aggro);
            }
            else if (m_aiData.EnterIdleConditions.bHasConditions &&
                     (bCanEnterState(m_aiData.EnterIdleConditions) || m_bWasIdleConditionMetWhileCasting))
            {
                m_aiAgentStateMachine.EnterState(AIAgentStates.Idle);
            }
        }

        public override AIAgentStates eGetStateType()
        {
            return AIAgentStates.Alert;
        }
    }
}
