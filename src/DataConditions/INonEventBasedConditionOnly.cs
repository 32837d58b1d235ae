namespace ELLEDEX.DataConditions
{
    /// <summary>
    /// Marks a condition that has no event to listen to. It is never run event based: it is
    /// evaluated each time its state is asked for, also inside an event based list.
    /// </summary>
    public interface INonEventBasedConditionOnly
    {
    }
}
