namespace ELLEDEX.DataConditions.GenericDataConditionComparers
{
    /// <summary>
    /// Comparer for conditions that check ownership: Has wants the value present, HasNot wants it
    /// absent.
    /// </summary>
    public enum HasComparer
    {
        Has,
        HasNot
    }
}
