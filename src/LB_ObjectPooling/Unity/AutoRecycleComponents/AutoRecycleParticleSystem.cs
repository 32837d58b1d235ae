using System;
using UnityEngine;

namespace LB_ObjectPooling.Unity.AutoRecycleComponents
{
    /// <summary>
    /// A pooled particle effect that returns itself to its pool once its particle system has
    /// stopped and its last particles are gone: one-shot effects after their run, looping ones
    /// after Stop.
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    public class AutoRecycleParticleSystem : MonoBehaviour, IObjectPoolable
    {
        private ParticleSystem m_particleSystem;
        private bool m_bInPool;

        /// <summary>
        /// Raised right before the effect goes back to its pool.
        /// </summary>
        public event Action<AutoRecycleParticleSystem> OnBeforeRecycleEvent;

        public ParticleSystem ParticleSystem
        {
            get
            {
                if (m_particleSystem == null)
                {
                    m_particleSystem = GetComponent<ParticleSystem>();
                }
                return m_particleSystem;
            }
        }

        private void Awake()
        {
            // The engine then sends OnParticleSystemStopped once the system has run out.
            ParticleSystem.MainModule main = ParticleSystem.main;
            main.stopAction = ParticleSystemStopAction.Callback;
        }

        private void OnEnable()
        {
            ParticleSystem.Play(true);
        }

        /// <summary>
        /// Stops the effect. With StopEmitting the live particles play out and the effect recycles
        /// itself when they are gone; with StopEmittingAndClear it recycles at once. With
        /// _bUnparent the effect leaves its parent first, so it finishes in place even when the
        /// parent is deactivated or recycled.
        /// </summary>
        public void Stop(bool _bWithChildren = true, ParticleSystemStopBehavior _eStopBehavior = ParticleSystemStopBehavior.StopEmitting, bool _bUnparent = false)
        {
            if (_bUnparent && transform.parent != null)
            {
                transform.SetParent(null, true);
            }

            ParticleSystem.Stop(_bWithChildren, _eStopBehavior);
        }

        /// <summary>
        /// Returns the effect to its pool at once; an effect that came from no pool is destroyed.
        /// </summary>
        public void Recycle()
        {
            UnityObjectPooler.Recycle(this);
        }

        private void OnParticleSystemStopped()
        {
            if (!m_bInPool && gameObject.activeInHierarchy)
            {
                Recycle();
            }
        }

        public void OnBeforeSpawn()
        {
            m_bInPool = false;
        }

        public void OnBeforeRecycle()
        {
            // Set first: clearing the system below sends OnParticleSystemStopped again.
            m_bInPool = true;
            OnBeforeRecycleEvent?.Invoke(this);
            ParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        public void OnPoolCulled()
        {
        }
    }
}
