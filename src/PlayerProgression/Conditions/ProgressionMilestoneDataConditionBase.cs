using System;
using ELLEDEX.DataConditions;

namespace ELLEDEX.PlayerProgression.Conditions
{
    /// <summary>
    /// TComparer must be an enum; all comparing comes from GenericDataCondition.
    /// </summary>
    [Serializable]
    public abstract class ProgressionMilestoneDataConditionBase<TComparer, TCompareValue> :
        GenericDataCondition<PlayerProgressionConditionMockClass, TComparer, TCompareValue>, IProgressionMilestoneDataCondition
        where TComparer : Enum
    {
    }
}
