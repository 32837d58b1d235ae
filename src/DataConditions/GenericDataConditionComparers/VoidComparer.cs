namespace ELLEDEX.DataConditions.GenericDataConditionComparers
{
    /// <summary>
    /// Placeholder for a comparer or compare value that a condition does not use; it carries no
    /// data.
    /// </summary>
    public enum VoidComparer
    {
    }
}
