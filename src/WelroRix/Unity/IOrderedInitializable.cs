namespace WelroRix.Unity
{
    /// <summary>
    /// A scene component that an OrderedInitializer wakes and starts in turn. Each call must invoke
    /// the callback when the component is done (at once or later); the next component waits for
    /// it.
    /// </summary>
    public interface IOrderedInitializable
    {
        void OrderedAwake(OrderedInitializer.InitializationCallback _finishedCallback);
        void OrderedStart(OrderedInitializer.InitializationCallback _finishedCallback);
    }
}
