using LB_ObjectPooling.Unity;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using UnityEngine;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// Spawns pooled particle effects at a transform and lets them go again. The spawned effects
    /// play on spawn and return to their pool by themselves once stopped and played out.
    /// </summary>
    public static class GameplayVFXHelper
    {
        /// <summary>
        /// Spawns at the target's position and rotation, as its child when _bParented. Returns null
        /// without a prefab or target.
        /// </summary>
        public static AutoRecycleParticleSystem SpawnParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, bool _bParented = true)
        {
            if (_tTarget == null)
            {
                return null;
            }

            return SpawnParticleSystem(_prefab, _tTarget, _tTarget.position, _bParented);
        }

        /// <summary>
        /// Spawns at _v3Position with the target's rotation, as the target's child when _bParented.
        /// </summary>
        public static AutoRecycleParticleSystem SpawnParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, Vector3 _v3Position, bool _bParented)
        {
            if (_prefab == null || _tTarget == null)
            {
                return null;
            }

            AutoRecycleParticleSystem instance = UnityObjectPooler.Spawn(_prefab, _v3Position, _tTarget.rotation, _bParented ? _tTarget : null);
            // A pooled copy may come back from a scaled spawn.
            instance.transform.localScale = _prefab.transform.localScale;
            return instance;
        }

        /// <summary>
        /// As SpawnParticleSystem, with the local scale set to _v3Scale (e.g. the size of the
        /// collider the effect wraps).
        /// </summary>
        public static AutoRecycleParticleSystem SpawnScaledParticleSystem(AutoRecycleParticleSystem _prefab, Transform _tTarget, Vector3 _v3Scale, bool _bParented = true)
        {
            AutoRecycleParticleSystem instance = SpawnParticleSystem(_prefab, _tTarget, _bParented);
            if (instance != null)
            {
                instance.transform.localScale = _v3Scale;
            }
            return instance;
        }

        /// <summary>
        /// Stops the effect, which recycles itself once its particles are gone, and clears the
        /// reference. With _bUnparent it finishes where it is instead of following its parent.
        /// Does nothing for a null reference.
        /// </summary>
        public static void RecycleParticleSystem(ref AutoRecycleParticleSystem r_particleSystem, bool _bUnparent = false)
        {
            RecycleParticleSystem(ref r_particleSystem, false, _bUnparent);
        }

        /// <summary>
        /// With _bClear the live particles are removed and the effect recycles at once.
        /// </summary>
        public static void RecycleParticleSystem(ref AutoRecycleParticleSystem r_particleSystem, bool _bClear, bool _bUnparent)
        {
            if (r_particleSystem == null)
            {
                r_particleSystem = null;
                return;
            }

            r_particleSystem.Stop(true, _bClear ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting, _bUnparent);
            r_particleSystem = null;
        }

        /// <summary>
        /// With _bWithDelay the effect plays out before it recycles itself; otherwise it goes back
        /// to the prefab's pool at once.
        /// </summary>
        public static void RecycleParticleSystem(ref AutoRecycleParticleSystem _prefab, ref AutoRecycleParticleSystem r_particleSystem, bool _bWithDelay)
        {
            if (r_particleSystem == null)
            {
                r_particleSystem = null;
                return;
            }

            if (_bWithDelay)
            {
                r_particleSystem.Stop();
            }
            else if (_prefab != null)
            {
                UnityObjectPooler.Recycle(_prefab, r_particleSystem);
            }
            else
            {
                r_particleSystem.Recycle();
            }
            r_particleSystem = null;
        }
    }
}
