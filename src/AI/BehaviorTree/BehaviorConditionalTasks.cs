/*
 * Groups Behavior Designer conditional tasks that an entity's behavior tree uses to gate its
 * actions. Each task reads shared variables, usually the acting entity and sometimes a target or
 * transform, and turns one check into Success or Failure in OnUpdate. Several tasks look up the
 * entity's EntityAIAgent and index into its AIData.liAIActions list. That one integer index ties
 * the index-based checks here to the cooldowns, state mask and condition list of a single
 * configured action. Tasks that cache the agent in OnAwake need the shared entity assigned before
 * the tree wakes, and no task carries a result from one update into the next.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Keywords;
using ELLEDEX.Encounter;

using WelroRix.Extensions;
using WelroRix.Singletons;
using UnityEngine;
using ELLEDEX.AI.Behaviors;
using AIConditionItemList = ELLEDEX.Entities.DataConditions.EntityDataConditionList;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ELLEDEX.AI.BehaviorTree
{
	public class BehaviorConditionalTasks
	{
		[TaskDescription("Checks if the static bool 's_bAIEnabled' is true or false.")]
		public class IsAIEnabled : Conditional
		{
			public SharedEntity m_entity;

			private EntityAIAgent m_aiAgent;

			public override void OnAwake()
			{
				// Resolves the agent once at wake; a missing entity or sub-component leaves it
				// null through the null-conditional chain instead of throwing.
				m_aiAgent = m_entity?.Value?.SubComponent<EntityAIAgent>();
			}
			
			public override void OnStart()
			{
				// Retries the lookup on each start while the agent is still null, so an entity
				// assigned to the shared variable after wake is still picked up.
				if (m_aiAgent == null)
				{
					m_aiAgent = m_entity?.Value?.SubComponent<EntityAIAgent>();
				}
			}

			public override TaskStatus OnUpdate()
			{
				// All four must hold: both global static switches, a resolved agent and that
				// agent's own flag. A null agent yields Failure rather than an exception.
				return EntityAIAgent.s_bAIEnabled && EntityAIAgent.s_bAICheatEnabled && m_aiAgent != null && m_aiAgent.m_bLocalAIEnabled
					? TaskStatus.Success
					: TaskStatus.Failure;
			}
		}

        public class HasValidTarget : Conditional
        {
            public SharedEntity m_entity;
            public SharedEntity m_targetEntity;

            public override TaskStatus OnUpdate()
			{
                // Only the target variable is checked; m_entity is not read by this task.
                if (m_targetEntity.Value == null)
                {
                    return TaskStatus.Failure;
                }

                return TaskStatus.Success;
			}
		}

        public class IsInRange : Conditional
        {
            public SharedEntity m_sharedEntity;
            public SharedTransform m_tTargetTransform;
            public SharedFloat m_fMinMoveRange;
            public SharedFloat m_fMaxMoveRange;

            private float m_fCachedMagDistanceToTarget;

            public override TaskStatus OnUpdate()
            {

                // Full 3D distance, height included, compared unsquared against the shared bounds;
                // for example, min 2 and max 10 give Failure at exactly 2 or 10 and Success at 5.
                m_fCachedMagDistanceToTarget = Vector3.Magnitude(m_tTargetTransform.Value.position - m_sharedEntity.Value.transform.position);
                m_fCachedMagDistanceToTarget = Vector3.Magnitude(m_tTargetTransform.Value.position - m_sharedEntity.Value.transform.position);

                // Success needs the distance to be above the minimum and below the maximum.
                if (m_fCachedMagDistanceToTarget > m_fMinMoveRange.Value && m_fCachedMagDistanceToTarget < m_fMaxMoveRange.Value)
                {
                    return TaskStatus.Success;
                }
                else
                {
                    return TaskStatus.Failure;
                }
            }
        }

        public class IsAboveHealthThreshhold : Conditional
        {
            public SharedEntity m_sharedEntity;
            [Tooltip("Range from 0 to 1.")]
            public float m_fHealthThreshhold;

            public override TaskStatus OnUpdate()
            {
                // A null entity makes the lifted comparison false, so the task fails. The strict >
                // means health equal to the threshold fails here: 0.5 against 0.5 fails, while
                // IsBelowHealthThreshhold succeeds for it.
                if (m_sharedEntity.Value?.fGetRelativeHealth() > m_fHealthThreshhold)
                {
                    return TaskStatus.Success;
                }
                else
                {
                    return TaskStatus.Failure;
                }
            }
        }

        public class IsBelowHealthThreshhold : Conditional
        {
            public SharedEntity m_sharedEntity;
            [Tooltip("Range from 0 to 1.")]
            public float m_fHealthThreshhold;

            public override TaskStatus OnUpdate()
            {
                // Uses <=, so the two health tasks split every non-null health value between them;
                // a null entity fails here as well.
                if (m_sharedEntity.Value?.fGetRelativeHealth() <= m_fHealthThreshhold)
                {
                    return TaskStatus.Success;
                }
                else
                {
                    return TaskStatus.Failure;
                }
            }
        }

        public class TargetHasKeyword : Conditional
        {
            public SharedEntity m_targetEntity;

            [SerializeField]
            private KeywordBase m_keyword;

            public override TaskStatus OnUpdate()
            {
                // The keyword to test comes from the serialized private field set in the
                // inspector, not from a shared variable.
                if (!m_targetEntity.Value.bHasKeyword(m_keyword))
                {
                    return TaskStatus.Failure;
                }
                else
                {
                    return TaskStatus.Success;
                }
            }
        }

        public class IsAllowedToCast : Conditional
        {
            public SharedEntity m_entity;
            
            public override TaskStatus OnUpdate()
            {
                EntityAbilityHandler abilityHandler = m_entity.Value.SubComponent<EntityAbilityHandler>();

                // Success in two cases: no ability is in use, or the ability in use is marked
                // power-charged in its activation data. It fails while a non-power-charged ability
                // is in use, or while bUsingAbility is true with no AbilityDataInUse.
                return abilityHandler.AbilityDataInUse != null
                       && abilityHandler.bUsingAbility
                       && abilityHandler.AbilityDataInUse.Ability.ActivationData.bIsPowerChargedAbility
                    ? TaskStatus.Success
                    : !abilityHandler.bUsingAbility
                        ? TaskStatus.Success
                        : TaskStatus.Failure;
            }
        }

        [TaskDescription("Checks if the entity is allowed to act, i.e. if it is defeated or not.")]
        public class AllowedToAct : Conditional
		{
			public SharedEntity m_entity;
			
			public override TaskStatus OnUpdate()
			{
				return m_entity.Value.bDefeated
					? TaskStatus.Failure 
					: TaskStatus.Success;
			}
		}

		[TaskDescription("Checks if the agent has an ability with index X.")]
		public class HasAbilityOfIndex : Conditional
		{
			public SharedEntity m_entity;

			[SerializeField] 
			private int m_iIndex;
			
			public override TaskStatus OnUpdate()
			{
				// Null entries and an index past the end of the list return Failure.
				return m_iIndex >= m_entity.Value.SubComponent<EntityAIAgent>().AIData.liAIActions.Count
				       || m_entity.Value.SubComponent<EntityAIAgent>().AIData.liAIActions[m_iIndex] == null 
					? TaskStatus.Failure 
					: TaskStatus.Success;
			}
		}

		[TaskDescription("Checks if the agent is using Ability with index X.")]
		public class IsUsingAbilityOfIndex : Conditional
		{
			public SharedEntity m_entity;

			[SerializeField] 
			private int m_iIndex;
			
			public override TaskStatus OnUpdate()
			{
				if (m_iIndex >= m_entity.Value.SubComponent<EntityAIAgent>().AIData.liAIActions.Count)
				{
					return TaskStatus.Failure;
				}

				// Past the count check the index is inside the list, but the entry itself may
				// still be null, which fails below.
				AIAction currentAction = m_entity.Value.SubComponent<EntityAIAgent>().AIData.liAIActions[m_iIndex];
				
				if(currentAction == null)
				{
					return TaskStatus.Failure;
				}

				EntityAbilityHandler entityAbilityHandler = m_entity.Value.SubComponent<EntityAbilityHandler>();
				
				// Success needs an ability in progress whose getter equals the ability configured
				// on the action at this index.
				return entityAbilityHandler.AbilityDataInUse != null && entityAbilityHandler.bUsingAbility && currentAction.Ability.Equals(entityAbilityHandler.AbilityDataInUse.IAbilityGetter)
					? TaskStatus.Success 
					: TaskStatus.Failure;
			}
		}

		[TaskDescription("Checks if the ability conditions of given index is met.")]
		public class IsAbilityConditionOfIndexMet : Conditional
		{
			public SharedEntity m_entity;

			[SerializeField]
			private int m_iAbilityIndex;

			private EntityAIAgent m_agent;
			
			public override void OnAwake()
			{
				// Caches the agent once, so the shared entity must already hold a value at wake.
				m_agent = m_entity.Value.SubComponent<EntityAIAgent>();
			}

			public override TaskStatus OnUpdate()
			{
				if (m_iAbilityIndex >= m_agent.AIData.liAIActions.Count)
				{
					return TaskStatus.Failure;
				}

				AIAction action = m_agent.AIData.liAIActions[m_iAbilityIndex];
				AIConditionItemList conditionList = action.ConditionList;

				if (conditionList != null)
				{
					// Advances the condition list by the entity's delta time before reading it.
					// The subject is the entity itself while idle and the agent's current target
					// otherwise.
					conditionList.OnUpdate(m_entity.Value.fDeltaTime, m_agent.bIsIdle ? m_entity.Value : m_agent.EntityTarget, m_entity.Value);
				}

				// A null condition list counts as met; otherwise the result is whatever
				// bUpdateConditionStates reports for the same subject choice.
				return m_agent.AIData.liAIActions[m_iAbilityIndex].ConditionList == null 
				       || m_agent.AIData.liAIActions[m_iAbilityIndex].ConditionList.bUpdateConditionStates(m_agent.bIsIdle ? m_entity.Value : m_agent.EntityTarget, m_entity.Value)
					? TaskStatus.Success
					: TaskStatus.Failure;
			}
		}
		
		[TaskDescription("Checks if the ability of given index is usable in the current agent state (Idle, Alert, Aggro)")]
		public class IsAbilityUsableInAgentState : Conditional
		{
			public SharedEntity m_entity;

			[SerializeField] 
			private int m_iAbilityIndex;

			private EntityAIAgent m_agent;

			public override void OnAwake()
			{
				m_agent = m_entity.Value.SubComponent<EntityAIAgent>();
			}

			public override TaskStatus OnUpdate()
			{
				// Fails for an index past the end of the list, or unless the current state type's
				// flag is set in the action's StateUsability mask.
				return m_iAbilityIndex >= m_agent.AIData.liAIActions.Count
				       || !EnumHelper.bHasFlag((int)m_agent.AIData.liAIActions[m_iAbilityIndex].StateUsability, (int)m_agent.AIAgentStateMachine.CurrentState.eGetStateType()) 
						? TaskStatus.Failure
						: TaskStatus.Success;
			}
		}

		[TaskDescription("Checks if the ability of given index is ready to be used.")]
		public class IsAbilityReady : Conditional
		{
			public SharedEntity m_entity;

			[SerializeField]
			private int m_iAbilityIndex;

			private EntityAIAgent m_agent;
            
			public override void OnAwake()
			{
				m_agent = m_entity.Value.SubComponent<EntityAIAgent>();
			}
            
			public override TaskStatus OnUpdate()
			{
				// No index check is made here; the cooldown tracker receives the raw index.
				return m_agent.AgentCooldowns.bIsAbilityReady(m_iAbilityIndex)
					? TaskStatus.Success
					: TaskStatus.Failure;
			}
		}
	}
}
