/*
 * Pulls entities inside a trigger volume toward this transform, skipping the owner and any entity
 * whose material component reports it cannot be magnetically affected. Entering the trigger
 * registers an attractor on the entity and subscribes to its magnetic-state changes; leaving,
 * losing eligibility or being destroyed undoes both. A tracked entity that collides with the owner
 * is released into a temporary set and re-attracted when that collision ends, unless it leaves the
 * trigger first. Collision and destruction hooks exist only after SetOwnerEntity, and Dispose
 * releases everything.
 */
using ELLEDEX.Entities;

using System.Collections.Generic;

using UnityEngine;

using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using System;

public class MagneticTrigger : MonoBehaviour, IDisposable
{
	[SerializeField] float m_fAttractionForce = 1f;

	public float fAttractionForce => m_fAttractionForce;

	List<Entity> m_liEntitiesToAttract = new List<Entity>();
	private Entity m_ownerEntity;

	/// <summary>
	/// Entities released because they touched the owner, waiting to be re-attracted on collision
	/// exit.
	/// </summary>
	private HashSet<Entity> m_hashTemporarilyUnaffectedEntities = new HashSet<Entity>();

	public void SetOwnerEntity(Entity _entity)
	{
		m_ownerEntity = _entity;
		m_ownerEntity.SubComponent<ELLEDEX.Entities.SubComponents.EntityCollisionHandler>().OnEntityCollisionEnter += OnAffectedEntityCollisionEnter;
		m_ownerEntity.SubComponent<ELLEDEX.Entities.SubComponents.EntityCollisionHandler>().OnEntityCollisionExit += OnAffectedEntityCollisionExit;

		// Listens to destruction of every entity, not just the owner, so destroyed tracked
		// entities are released.
		MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<BeforeEntityDestroyedEvent>(BeforeEntityDestroyed);
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.TryGetComponent(out ELLEDEX.Entities.SubComponents.EntityMaterialComponent entityMaterialComponent))
		{
			AddAffectedEntity(entityMaterialComponent);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.TryGetComponent(out ELLEDEX.Entities.SubComponents.EntityMaterialComponent entityMaterialComponent))
		{
			// Cleared first so an entity that leaves while still touching the owner is not
			// re-attracted when that collision ends.
			m_hashTemporarilyUnaffectedEntities.Remove(entityMaterialComponent.Entity);

			// The owner and non-magnetic entities were never added, so there is nothing to undo.
			if (!bCanAffectEntity(entityMaterialComponent)) return;

			RemoveAffectedEntity(entityMaterialComponent.Entity);
		}
	}

	public void OnAffectedEntityCollisionEnter(Entity _collidedEntity, Collision _collision)
	{
		// Only currently attracted entities are released and parked; others colliding with the
		// owner are ignored.
		if (!m_liEntitiesToAttract.Contains(_collidedEntity)) return;

		RemoveAffectedEntity(_collidedEntity);
		m_hashTemporarilyUnaffectedEntities.Add(_collidedEntity);
	}

	public void OnAffectedEntityCollisionExit(Entity _collidedEntity, Collision _collision)
	{
		if (!m_hashTemporarilyUnaffectedEntities.Contains(_collidedEntity)) return;

		// AddAffectedEntity rechecks eligibility, and the entity leaves the temporary set even if
		// that check fails; without a material component it stays parked.
		if (_collidedEntity.bTryGetSubComponent<ELLEDEX.Entities.SubComponents.EntityMaterialComponent>(out var materialComponent))
		{
			AddAffectedEntity(materialComponent);
			m_hashTemporarilyUnaffectedEntities.Remove(_collidedEntity);
		}
	}

	private void AddAffectedEntity(ELLEDEX.Entities.SubComponents.EntityMaterialComponent _entityMaterialComponent)
	{
		if (!bCanAffectEntity(_entityMaterialComponent)) return;

		m_liEntitiesToAttract.Add(_entityMaterialComponent.Entity);
		// RemoveExternalAttractor later receives this same transform and the then-current
		// m_fAttractionForce.
		_entityMaterialComponent.Entity.AddExternalAttractor(transform, m_fAttractionForce);
		_entityMaterialComponent.OnMagneticStateChanged += OnEntityMagneticStateChanged;
	}

	private void OnEntityMagneticStateChanged(Entity _entity)
	{
		TryRemoveAffectedEntity(_entity);
	}

	private void TryRemoveAffectedEntity(Entity _entity)
	{
		if (!_entity.bTryGetSubComponent<ELLEDEX.Entities.SubComponents.EntityMaterialComponent>(out var materialComponent)) return;

		if (!bCanAffectEntity(materialComponent))
		{
			RemoveAffectedEntity(_entity);
		}
	}

	private void RemoveAffectedEntity(Entity _entity)
	{
		// if m_liEntitiesToAttract remove this returns true
		if(m_liEntitiesToAttract.Remove(_entity)) 
		{
			// Detaching only after a successful Remove makes repeat calls, such as destroy events
			// for untracked entities, do nothing.
			if(_entity.bTryGetSubComponent<ELLEDEX.Entities.SubComponents.EntityMaterialComponent>(out var materialComponent))
			{
				_entity.RemoveExternalAttractor(transform, m_fAttractionForce);
				materialComponent.OnMagneticStateChanged -= OnEntityMagneticStateChanged;
			}			
		}
	}

	private bool bCanAffectEntity(ELLEDEX.Entities.SubComponents.EntityMaterialComponent _entityMaterialComponent)
	{
		return _entityMaterialComponent.Entity != m_ownerEntity && _entityMaterialComponent.bCanBeAffectedByMagnetic;
	}

	private void BeforeEntityDestroyed(BeforeEntityDestroyedEvent _event)
	{
		// Losing the owner releases every attracted entity and all subscriptions.
		if(_event.m_entitySender == m_ownerEntity)
		{
			Dispose();
			return;
		}

		RemoveAffectedEntity(_event.m_entitySender);
	}

	/// <summary>
	/// Dispose can run twice, after owner destruction and here; the second run finds empty
	/// collections and a null owner.
	/// </summary>
	private void OnDestroy()
	{
		Dispose();
	}

	public void Dispose()
	{
		// unsubscribe
		if (MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance != null)
		{
			MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<BeforeEntityDestroyedEvent>(BeforeEntityDestroyed);
		}

		if (m_ownerEntity != null)
		{
			m_ownerEntity.SubComponent<ELLEDEX.Entities.SubComponents.EntityCollisionHandler>().OnEntityCollisionEnter -= OnAffectedEntityCollisionEnter;
			m_ownerEntity.SubComponent<ELLEDEX.Entities.SubComponents.EntityCollisionHandler>().OnEntityCollisionExit -= OnAffectedEntityCollisionExit;
		}

		// Iterates backwards because RemoveAffectedEntity removes entries from this list.
		for (int i = m_liEntitiesToAttract.Count - 1; i >= 0; i--)
		{
			RemoveAffectedEntity(m_liEntitiesToAttract[i]);
		}

		m_hashTemporarilyUnaffectedEntities.Clear();
		m_liEntitiesToAttract.Clear();

		m_ownerEntity = null;
	}
}
