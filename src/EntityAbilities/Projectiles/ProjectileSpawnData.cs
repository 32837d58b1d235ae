/*
 * Carries the inputs for spawning one projectile of a volley: the owning ability handler, the area
 * prefab, a transform to ignore for collisions, usage data, target and direction, plus this
 * projectile's index within the total count. Dispose puts the index and count back to the field
 * defaults and clears every reference field.
 */
using ELLEDEX.AbilityArea;
using ELLEDEX.AbilityStateMachine;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.Projectiles
{
    public class ProjectileSpawnData : System.IDisposable
    {
        public IAbilityHandler    m_ownerAbilityHandler;
        public AbilityAreaObject  p_abilityAreaPrefab;
        public Transform          m_tIgnoreCollider;
        public AbilityUsageData   m_abilityUsageData;
        public Transform          m_tProjectileTarget;
        public Vector3            m_v3SpawnDirection;
        public int                m_iProjectileIndex;
        /// <summary>
        /// Defaults to 1 so a lone projectile counts as a volley of one; Dispose restores this same
        /// value.
        /// </summary>
        public int                m_iTotalProjectileCount = 1;

        /// <summary>
        /// Usage data, target and spawn direction are left unset here and have to be assigned by
        /// the caller before use.
        /// </summary>
        public ProjectileSpawnData(IAbilityHandler _abilityHandler, AbilityAreaObject _abilityAreaPrefab, Transform _tIgnoreTransform, int _iProjectileIndex, int _iTotalProjectileCount)
        {
            m_ownerAbilityHandler = _abilityHandler;
            p_abilityAreaPrefab   = _abilityAreaPrefab;
            m_tIgnoreCollider     = _tIgnoreTransform;
            m_iProjectileIndex = _iProjectileIndex;
            m_iTotalProjectileCount = _iTotalProjectileCount;
        }
        
        public void Dispose()
        {
            m_iProjectileIndex = 0;
            m_iTotalProjectileCount = 1;
            m_ownerAbilityHandler = null;
            p_abilityAreaPrefab = null;
            m_tIgnoreCollider = null;
            m_abilityUsageData = null;
            m_tProjectileTarget = null;
        }
    }
}
