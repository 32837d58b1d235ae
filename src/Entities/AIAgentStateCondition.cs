/*
 * Tests the checked entity's AI state machine against a configured AIAgentStates value with a flag
 * test, and IsNot inverts the result. Evaluation writes the looked-up agent into m_aiAgent each
 * time. The listener keeps its own reference in m_listenedAIAgent, so unsubscribing targets the
 * same agent it subscribed to. Re-evaluation runs on the agent's OnAggroStateChanged event.
 */
using ELLEDEX.AbilityEffects;
using static ELLEDEX.AI.Behaviors.AIAction;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;
using WelroRix.Extensions;

namespace ELLEDEX.Entities
{
    public class AIAgentStateCondition : EntityDataConditionBase<IsComparer, AIAgentStates>
    {
        /// <summary>
        /// Scratch reference overwritten by every evaluation; event handling doesn't use it.
        /// </summary>
        EntityAIAgent m_aiAgent;
        EntityAIAgent m_listenedAIAgent;
        #region Evaluate Condition
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            EffectBlockMessageData defaultData = new EffectBlockMessageData();

            return defaultData;
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // Looks up the agent on every check.
            if(!_checkTarget.bTryGetSubComponent<EntityAIAgent>(out m_aiAgent))
            {
                return false;
            }

            // An agent without a state machine fails both Is and IsNot.
            if(m_aiAgent.AIAgentStateMachine == null)
            {
                return false;
            }

            if(m_eTComparer == IsComparer.Is)
            {
                // Passes the current state and the compare value as ints to EnumHelper.bHasFlag,
                // so this is a flag test rather than an == comparison.
                return EnumHelper.bHasFlag((int)m_aiAgent.AIAgentStateMachine.eCurrentState, (int)m_eTCompareValue);
            }
            else if(m_eTComparer == IsComparer.IsNot)
            {
                return !EnumHelper.bHasFlag((int)m_aiAgent.AIAgentStateMachine.eCurrentState, (int)m_eTCompareValue);
            }

            // Reached only for comparer values other than Is and IsNot.
            return false;
        }
        #endregion

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            if (!m_eventListenerTarget.bTryGetSubComponent<EntityAIAgent>(out EntityAIAgent aiAgent)) return;
            aiAgent.OnAggroStateChanged += OnAggroStateChanged;
            m_listenedAIAgent = aiAgent;
        }

        void OnAggroStateChanged(AIAgentStates _eState)
        {
            // The passed state isn't used here.
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            // Null when no subscription is active, so a stop without a prior start, or a second
            // stop, returns here.
            if(m_listenedAIAgent == null)
            {
                return;
            }
            m_listenedAIAgent.OnAggroStateChanged -= OnAggroStateChanged;
            m_listenedAIAgent = null;
        }
        #endregion
    }
}
