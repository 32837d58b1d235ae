namespace ELLEDEX.DataConditions
{
    /// <summary>
    /// How a condition list combines its conditions: AND needs all of them met, OR needs one.
    /// </summary>
    public enum CheckType
    {
        AND,
        OR
    }
}
