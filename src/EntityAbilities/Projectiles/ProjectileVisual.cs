/*
 * Shows a pooled projectile's visuals and returns the object to the pool only after its particles
 * have stopped and its trails have had time to fade. OnSpawn restarts the particles, clears the
 * trails and records the longest trail time. RecycleOnClear hides the non-VFX objects and stops
 * emission, then waits: Update times out the trails, and the particle stopped event marks the
 * particles as done. Whichever of the two finishes second calls DoRecycle, which resets the flags
 * and recycles the object under the prefab it was given.
 */
using UnityEngine;
using WelroRix.Unity;
using LB_ObjectPooling.Unity;

namespace ELLEDEX.EntityAbilities.Projectiles
{
    public class ProjectileVisual : MonoBehaviour
    {
        [SerializeField]
        TrailRenderer[] m_arTrailRenderers = default;
        [SerializeField]
        ParticleSystemStoppedCallbackReceiver m_particleSystemStop = default;
        [SerializeField] GameObject[] m_arNonVfxVisuals = default;

        /// <summary>
        /// Pool key supplied by RecycleOnClear and used by DoRecycle.
        /// </summary>
        ProjectileVisual p_prefab = default;
        /// <summary>
        /// Grows to the longest trail time seen and is never lowered, not even by DoRecycle.
        /// </summary>
        float m_fMaxTrailTime = default;
        float m_fTrailClearTime = default;
        bool m_bParticleSystemsStopped = default;
        bool m_bTrailsCleared = default;
        bool m_bWaitingForClear = default;

        
        /// <summary>
        /// Unity editor callback when the component is added or reset; it fills in the serialized
        /// references automatically.
        /// </summary>
        private void Reset()
        {
            EditorGetTrailRenderers();
            EditorGetTrailParticleSystems();
        }
        private void EditorGetTrailRenderers()
        {
            m_arTrailRenderers = GetComponentsInChildren<TrailRenderer>();
        }
        private void EditorGetTrailParticleSystems()
        {
            m_particleSystemStop = GetComponentInChildren<ParticleSystemStoppedCallbackReceiver>();

            if (m_particleSystemStop == null)
            {
                ParticleSystem pfxSys = GetComponentInChildren<ParticleSystem>();
                if (pfxSys != null)
                {
                    // When no receiver exists, adds one to the first child particle system found
                    // so stop events can be observed.
                    m_particleSystemStop = pfxSys.gameObject.AddComponent<ParticleSystemStoppedCallbackReceiver>();
                }
            }
        }
        private void Awake()
        {
            if (m_particleSystemStop != null)
            {
                // Subscribes once for the instance's whole lifetime, not once per spawn.
                m_particleSystemStop.ParticleSystemStoppedEvent += OnParticleSystemStopped;
            }       
        }
        /// <summary>
        /// Counts only while waiting and before the trails are done. With trails of 0.5 and 1.2
        /// seconds, the maximum is 1.2, so the trails count as cleared 1.2 seconds after
        /// RecycleOnClear; recycling then happens if the particles have already stopped.
        /// </summary>
        void Update()
        {
            if (m_bWaitingForClear && !m_bTrailsCleared)
            {
                m_fTrailClearTime += Time.deltaTime;
                if (m_fTrailClearTime >= m_fMaxTrailTime)
                {
                    m_bTrailsCleared = true;

                    if (m_bParticleSystemsStopped)
                    {
                        DoRecycle();
                    }
                }
            }
        }

        public void OnSpawn()
        {
            EnableNonVfxVisuals(true);

            if (m_particleSystemStop != null)
            {
                m_particleSystemStop.ParticleSystem.Play();
            }     
            if (m_arTrailRenderers != null && m_arTrailRenderers.Length > 0)
            {
                for (int i = 0; i < m_arTrailRenderers.Length; i++)
                {
                    m_arTrailRenderers[i].Clear();

                    if (m_arTrailRenderers[i].time > m_fMaxTrailTime)
                    {
                        m_fMaxTrailTime = m_arTrailRenderers[i].time;
                    }
                }
            } 
        }
        public void RecycleOnClear(ProjectileVisual _prefab)
        {
            p_prefab = _prefab;
            // A missing particle system counts as already stopped, and an empty trail array counts
            // as already cleared. When both hold, the object recycles at once.
            m_bParticleSystemsStopped = m_particleSystemStop == null;
            m_bTrailsCleared = m_arTrailRenderers.Length == 0;
            m_bWaitingForClear = !m_bParticleSystemsStopped || !m_bTrailsCleared;

            EnableNonVfxVisuals(false);

            if (m_particleSystemStop != null)
            {
                m_particleSystemStop.ParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }

            if (!m_bWaitingForClear)
            {
                DoRecycle();
            }
        }
        void OnParticleSystemStopped()
        {
            m_bParticleSystemsStopped = true;
            if (m_bTrailsCleared)
            {
                DoRecycle();
            }
        }
        void EnableNonVfxVisuals(bool _bEnable)
        {
            if (m_arNonVfxVisuals == null)
            {
                return;
            }
            for (int i = 0; i < m_arNonVfxVisuals.Length; i++)
            {
                if (m_arNonVfxVisuals[i] != null)
                {
                    m_arNonVfxVisuals[i].SetActive(_bEnable);
                }
            }
        }
        /// <summary>
        /// Resets all wait state before recycling, so the reused instance starts its next
        /// RecycleOnClear fresh.
        /// </summary>
        void DoRecycle()
        {
            m_bWaitingForClear = false;
            m_bTrailsCleared = false;
            m_bParticleSystemsStopped = false;
            m_fTrailClearTime = 0f;
            UnityObjectPooler.Recycle(p_prefab, this);
        }
    }
}
