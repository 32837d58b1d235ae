/*
 * Holds the agent in a custom state. Entering it interrupts any ability in use, applies the preset
 * given through SetCustomPreset and starts the switch cooldown. It adds no transitions of its own
 * per update, so it only changes when another caller enters a different state.
 */
using ELLEDEX.AI.Behaviors;
using static ELLEDEX.AI.Behaviors.AIAction;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.AI.StateMachine
{
    public class AIAgentCustomState : AIAgentStateBase
    {
        public AIAgentCustomState(EntityAIAgent _aiAgent, EntityAIData _aiData, AIAgentStateMachine _aiAgentStateMachine) : base(_aiAgent, _aiData, _aiAgentStateMachine)
        {
        }

        protected override void OnEnterStateInternal()
        {
            m_aiAgent.Entity.SubComponent<EntityAbilityHandler>().IInterruptAbility(
                EntityAbilityHandler.FinishUsingAbilityMode.InterruptedManually);
            m_aiAgent.SetBehaviourPreset(m_customBehaviourPreset);
            m_aiAgent.StartCoroutine(coroWaitForAggroSwitchCooldown(m_aiAgent.AIConstants.fAggroStateSwitchCooldown));
        }

        public override AIAgentStates eGetStateType()
        {
            return AIAgentStates.Custom;
        }
    }
}
