/*
 * Keeps a list of entities inside a fan-shaped trigger collider, together with the time each one
 * entered. The two lists are parallel: an entity and its entry time share an index, so every add
 * and removal touches both. The collider is disabled and the lists cleared when the entity
 * initializes and before it is destroyed, and the collider is re-enabled when the entity is
 * possessed. Entities leave the lists on trigger exit, or when any entity raises a global defeated
 * or destroyed event.
 */
using WelroRix.Unity.EventManager;
using WelroRix.Unity.Extensions;
using CustomPrimitiveColliders;
using ELLEDEX.Entities.PossessionSystem;
using System;
using System.Collections.Generic;
using WelroRix.Unity.OdinInspector;
using UnityEngine;


namespace ELLEDEX.Entities.SubComponents
{
	public class EntityLineOfSightComponent : EntitySubComponent
	{
		private FanCylinderCollider m_fanCollider;
		
		[Watch]
		private List<EntityCollisionHandler> m_liEntitiesInLoS = new List<EntityCollisionHandler>();
		public List<EntityCollisionHandler> liEntitiesInLoS => m_liEntitiesInLoS;  
		
		[Watch]
		private List<float> m_liEntryTimesOfEntities = new List<float>();
		public List<float> liEntryTimesOfEntities => m_liEntryTimesOfEntities;

		private int m_iLayer;

		public Action<Entity> OnEntityEnteredRange;
		public Action<(Entity entity, float fEntryTime)> OnEntityExitedRange;

		#region Initialization
		public override void InitializeSubComponent()
		{
			base.InitializeSubComponent();
			m_fanCollider = GetComponent<FanCylinderCollider>();
		}

		public override void OnEntityInitialized()
		{
			// Subscribes to every entity's defeated and destroyed events, so entities that are
			// defeated or destroyed inside the cone are dropped even without a trigger exit.
			UnityEventManager<EntityEvent>.Instance.AddListener<EntityDefeatedEvent>(OnEntityDefeated);
			UnityEventManager<EntityEvent>.Instance.AddListener<EntityDestroyedEvent>(OnEntityDestroyed);
			
			Disable();
		}

		public override void OnPossessEntity(EntityController _entityController)
		{
			gameObject.CustomEnableCollider(true, ref m_iLayer);
		}

		public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
		{
			// The event manager instance may already be gone during teardown, in which case
			// unsubscribing is skipped.
			if(UnityEventManager<EntityEvent>.Instance != null)
			{
				UnityEventManager<EntityEvent>.Instance.RemoveListener<EntityDefeatedEvent>(OnEntityDefeated);
				UnityEventManager<EntityEvent>.Instance.RemoveListener<EntityDestroyedEvent>(OnEntityDestroyed);
			}
			
			Disable();
		}

		private void OnDestroy()
		{
			OnEntityEnteredRange = null;
			OnEntityExitedRange = null;
		}
		
		private void Disable()
		{
			gameObject.CustomEnableCollider(false, ref m_iLayer);
			m_liEntitiesInLoS.Clear();
			m_liEntryTimesOfEntities.Clear();
		}
		#endregion

		/// <summary>
		/// Keeps the collider's current height and rebuilds it with the new radius, angle and
		/// vertex count; InitializeSubComponent must have fetched the collider first.
		/// </summary>
		public void InitializeLineOfSightCollider(float _fRadius, int _iFanAngle, int _iNumVertices = 32)
		{
			m_fanCollider.ReCreate(_fRadius, m_fanCollider.fHeight, _iFanAngle, _iNumVertices);
		}

		private void OnEntityDefeated(EntityDefeatedEvent _event)
		{
			if(!_event.m_entitySender.bTryGetSubComponent<EntityCollisionHandler>(out var collisionHandler))
			{
				return;
			}

			TryRemoveEntityInLoS(collisionHandler);
		}

		private void OnEntityDestroyed(EntityDestroyedEvent _event)
		{
			if(!_event.m_entitySender.bTryGetSubComponent<EntityCollisionHandler>(out var collisionHandler))
			{
				return;
			}

			TryRemoveEntityInLoS(collisionHandler);
		}

		private void OnTriggerEnter(Collider other)
		{
			if(!other.TryGetComponent<EntityCollisionHandler>(out var collisionHandler))
			{
				return;
			}

			// Defeated entities are never added, and an entity already tracked keeps its original
			// entry time.
			if(collisionHandler.Entity.bDefeated || m_liEntitiesInLoS.Contains(collisionHandler))
			{
				return;
			}
				
			m_liEntitiesInLoS.Add(collisionHandler);
			m_liEntryTimesOfEntities.Add(Time.time);
		}

		private void OnTriggerExit(Collider other)
		{
			if(!other.TryGetComponent<EntityCollisionHandler>(out var collisionHandler))
			{
				return;
			}

			TryRemoveEntityInLoS(collisionHandler);
		}

		private void TryRemoveEntityInLoS(EntityCollisionHandler _collisionHandler)
		{
			var indexOfEntity = m_liEntitiesInLoS.IndexOf(_collisionHandler);
			// Removing the time at the found index keeps both lists aligned; handlers that are not
			// tracked are ignored.
			if(indexOfEntity != -1)
			{
				m_liEntitiesInLoS.Remove(_collisionHandler);
				m_liEntryTimesOfEntities.RemoveAt(indexOfEntity);
			}
		}

		public void ResetEntryTimes()
		{
			// Restarts every tracked entity's entry time at the current time, so durations
			// measured from entry now count from this call.
			float time = Time.time;
			
			for(int i = 0; i < m_liEntryTimesOfEntities.Count; i++)
			{
				m_liEntryTimesOfEntities[i] = time;
			}
		}
	}
}
