/*
 * Behavior-tree action that makes an AI entity start the ability configured at one index of its
 * AIData action list. Setup resolves the entity, falling back to the EntityAIAgent on this
 * GameObject. It then caches the ability handler and agent, initializes that action's condition
 * list and subscribes to two handler events; if no entity is found, setup is retried each update.
 * Each update checks that the action exists and may be used in the agent's current state. It
 * starts a cast sequence only when no ability is running, there are no input blockers, the
 * cooldown is ready and the conditions hold. The two event handlers clear the handler's
 * bInCastSequence flag when a cast ends.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using WelroRix.Extensions;
using ELLEDEX.AbilityStateMachine;
using ELLEDEX.AI.Behaviors;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;
using AIConditionItemList = ELLEDEX.Entities.DataConditions.EntityDataConditionList;
using EntityStateType = ELLEDEX.AI.Behaviors.AIAction.AIAgentStates;

namespace ELLEDEX.AI.BehaviorTree
{
    public class UseEntityAbility : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField] private SharedEntity m_entity;
        [SerializeField] private SharedEntity m_abilityTargetEntity;
        [SerializeField] private int m_iAbilityIndex;
        [SerializeField] private bool m_bEvaluateAbilityConditions = true;

        private EntityAbilityHandler m_abilityHandler;
        private EntityAIAgent m_aiAgent;

        private EntityAIData AIDataInstance => m_aiAgent?.AIData;

        private bool m_bInitialized;

        public override void OnConditionalAbort()
        {
            m_aiAgent.ResetMovementInput();
        }

        public override void OnAwake()
        {
            m_bInitialized = Initialize();
        }

        private bool Initialize()
        {
            if (m_entity.Value is null)
            {
                m_entity.Value = gameObject.GetComponent<EntityAIAgent>().Entity;
            }

            // If the fallback also finds no entity, setup reports failure and is attempted again
            // on the next update.
            if (m_entity.Value == null)
            {
                return false;
            }

            if (m_abilityHandler == null)
            {
                m_abilityHandler = m_entity.Value.SubComponent<EntityAbilityHandler>();
            }

            if (m_aiAgent == null)
            {
                m_aiAgent = m_entity.Value.SubComponent<EntityAIAgent>();
            }

            InitializeActionConditionList();

            // Subscriptions happen only on a successful setup, and m_bInitialized then keeps setup
            // from running again.
            m_abilityHandler.OnFinishedAbility += OnFinishedAbility;
            m_abilityHandler.OnBeforeCastSequenceFinished += OnCastSequenceFinished;

            return true;
        }

        private void InitializeActionConditionList()
        {
            AIAction action = AIDataInstance.liAIActions[m_iAbilityIndex];
            if (action.Ability != null && action.ConditionList != null)
            {
                action.ConditionList.InitializeConditions(m_entity.Value);
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (!m_bInitialized)
            {
                m_bInitialized = Initialize();
            }

            // While setup is incomplete the agent is null, so AIDataInstance is null; this check
            // then logs an error and fails instead of throwing.
            if (!bAbilityUsageAllowed())
            {
                return TaskStatus.Failure;
            }

            AIAction action = AIDataInstance.liAIActions[m_iAbilityIndex];

            if (action.Ability != null)
            {
                if (m_bEvaluateAbilityConditions && action.ConditionList != null)
                {
                    // Conditions advance on every update, even when the ability cannot start, so
                    // time-based conditions keep counting. The subject is the entity itself while
                    // idle and the ability target otherwise.
                    action.ConditionList.OnUpdate(m_entity.Value.fDeltaTime, m_aiAgent.bIsIdle ? m_entity.Value : m_abilityTargetEntity.Value, m_entity.Value);
                }

                //Initial entrance into ability usage
                if (!m_abilityHandler.bUsingAbility 
                    && !m_aiAgent.bHasInputBlockers
                    && m_aiAgent.AgentCooldowns.bIsAbilityReady(m_iAbilityIndex))
                {
                    // With m_bEvaluateAbilityConditions off, the ability starts as soon as the
                    // other gates pass.
                    if (!m_bEvaluateAbilityConditions || bIsAbilityConditionMet())
                    {
                        m_abilityHandler.SetAbilityGetter(action.Ability);

                        // The cooldown restarts at the moment of casting, before the sequence
                        // runs.
                        m_aiAgent.AgentCooldowns.ResetAbilityCooldown(m_iAbilityIndex);

                        // When the action checks per chain, the condition test goes to
                        // StartCastSequence as a delegate; otherwise null is passed.
                        Func<bool> fDynamicConditionCheck = action.bCheckPerChainAbility ? new Func<bool>(bIsAbilityConditionMet) : null;

                        m_aiAgent.StartCastSequence(fDynamicConditionCheck);

                        // Success only if the chain has already finished by the time
                        // StartCastSequence returns; otherwise Running.
                        return m_abilityHandler.bActiveCastChainFinished ? TaskStatus.Success : TaskStatus.Running;
                    }
                }

                //Stop calculations for power charged ability usage, so that it autocasts at max power
                bool bReachedMaxPower = m_abilityHandler.bUsingAbility && m_abilityHandler.bMaxReachablePowerLevel;
                // Both outcomes return Failure; reaching max power only adds the setting of
                // bFinishedAimingOrPowerCharging.
                if (bReachedMaxPower)
                {
                    m_abilityHandler.bFinishedAimingOrPowerCharging = true;
                    return TaskStatus.Failure;
                }

                return TaskStatus.Failure;
            }
            
            return TaskStatus.Failure;
        }

        private bool bIsAbilityConditionMet()
        {
            if (m_iAbilityIndex >= AIDataInstance.liAIActions.Count)
            {
                return false;
            }

            AIAction action = AIDataInstance.liAIActions[m_iAbilityIndex];

            AIConditionItemList conditionList = action.ConditionList;
            // A null list, or one with no conditions, counts as met.
            if (conditionList != null && conditionList.bHasConditions)
            {
                return conditionList.bUpdateConditionStates(m_aiAgent.bIsIdle ? m_entity.Value : m_abilityTargetEntity.Value, m_entity.Value);
            }
            else
            {
                return true;
            }
        }

        private bool bAbilityUsageAllowed()
        {
            if(AIDataInstance == null)
            {
                Debug.LogError("AbilityUsageAllowed AIDataInstance null");
                return false;
            }
            if(m_iAbilityIndex >= AIDataInstance.liAIActions.Count)
            {
                Debug.LogError($"AbilityUsageAllowed AbilityIndex {m_iAbilityIndex} higher than Action Count {AIDataInstance.liAIActions.Count}");
                return false;
            }
            if(m_aiAgent.AIAgentStateMachine.CurrentState == null)
            {
                Debug.LogError($"AbilityUsageAllowed AgentStateMachine CurrentState null");
                return false;
            }

            EntityStateType eCurrentEntityState = m_aiAgent.AIAgentStateMachine.CurrentState.eGetStateType();
            EntityStateType eAbilityUsageSetting = AIDataInstance.liAIActions[m_iAbilityIndex].StateUsability;

            // For example, a StateUsability that enables Idle and Aggro rejects an agent whose
            // current state is Alert.
            return EnumHelper.bHasFlag((int)eAbilityUsageSetting, (int)eCurrentEntityState);
        }

        private void OnFinishedAbility(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            // Keeps bInCastSequence only when the ability ended normally and the cast chain is not
            // finished; any other finish mode, or a finished chain, clears it.
            if (_eFinishAbilityMode != EntityAbilityHandler.FinishUsingAbilityMode.FinishedAbility || _abilityUsageData.bActiveCastChainFinished)
            {
                m_abilityHandler.bInCastSequence = false;
            }
        }

        private void OnCastSequenceFinished(EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode, AbilityUsageData _abilityUsageData)
        {
            // Same rule as OnFinishedAbility, for the event whose arguments arrive in the opposite
            // order.
            if (_eFinishAbilityMode != EntityAbilityHandler.FinishUsingAbilityMode.FinishedAbility || _abilityUsageData.bActiveCastChainFinished)
            {
                m_abilityHandler.bInCastSequence = false;
            }
        }
    }
}
