/*
 * Tests whether the target's AI agent is, or is not, in one of the states flagged in
 * m_eTCompareValue. It is polled only, so both listener hooks are empty, and the agent reference
 * cached during a check is cleared on dispose.
 */
using ELLEDEX.AbilityEffects;
using static ELLEDEX.AI.Behaviors.AIAction;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;
using ELLEDEX.Entities.DataConditions;


namespace ELLEDEX.Entities
{
    public class AgentInStateCondition : EntityDataConditionBase<IsComparer, AIAgentStates>, INonEventBasedConditionOnly
    {
        private EntityAIAgent m_aiAgent;
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) => new();

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // The agent is fetched again on every check, so the field always refers to the last
            // target that was checked.
            m_aiAgent = _checkTarget.SubComponent<EntityAIAgent>();

            if (m_aiAgent == null)
                return false;

            // Having no state machine or no current state counts as not met for both Is and IsNot.
            if (m_aiAgent.AIAgentStateMachine == null || m_aiAgent.AIAgentStateMachine.CurrentState == null)
                return false;

            if (m_aiAgent != null)
            {
                // HasFlag is true when all bits of the current state type are set in the
                // configured mask, so configuring several states lets any one of them match.
                if (m_eTComparer == IsComparer.Is)
                    return m_eTCompareValue.HasFlag(m_aiAgent.AIAgentStateMachine.CurrentState.eGetStateType());

                else if (m_eTComparer == IsComparer.IsNot)
                    return !m_eTCompareValue.HasFlag(m_aiAgent.AIAgentStateMachine.CurrentState.eGetStateType());
            }

            return false;
        }

        protected override void StartEventListener() { }
        protected override void StopEventListener() { }
        protected override void DisposeInternal() => m_aiAgent = null;
    }
}
