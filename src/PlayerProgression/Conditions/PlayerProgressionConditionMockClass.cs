namespace ELLEDEX.PlayerProgression.Conditions
{
    /// <summary>
    /// Check target of progression conditions. They read the saved progression and the players,
    /// not an object, so one shared instance
    /// (<see cref="ProgressionMilestoneDataConditionList.s_mockCheckTarget"/>) stands in for the
    /// target.
    /// </summary>
    public class PlayerProgressionConditionMockClass
    {
    }
}
