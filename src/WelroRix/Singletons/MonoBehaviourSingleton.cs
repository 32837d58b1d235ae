using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroRix.Singletons
{
    /// <summary>
    /// One live instance per type, reachable through the static Instance. The instance is set in
    /// Awake; CreateInstance may be called again later (for example from an ordered initializer)
    /// and makes the caller the instance. Subclasses of MonoBehaviourSingletonLazy create their
    /// own GameObject when Instance is read while none exists.
    /// </summary>
    public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_instance;
        private static readonly bool s_bCreateOnFirstUse = typeof(MonoBehaviourSingletonLazy<T>).IsAssignableFrom(typeof(T));
        private static readonly List<Action> s_liInstanceCreatedListeners = new List<Action>();

        /// <summary>
        /// Raised each time a new object becomes the instance.
        /// </summary>
        public static event Action OnInstanceCreated;

        public static T Instance
        {
            get
            {
                if (s_instance == null && s_bCreateOnFirstUse)
                {
                    CreateOnFirstUse();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Runs the callback at once when an instance exists, otherwise once when the next instance
        /// is created.
        /// </summary>
        public static void AddInstanceCreatedListener(Action _callback)
        {
            if (_callback == null)
            {
                return;
            }

            if (s_instance != null)
            {
                _callback();
                return;
            }

            s_liInstanceCreatedListeners.Add(_callback);
        }

        protected virtual void Awake()
        {
            CreateInstance();
        }

        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(s_instance, this))
            {
                s_instance = null;
            }
        }

        /// <summary>
        /// Makes this object the instance. Calling it again while this object already is the
        /// instance does nothing.
        /// </summary>
        protected void CreateInstance()
        {
            T self = this as T;
            if (self == null || ReferenceEquals(s_instance, self))
            {
                return;
            }

            s_instance = self;

            OnInstanceCreated?.Invoke();

            // Copied first, so a listener that registers again is kept for the next instance.
            if (s_liInstanceCreatedListeners.Count > 0)
            {
                Action[] arListeners = s_liInstanceCreatedListeners.ToArray();
                s_liInstanceCreatedListeners.Clear();
                for (int i = 0; i < arListeners.Length; i++)
                {
                    arListeners[i]();
                }
            }
        }

        private static void CreateOnFirstUse()
        {
            GameObject go = new GameObject(typeof(T).Name);
            DontDestroyOnLoad(go);
            T component = go.AddComponent<T>();

            // AddComponent runs Awake, which sets the instance; this covers a subclass whose Awake
            // does not call the base.
            if (s_instance == null)
            {
                (component as MonoBehaviourSingleton<T>)?.CreateInstance();
            }
        }
    }
}
