using ELLEDEX.DataConditions;

namespace ELLEDEX.PlayerProgression.Conditions
{
    /// <summary>
    /// Adds no members; it names data conditions over PlayerProgressionConditionMockClass.
    /// </summary>
    public interface IProgressionMilestoneDataCondition : IDataConditionBase<PlayerProgressionConditionMockClass>
    {
    }
}
