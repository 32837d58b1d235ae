/*
 * Builds an entity condition over an AI agent's ability cooldowns. Each check fetches the target's
 * EntityAIAgent, stores it in m_aiAgent and asks its AgentCooldowns about the configured indices.
 * The listener subscribes to the listener target's cooldown-finished event and re-evaluates
 * whenever any cooldown finishes. A target without an agent fails the check.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// With Is, true when at least one of the listed ability indices is ready (an empty list gives
    /// false); IsNot gives the opposite.
    /// </summary>
    public class AIAgentAbilitiesReady : EntityDataConditionBase<IsComparer, int[]>
    {
        /// <summary>
        /// Overwritten by every check through the out parameter; the event methods don't use it and
        /// look the agent up again themselves.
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
            if (!_checkTarget.bTryGetSubComponent<EntityAIAgent>(out m_aiAgent))
            {
                return false;
            }

            bool bAbilityReady = false;

            // Loop over all abilities that we want to check
            for (int i = 0; i < m_eTCompareValue.Length; i++)
            {
                // Stops at the first ready index, so with indices {2, 5} where 2 is ready, index 5
                // is never queried.
                if (m_aiAgent.AgentCooldowns.bIsAbilityReady(m_eTCompareValue[i]))
                {
                    bAbilityReady = true;
                    break;
                }
            }

            // Any comparer value other than IsNot counts as Is here.
            return m_eTComparer == IsComparer.IsNot ? !bAbilityReady : bAbilityReady;
        }
        #endregion

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            if (!m_eventListenerTarget.bTryGetSubComponent<EntityAIAgent>(out EntityAIAgent aiAgent)) return;
            aiAgent.m_onAbilityFinishedCooldownEvent += OnAbilityFinishedCooldown;
        }

        /// <summary>
        /// Every finished cooldown triggers re-evaluation, whatever its index, unlike the
        /// single-ability condition, which filters on its index.
        /// </summary>
        void OnAbilityFinishedCooldown(int _iAbilityIndex) {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            // Looks the agent up again instead of keeping the instance from the start method, so
            // it detaches from whatever agent the listener target holds now; a null listener
            // target returns early.
            if(m_eventListenerTarget == null || !m_eventListenerTarget.bTryGetSubComponent<EntityAIAgent>(out EntityAIAgent aiAgent))
            {
                return;
            }

            aiAgent.m_onAbilityFinishedCooldownEvent -= OnAbilityFinishedCooldown;
        }
        #endregion
    }
}
