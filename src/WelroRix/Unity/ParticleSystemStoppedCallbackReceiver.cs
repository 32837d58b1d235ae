using System;
using UnityEngine;

namespace WelroRix.Unity
{
    /// <summary>
    /// Turns the engine's OnParticleSystemStopped message into an event, so scripts on other
    /// objects can wait for a particle system to run out.
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleSystemStoppedCallbackReceiver : MonoBehaviour
    {
        private ParticleSystem m_particleSystem;

        /// <summary>
        /// Raised each time the particle system has stopped and its last particles are gone.
        /// </summary>
        public event Action ParticleSystemStoppedEvent;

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
            // The engine sends the stopped message only with the callback stop action.
            ParticleSystem.MainModule main = ParticleSystem.main;
            main.stopAction = ParticleSystemStopAction.Callback;
        }

        private void OnParticleSystemStopped()
        {
            ParticleSystemStoppedEvent?.Invoke();
        }
    }
}
