/*
 * Runs an agent while it is idle. On entry it clears cached flags, applies the custom or idle
 * preset, drops the current target, interrupts any ability and starts the switch cooldown. After
 * the cooldown, each update ticks the alert and aggro condition lists. While an ability is in use,
 * matches are only cached. Otherwise it moves to aggro or alert, testing aggro first.
 */
using ELLEDEX.AI.Behaviors;
using static ELLEDEX.AI.Behaviors.AIAction;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.AI.StateMachine
{
    public class AIAgentIdleState : AIAgentStateBase
    {
        /// <summary>
        /// Latches true when the alert conditions held during ability use. It is reset on each
        /// entry.
        /// </summary>
        private bool m_bWasAlertConditionMetWhileCasting;
        private bool m_bWasAggroConditionMetWhileCasting;

        public AIAgentIdleState(EntityAIAgent _aiAgent, EntityAIData _aiData, AIAgentStateMachine _aiAgentStateMachine) : base(_aiAgent, _aiData, _aiAgentStateMachine)
        {
            m_aiData.EnterIdleConditions.bInitializeConditionsEventBased(m_aiAgent.Entity);
        }

        protected override void OnEnterStateInternal()
        {
            m_bWasAlertConditionMetWhileCasting = false;
            m_bWasAggroConditionMetWhileCasting = false;

            m_aiAgent.SetBehaviourPreset(m_customBehaviourPreset != null
                ? m_customBehaviourPreset
                : m_aiData.IdleBehaviourPreset);
            // Clearing the target here means an idle agent keeps no target carried over from the
            // state it left.
            m_aiAgent.SetEntityTarget(null);
            // Any ability still running is cut short on entry, so idle never begins mid-cast.
            m_aiAgent.Entity.SubComponent<EntityAbilityHandler>().IInterruptAbility(
                EntityAbilityHandler.FinishUsingAbilityMode.InterruptedManually);
            m_aiAgent.StartCoroutine(coroWaitForAggroSwitchCooldown(m_aiAgent.AIConstants.fAggroStateSwitchCooldown));
        }

        protected override void OnUpdateStateInternal(float _fDeltaTime)
        {
            base.OnUpdateStateInternal(_fDeltaTime);

            if (!m_bAggroStateSwitchAllowed)
            {
                return;
            }

            UpdateConditions(m_aiData.EnterAlertConditions, _fDeltaTime);
            UpdateConditions(m_aiData.EnterAggroConditions, _fDeltaTime);

            // No switch is made while an ability runs. The caches keep any match until it ends,
            // because the conditions may no longer hold by then.
            if (m_aiAgent.Entity.SubComponent<EntityAbilityHandler>().bUsingAbility)
            {
                CacheConditionStates(ref m_bWasAggroConditionMetWhileCasting, m_aiData.EnterAggroConditions);
                CacheConditionStates(ref m_bWasAlertConditionMetWhileCasting, m_aiData.EnterAlertConditions);
                return;
            }

            TryEnterStates();
        }

        private void TryEnterStates()
        {
            if (m_aiData == null)
            {
                Debug.Log("Fuck dis!");
            }
            if (m_aiData.EnterAggroConditions.bHasConditions &&
                (bCanEnterState(m_aiData.EnterAggroConditions) || m_bWasAggroConditionMetWhileCasting))
            {
                m_aiAgentStateMachine.EnterState(AIAgentStates.Aggro);
            }
            else if (m_aiData.EnterAlertConditions.bHasConditions &&
                     (bCanEnterState(m_aiData.EnterAlertConditions) || m_bWasAlertConditionMetWhileCasting))
            {
                m_aiAgentStateMachine.EnterState(AIAgentStates.Alert);
            }
        }

        public override AIAgentStates eGetStateType()
        {
            return AIAgentStates.Idle;
        }
    }
}
