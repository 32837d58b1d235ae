namespace ELLEDEX.Entities
{
    /// <summary>
    /// Marks an object that an entity waits for before destroying its GameObject: the destroy is
    /// put off while any dependency added with Entity.AddDestroyDependency is still registered.
    /// </summary>
    public interface IEntityDependency
    {
    }
}
