namespace ELLEDEX.Entities.SubComponents
{
    /// <summary>
    /// Marks a source that keeps an entity's gravity off while it is registered with the entity's
    /// EntityCollisionHandler; gravity returns when the last blocker is removed.
    /// </summary>
    public interface IGravityBlocker
    {
    }
}
