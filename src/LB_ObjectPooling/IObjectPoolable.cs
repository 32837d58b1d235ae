namespace LB_ObjectPooling
{
    /// <summary>
    /// Hooks a pool calls on the components of a pooled object's root.
    /// </summary>
    public interface IObjectPoolable
    {
        /// <summary>
        /// Called before the object is handed out, while it is still inactive.
        /// </summary>
        void OnBeforeSpawn();

        /// <summary>
        /// Called before the object is deactivated and returned to its pool.
        /// </summary>
        void OnBeforeRecycle();

        /// <summary>
        /// Called before an inactive pooled object is destroyed because its pool was culled.
        /// </summary>
        void OnPoolCulled();
    }
}
