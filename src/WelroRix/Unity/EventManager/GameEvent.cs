namespace WelroRix.Unity.EventManager
{
    /// <summary>
    /// Base of every event sent through a UnityEventManager. Each event family derives one base
    /// class from it and gets its own manager, UnityEventManager of that base.
    /// </summary>
    public abstract class GameEvent
    {
    }
}
