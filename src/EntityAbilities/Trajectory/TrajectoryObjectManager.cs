/*
 * Scene singleton that owns every live TrajectoryObject and drives it once per LateUpdate. Each
 * frame it first destroys the trajectories queued earlier, then advances the rest with their
 * owner's delta time and arc height, and finally asks each one whether its leg ended and whether
 * it should be destroyed. Destruction is queued rather than immediate, so objects removed in one
 * frame are destroyed at the start of the next LateUpdate. It also publishes the tuning values and
 * layer masks the trajectories read.
 */
using System.Collections.Generic;
using WelroRix.Singletons;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.Trajectory
{
    public class TrajectoryObjectManager : MonoBehaviourSingleton<TrajectoryObjectManager>
    {
        [SerializeField] private AbilityConstants m_abilityConstants;
        
        public float fSphereCastBackstepDistance => m_fSphereCastBackstepDistance;
        
        public LayerMask CollisionLayerMask  => m_collisionLayerMask;

        public LayerMask BounceLayerMask => m_bounceLayerMask;

        [SerializeField] private float m_fFallingAcceleration = -9.81f;
        
        [SerializeField, Tooltip("Used to calculate the lateral velocity after colliding with something.")]
        private float m_fLateralCollisionVelocityMultiplier = .1f;
        
        /// <summary>
        /// Counted while airborne after a hit; touching the floor ends it sooner.
        /// </summary>
        [SerializeField, Tooltip("The time a Trajectory Object can fall without hitting ground until it is destroyed.")]
        private float m_fFallingTimeUntilDestroy = 10f;
        
        [SerializeField] private LayerMask m_collisionLayerMask;
        [SerializeField] private LayerMask m_bounceLayerMask;
        
        public float fFallingAcceleration => m_fFallingAcceleration;

        public float fLateralCollisionVelocityMultiplier => m_fLateralCollisionVelocityMultiplier;

        public float fFallingTimeUntilDestroy => m_fFallingTimeUntilDestroy;
        
        /// <summary>
        /// How far behind the visual each sphere cast starts.
        /// </summary>
        [SerializeField] private float m_fSphereCastBackstepDistance = 0.05f;
        
        private List<TrajectoryObject> m_liTrajectoryObjects = new List<TrajectoryObject>();
        /// <summary>
        /// Destruction requests wait here until the next LateUpdate.
        /// </summary>
        private Queue<TrajectoryObject> m_queueTrajectoryDestroyQueue = new Queue<TrajectoryObject>();

        private void LateUpdate() => UpdateTrajectoryObjects();

        private void UpdateTrajectoryObjects()
        {
	        ProcessTrajectoryDestroyQueue();
	        
	        // A trajectory whose data has a height of 0 uses the shared AbilityConstants height
	        // instead.
	        for (int i = 0; i < m_liTrajectoryObjects.Count; i++)
	        {
		        // Update TrajectoryObject position
		        m_liTrajectoryObjects[i].Update(
			        m_liTrajectoryObjects[i].TrajectorySpawnData.m_abilityHandler.fGetOwnerDeltaTime(),
			        m_liTrajectoryObjects[i].TrajectorySpawnData.m_abilityUsageData.GetTrajectoryDataByPowerlevel().fTrajectoryHeight == 0
				        ? m_abilityConstants.fTrajectoryHeight
				        : m_liTrajectoryObjects[i].TrajectorySpawnData.m_abilityUsageData.GetTrajectoryDataByPowerlevel().fTrajectoryHeight);
	        }
	        
	        // Iterates backwards so RemoveAt does not skip the next element.
	        for (int i = m_liTrajectoryObjects.Count - 1; i >= 0; i--)
	        {
		        var trajectory = m_liTrajectoryObjects[i];

		        // Short-circuit: bOnReachedTarget, which spawns the area and may bounce, runs only
		        // once the leg has ended.
		        if (trajectory.bReachedTarget() && trajectory.bOnReachedTarget())
		        {
			        m_liTrajectoryObjects.RemoveAt(i);
			        // Already removed from the list, so only the queue keeps it until the next
			        // frame.
			        DestroyTrajectory(trajectory);
		        }
	        }
        }

        private void ProcessTrajectoryDestroyQueue()
        {
	        while (m_queueTrajectoryDestroyQueue.Count > 0)
	        {
		        var trajectory = m_queueTrajectoryDestroyQueue.Dequeue();
		        trajectory.DestroyTrajectory();
		        
		        // Entries removed earlier by the update loop are no longer listed, and Remove then
		        // does nothing.
		        m_liTrajectoryObjects.Remove(trajectory);
	        }
        }

        /// <summary>
        /// Builds the trajectory, subscribes the optional owner-changed callback, ties it to the
        /// original owner's lifetime, and starts updating it from the next LateUpdate.
        /// </summary>
        public TrajectoryObject SpawnTrajectory(TrajectorySpawnData _spawnData, System.Action<TrajectoryObject> _ownerChangedCallback = null)
        {
	        TrajectoryObject trajectoryObject = new TrajectoryObject(this, _spawnData);
			
	        // Event that gets triggered when the trajectory gets reflected.
	        trajectoryObject.OnTrajectoryOwnerChanged += _ownerChangedCallback;
	        
	        // Add the destroy dependency so the ability effect gets destroyed once the projectile is and vice versa.
	        _spawnData.m_originalOwnerEntity.AddDestroyDependency(trajectoryObject);

	        m_liTrajectoryObjects.Add(trajectoryObject);

	        return trajectoryObject;
        }

        /// <summary>
        /// Destruction waits until the start of the next LateUpdate.
        /// </summary>
        public void DestroyTrajectory(TrajectoryObject _trajectory) => m_queueTrajectoryDestroyQueue.Enqueue(_trajectory);
    }
}
