/*
 * Condition on whether one entity may target another, with an event raised when its state changes.
 */
using System;

namespace ELLEDEX.Entities.SubComponents {
    public interface IEntityTargetableCondition {
        event Action IOnTargetableConditionStateChanged;

        bool bITargetableConditionFulfilled(Entity _entitySender, Entity _entityQuery);
    }
}
