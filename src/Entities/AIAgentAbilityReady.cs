/*
 * Checks whether one AI ability index is off cooldown on the checked entity's agent, inverted by
 * IsNot. Evaluation fetches the agent fresh on each check. The listener keeps the agent it
 * subscribed to in m_aiAgent, so StopEventListener detaches from that same instance even if the
 * listener target has changed. Cooldown-finished events for other indices are ignored.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Entities
{
    public class AIAgentAbilityReady : EntityDataConditionBase<IsComparer, int>
    {
        /// <summary>
        /// Set only by StartEventListener and cleared by StopEventListener; null means no
        /// subscription is active, which makes a second stop a no-op.
        /// </summary>
        EntityAIAgent m_aiAgent;

        #region Evaluate Condition
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            EffectBlockMessageData defaultData = new EffectBlockMessageData();

            return defaultData;
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // The agent is looked up on each check, so every target uses its own agent.
            if (!_checkTarget.bTryGetSubComponent<EntityAIAgent>(out EntityAIAgent aiAgent))
            {
                return false;
            }

            bool bAbilityReady = aiAgent.AgentCooldowns.bIsAbilityReady(m_eTCompareValue);

            if (m_eTComparer == IsComparer.Is)
            {
                return bAbilityReady;
            }
            else if (m_eTComparer == IsComparer.IsNot)
            {
                return !bAbilityReady;
            }

            // Reached only for comparer values other than Is and IsNot.
            return false;
        }
        #endregion

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            if (!m_eventListenerTarget.bTryGetSubComponent<EntityAIAgent>(out m_aiAgent)) return;
            m_aiAgent.m_onAbilityFinishedCooldownEvent += OnAbilityFinishedCooldown;
        }

        void OnAbilityFinishedCooldown(int _iAbilityIndex) {
            // Example: with compare value 3, a finished cooldown for index 1 returns here, and
            // only index 3 triggers re-evaluation.
            if(_iAbilityIndex != m_eTCompareValue)
            {
                return;
            }

            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            // Unsubscribes from the agent that was subscribed to in the start method.
            if(m_aiAgent == null)
            {
                return;
            }

            m_aiAgent.m_onAbilityFinishedCooldownEvent -= OnAbilityFinishedCooldown;
            m_aiAgent = null;
        }
        #endregion
    }
}
