/*
 * Keeps the tree's shared target position up to date by asking the agent's path for a destination
 * at intervals set by the current behaviour preset. OnUpdate and ResetDestinationCheckCooldown
 * both go through TryGetTargetPosition, which ticks a private countdown by the entity's
 * fDeltaTime. When the countdown runs out, it measures against the movement or ability target
 * entity, writes the result to the shared vector and mirrors it to the agent.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ELLEDEX.Entities;
using ELLEDEX.Entities.EntityMovement;
using ELLEDEX.Entities.SubComponents;
using Pathfinding;
using UnityEngine;

namespace ELLEDEX.AI.BehaviorTree
{
    public class CalculateAgentTargetPosition : Action
    {
        [SerializeField] private SharedEntity m_entity;
        [SerializeField] private SharedEntity m_abilityTargetEntity;
        [SerializeField] private SharedEntity m_movementTargetEntity;

        [SerializeField] private SharedVector3 m_v3TargetPosition;
        
        [SerializeField] private SharedBool m_bReachedTargetPosition;
        [SerializeField] private SharedBool m_bDestinationCheckOnCooldown;
        [SerializeField] private SharedBool m_bReachedInnerThreshold;

        /// <summary>
        /// Seconds left until the next destination check. The preset's cooldown is added on top of
        /// the leftover rather than replacing it, so any overshoot carries into the next interval.
        /// </summary>
        private float m_fDestinationCheckCooldown;
        private EntityAIAgent m_aiAgent;

        public override void OnAwake()
        {
            m_aiAgent = m_entity.Value.SubComponent<EntityAIAgent>();
        }

        /// <summary>
        /// Sets the shared target position to where the entity stands now; does nothing while no
        /// entity is bound.
        /// </summary>
        public void ResetAgentTargetPosition()
        {
            if (m_entity.Value == null)
            {
                return;
            }

            m_v3TargetPosition.Value = m_entity.Value.transform.position;
        }

        /// <summary>
        /// Zeroes the countdown and runs a check at once, so a new target position is computed in
        /// this call instead of after the remaining interval.
        /// </summary>
        public void ResetDestinationCheckCooldown(EntityMovementPattern _movementPattern)
        {
            if (m_entity.Value == null)
            {
                return;
            }

            m_fDestinationCheckCooldown = 0f;
            TryGetTargetPosition();
        }

        /// <summary>
        /// Fails only when no entity is bound; otherwise it succeeds whether or not a new position
        /// was computed this tick.
        /// </summary>
        public override TaskStatus OnUpdate()
        {
            if (m_entity.Value == null)
            {
                return TaskStatus.Failure;
            }

            TryGetTargetPosition();

            return TaskStatus.Success;
        }

        private void TryGetTargetPosition()
        {
            if (m_aiAgent == null)
            {
                return;
            }

            // A preset cooldown of zero turns checks off: the countdown is left alone and the
            // target position keeps its last value.
            if (m_aiAgent.CurrentBehaviourPreset.BehaviourPresetData.fDestinationCheckCooldown == 0)
            {
                return;
            }

            m_fDestinationCheckCooldown -= m_entity.Value.fDeltaTime;

            // Example with a 0.5 s cooldown and 0.016 s frames: from 0, the first call drops to
            // -0.016, runs a check and adds 0.5 to reach 0.484. No check runs while the path has
            // no active graph.
            if (m_fDestinationCheckCooldown <= 0f &&
                m_aiAgent.AgentPath.ActiveGraph != null)
            {
                m_bReachedInnerThreshold.Value = false;

                m_fDestinationCheckCooldown += m_aiAgent.CurrentBehaviourPreset.BehaviourPresetData.fDestinationCheckCooldown;
                // The check receives the owning entity and the chosen target's transform, or null
                // when no target applies.
                m_v3TargetPosition.Value =
                    m_aiAgent.AgentPath.DestinationCheck(m_entity.Value, GetEntityForTargetPositionCalculation()?.transform);
                m_aiAgent.v3CurrentTaskMovementTarget = m_v3TargetPosition.Value;
            }
        }

        /// <summary>
        /// With a separate movement target enabled, only the movement target counts, and a missing
        /// one yields null with no fallback; otherwise the ability target is used.
        /// </summary>
        private Entity GetEntityForTargetPositionCalculation()
        {
            if (m_aiAgent.CurrentBehaviourPreset.BehaviourPresetData.bUseSeperateMovementTarget)
            {
                if (m_movementTargetEntity != null &&
                    m_movementTargetEntity.Value != null)
                {
                    return m_movementTargetEntity.Value;
                }
            }
            else if (m_abilityTargetEntity != null &&
                     m_abilityTargetEntity.Value != null)
            {
                return m_abilityTargetEntity.Value;
            }


            return null;
        }
    }
}
