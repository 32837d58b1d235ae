/*
 * Wraps an EntityAIAgent as a serializable shared behavior-tree variable, assignable directly
 * through an implicit conversion.
 */
using System;
using ELLEDEX.Entities.SubComponents;

namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public class SharedAIAgent : SharedVariable<EntityAIAgent>
    {
        /// <summary>
        /// Each conversion builds a new wrapper with Value set to the agent, so plain agents can be
        /// assigned where a SharedAIAgent is expected.
        /// </summary>
        public static implicit operator SharedAIAgent(EntityAIAgent value) { return new SharedAIAgent { Value = value }; }
    }
}
