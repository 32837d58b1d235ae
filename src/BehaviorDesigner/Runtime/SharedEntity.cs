/*
 * Shares an Entity between behavior-tree tasks, with an implicit conversion that wraps a plain
 * Entity.
 */
using System;
using ELLEDEX.Entities;

namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public class SharedEntity : SharedVariable<Entity>
    {
        public static implicit operator SharedEntity(Entity value) { return new SharedEntity { Value = value }; }
    }
}
