namespace ELLEDEX.DataConditions.GenericDataConditionComparers
{
    /// <summary>
    /// Comparer for conditions that compare a number: the checked value is smaller than, equal to or
    /// greater than the compare value. Whether a comparison is strict is up to each condition.
    /// </summary>
    public enum NumericComparer
    {
        Smaller,
        Equal,
        Greater
    }
}
