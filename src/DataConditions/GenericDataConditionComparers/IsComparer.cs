namespace ELLEDEX.DataConditions.GenericDataConditionComparers
{
    /// <summary>
    /// Comparer for conditions that check a state: Is wants the state, IsNot wants its absence.
    /// </summary>
    public enum IsComparer
    {
        Is,
        IsNot
    }
}
