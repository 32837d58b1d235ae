/*
 * Holds everything a TrajectoryObject needs to start: the ability handler, the original owner, the
 * area prefab, usage data, artifacts, an ignored collider and the start and target positions. The
 * positions are copied as vectors at construction, so later movement of the spawn point or target
 * transform does not affect them; the trajectory itself rewrites them on bounces and reflections.
 */
using System;
using ELLEDEX.AbilityStateMachine;
using ELLEDEX.AbilityArea;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.Trajectory
{
    public class TrajectorySpawnData : IDisposable
    {
        public IAbilityHandler m_abilityHandler;
        /// <summary>
        /// Set once from the handler and left alone by Reflect and Dispose, so dependency removal
        /// reaches the same entity that was registered.
        /// </summary>
        public Entity          m_originalOwnerEntity;
        public AbilityAreaObject            p_abilityAreaPrefab;
        public AbilityUsageData             m_abilityUsageData;
        public EntityArtifacts              m_entityArtifacts;
        
        public Transform m_tIgnoreCollider;
        public Vector3   m_v3StartPosition;
        public Vector3   m_v3TargetPosition;

        public TrajectorySpawnData(
            IAbilityHandler _IAbilityHandler,
            Transform _tSpawnPoint,
            AbilityUsageData _abilityUsageData,
            AbilityAreaObject _abilityAreaPrefab,
            Transform _tIgnoreCollider = null,
            EntityArtifacts _entityArtifacts = null)
        {
	        m_tIgnoreCollider = _tIgnoreCollider;
            m_abilityHandler = _IAbilityHandler;
            m_originalOwnerEntity = _IAbilityHandler.GetOriginalOwner();
            m_abilityUsageData = _abilityUsageData;
            p_abilityAreaPrefab = _abilityAreaPrefab;
            m_entityArtifacts = _entityArtifacts;
  
            m_v3StartPosition = _tSpawnPoint.position;
            // The target is sampled once from the handler's current ability target.
            m_v3TargetPosition = _IAbilityHandler.tGetAbilityTarget().position;
        }
        
        /// <summary>
        /// Clears most references after the trajectory is done; the original owner and the position
        /// values are left in place.
        /// </summary>
        public void Dispose()
        {
	        m_abilityHandler = null;
	        p_abilityAreaPrefab = null;
	        m_abilityUsageData = null;
	        m_entityArtifacts = null;
	        m_tIgnoreCollider = null;
        }
    }
}
