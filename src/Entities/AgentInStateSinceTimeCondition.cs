/*
 * Tests how long the target's AI agent has been in one of the flagged states by comparing
 * Time.time minus the agent's fStateEnterTime against m_fTimeInState. Greater and Smaller are both
 * inclusive. Equal holds only on the one frame in which the elapsed time crosses the threshold. It
 * is polled only, so no listeners are registered.
 */
using static ELLEDEX.AI.Behaviors.AIAction;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;
using ELLEDEX.Entities.DataConditions;


namespace ELLEDEX.Entities
{
    public class AgentInStateSinceTimeCondition : EntityDataConditionBase<NumericComparer, AIAgentStates>, INonEventBasedConditionOnly
    {
        /// <summary>
        /// The duration in seconds that the elapsed time in state is compared against.
        /// </summary>
        [SerializeField] private float m_fTimeInState;
        private EntityAIAgent m_aiAgent;

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) => new();
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // A target without an EntityAIAgent is not met; the out parameter also caches the
            // agent so DisposeInternal can clear it.
            if(!_checkTarget.bTryGetSubComponent(out m_aiAgent))
                return false;

            if (m_aiAgent.AIAgentStateMachine == null || m_aiAgent.AIAgentStateMachine.CurrentState == null)
                return false;

            // Equal example: with a 2 s threshold, state entered at 10, a frame at 12.01 and a
            // delta of 0.02 give 2.01 >= 2 and 1.99 < 2, so the condition is met on that frame
            // only.
            if (m_aiAgent != null && m_eTCompareValue.HasFlag(m_aiAgent.AIAgentStateMachine.CurrentState.eGetStateType()))
            {
                // Greater is inclusive; at exactly m_fTimeInState it is met.
                if (m_eTComparer == NumericComparer.Greater)
                    return Time.time - m_aiAgent.fStateEnterTime >= m_fTimeInState;

                else if (m_eTComparer == NumericComparer.Equal)
                    return Time.time - m_aiAgent.fStateEnterTime >= m_fTimeInState && Time.time - Time.deltaTime - m_aiAgent.fStateEnterTime < m_fTimeInState;

                else if(m_eTComparer == NumericComparer.Smaller)
                    return Time.time - m_aiAgent.fStateEnterTime <= m_fTimeInState;
            }
            
            // Outside the flagged states every comparer is false, Smaller included.
            return false;
        }

        protected override void StartEventListener() { }
        protected override void StopEventListener() { }
        protected override void DisposeInternal() => m_aiAgent = null;
    }
}
