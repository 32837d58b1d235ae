/*
 * Tests whether the target's EntityNestingComponent still has a free slot, with HasNot meaning no
 * slot is free. It registers no listeners and returns an empty block message.
 */
using WelroRix.Singletons;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;

namespace ELLEDEX.Entities
{
    public class AvailableNestingSlotCondition : EntityDataConditionBase<HasComparer, VoidComparer>
    {
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) => new();

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // The target must have an EntityNestingComponent; comparers other than Has or HasNot
            // give false.
            if (m_eTComparer == HasComparer.Has)
                return _checkTarget.SubComponent<EntityNestingComponent>().bHasFreeSlots();

            else if (m_eTComparer == HasComparer.HasNot)
                return !_checkTarget.SubComponent<EntityNestingComponent>().bHasFreeSlots();

            return false;
        }

        protected override void StartEventListener() { }
        protected override void StopEventListener() { }
    }
}
