using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroRix.Unity
{
    /// <summary>
    /// Collects the active IOrderedInitializable components of its scene in hierarchy order, calls
    /// OrderedAwake on each in turn (each waits for the previous one's callback), then, once its own
    /// Start has run, OrderedStart on each the same way.
    /// </summary>
    public abstract class OrderedInitializer : MonoBehaviour
    {
        public delegate void InitializationCallback();

        private readonly List<IOrderedInitializable> m_liInitializables = new List<IOrderedInitializable>();
        private bool m_bOrderedAwakeFinished;
        private bool m_bStartCalled;
        private bool m_bOrderedStartBegun;

        protected virtual void Awake()
        {
            OnInitializationBegin();
            CollectInitializables();
            RunInOrder(0, true, OnOrderedAwakeFinished);
        }

        protected virtual void Start()
        {
            m_bStartCalled = true;
            TryBeginOrderedStart();
        }

        /// <summary>
        /// Called before the first OrderedAwake.
        /// </summary>
        protected abstract void OnInitializationBegin();

        /// <summary>
        /// Called after the last OrderedStart has reported back.
        /// </summary>
        protected abstract void OnInitializationFinished();

        private void CollectInitializables()
        {
            m_liInitializables.Clear();

            GameObject[] arRoots = gameObject.scene.GetRootGameObjects();
            for (int i = 0; i < arRoots.Length; i++)
            {
                m_liInitializables.AddRange(arRoots[i].GetComponentsInChildren<IOrderedInitializable>());
            }
        }

        private void OnOrderedAwakeFinished()
        {
            m_bOrderedAwakeFinished = true;
            TryBeginOrderedStart();
        }

        private void TryBeginOrderedStart()
        {
            if (!m_bOrderedAwakeFinished || !m_bStartCalled || m_bOrderedStartBegun)
            {
                return;
            }

            m_bOrderedStartBegun = true;
            RunInOrder(0, false, OnInitializationFinished);
        }

        private void RunInOrder(int _iIndex, bool _bAwake, Action _onAllFinished)
        {
            // Components destroyed while waiting are skipped.
            while (_iIndex < m_liInitializables.Count && m_liInitializables[_iIndex] as UnityEngine.Object == null)
            {
                _iIndex++;
            }

            if (_iIndex >= m_liInitializables.Count)
            {
                _onAllFinished();
                return;
            }

            // A callback invoked twice moves on only once.
            bool bCalledBack = false;
            InitializationCallback callback = () =>
            {
                if (bCalledBack)
                {
                    return;
                }
                bCalledBack = true;
                RunInOrder(_iIndex + 1, _bAwake, _onAllFinished);
            };

            if (_bAwake)
            {
                m_liInitializables[_iIndex].OrderedAwake(callback);
            }
            else
            {
                m_liInitializables[_iIndex].OrderedStart(callback);
            }
        }
    }

    /// <summary>
    /// Ordered initializer with a static initialised state, so any script can wait for the scene
    /// that T initialises.
    /// </summary>
    public abstract class OrderedInitializer<T> : OrderedInitializer where T : OrderedInitializer<T>
    {
        private static readonly List<Action> s_liInitializedListeners = new List<Action>();

        public static bool bInitialized { get; private set; }

        /// <summary>
        /// Runs the callback at once when the scene is initialised, otherwise once when it
        /// finishes.
        /// </summary>
        public static void AddInitializedListener(Action _callback)
        {
            if (_callback == null)
            {
                return;
            }

            if (bInitialized)
            {
                _callback();
                return;
            }

            s_liInitializedListeners.Add(_callback);
        }

        protected override void OnInitializationBegin()
        {
            bInitialized = false;
        }

        protected override void OnInitializationFinished()
        {
            bInitialized = true;

            // Copied first, so listeners added during the calls run at once instead of twice.
            Action[] arListeners = s_liInitializedListeners.ToArray();
            s_liInitializedListeners.Clear();
            for (int i = 0; i < arListeners.Length; i++)
            {
                arListeners[i]();
            }
        }

        protected virtual void OnDestroy()
        {
            bInitialized = false;
        }
    }
}
