/*
 * Tree action that drops the current target: it clears the agent's entity target and the shared
 * ability target together, then always succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.AI.BehaviorTree
{
    public class ClearTarget : Action
    {
        public SharedEntity m_entity;
        public SharedEntity m_abilityTargetEntity;
        
        public override TaskStatus OnUpdate()
        {
            m_entity.Value.SubComponent<EntityAIAgent>().SetEntityTarget(null);
            m_abilityTargetEntity.Value = null;

            return TaskStatus.Success;
        }
    }
}
