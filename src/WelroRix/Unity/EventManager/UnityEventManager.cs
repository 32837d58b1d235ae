using System;
using System.Collections.Generic;
using WelroRix.Singletons;

namespace WelroRix.Unity.EventManager
{
    /// <summary>
    /// Event channel for one event family. Listeners subscribe to an event type and are called at
    /// once, in the order they subscribed, when an event of that type or of a type derived from it
    /// is triggered. One instance exists per family: a scene may hold a subclass
    /// (EntityEventManager and the like); otherwise the first read of Instance creates a plain
    /// manager.
    /// </summary>
    public class UnityEventManager<TBase> : MonoBehaviourSingletonLazy<UnityEventManager<TBase>> where TBase : GameEvent
    {
        private class Listener
        {
            public Delegate m_original;
            public Action<TBase> m_invoke;
            public bool m_bOnce;
            public bool m_bRemoved;
        }

        private readonly Dictionary<Type, List<Listener>> m_dictListeners = new Dictionary<Type, List<Listener>>();

        /// <summary>
        /// Adding the same listener twice for one event type keeps only the first.
        /// </summary>
        public void AddListener<T>(Action<T> _listener) where T : TBase
        {
            Add(_listener, false);
        }

        /// <summary>
        /// The listener is removed right before its first call.
        /// </summary>
        public void AddListenerOnce<T>(Action<T> _listener) where T : TBase
        {
            Add(_listener, true);
        }

        public void RemoveListener<T>(Action<T> _listener) where T : TBase
        {
            if (_listener == null || !m_dictListeners.TryGetValue(typeof(T), out List<Listener> liListeners))
            {
                return;
            }

            for (int i = liListeners.Count - 1; i >= 0; i--)
            {
                if (liListeners[i].m_original.Equals(_listener))
                {
                    liListeners[i].m_bRemoved = true;
                    liListeners.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Calls the listeners of the event's own type, then those of each base type up to the
        /// family's base. Listeners added while the event is being sent are first called by the
        /// next trigger; listeners removed meanwhile are skipped.
        /// </summary>
        public void TriggerEvent(TBase _event)
        {
            if (_event == null)
            {
                return;
            }

            for (Type type = _event.GetType(); type != null && typeof(TBase).IsAssignableFrom(type); type = type.BaseType)
            {
                if (m_dictListeners.TryGetValue(type, out List<Listener> liListeners) && liListeners.Count > 0)
                {
                    InvokeListeners(liListeners, _event);
                }
            }
        }

        private static void InvokeListeners(List<Listener> _liListeners, TBase _event)
        {
            Listener[] arListeners = _liListeners.ToArray();
            for (int i = 0; i < arListeners.Length; i++)
            {
                Listener listener = arListeners[i];
                if (listener.m_bRemoved)
                {
                    continue;
                }

                if (listener.m_bOnce)
                {
                    listener.m_bRemoved = true;
                    _liListeners.Remove(listener);
                }

                listener.m_invoke(_event);
            }
        }

        protected virtual void Update()
        {
            OnAfterEventQueueUpdate();
        }

        /// <summary>
        /// Called once per frame after the manager's own update, for work a family does each frame.
        /// </summary>
        protected virtual void OnAfterEventQueueUpdate()
        {
        }

        private void Add<T>(Action<T> _listener, bool _bOnce) where T : TBase
        {
            if (_listener == null)
            {
                return;
            }

            if (!m_dictListeners.TryGetValue(typeof(T), out List<Listener> liListeners))
            {
                liListeners = new List<Listener>();
                m_dictListeners.Add(typeof(T), liListeners);
            }

            for (int i = 0; i < liListeners.Count; i++)
            {
                if (liListeners[i].m_original.Equals(_listener))
                {
                    return;
                }
            }

            liListeners.Add(new Listener
            {
                m_original = _listener,
                m_invoke = _event => _listener((T)_event),
                m_bOnce = _bOnce,
            });
        }
    }
}
