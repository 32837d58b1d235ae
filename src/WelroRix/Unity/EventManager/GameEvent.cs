using System;

namespace WelroRix.Unity.EventManager
{
    /// <summary>
    /// Base of every event sent through a UnityEventManager. Each event family derives one base
    /// class from it and gets its own manager, UnityEventManager of that base. Events that are
    /// kept and reused override Dispose to drop the references they carry.
    /// </summary>
    public abstract class GameEvent : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}
