/*
 * Tree action that binds the shared entity to the agent on the same GameObject and clears the
 * reached-target flag when it wakes. Updating it then succeeds at once.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.AI.BehaviorTree
{
    public class InitializeTreeVariables : Action
    {
        [SerializeField] SharedEntity m_entity;
        [SerializeField] SharedBool m_bReachedTargetPosition;

        public override void OnAwake()
        {
            m_bReachedTargetPosition.Value = false;
            m_entity.Value = gameObject.GetComponent<EntityAIAgent>().Entity;
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }
}
