/*
 * Tracks which entities are inside a sphere trigger around this entity, in two parallel lists: the
 * collision handlers in range and the time each one entered. Entering the trigger adds a handler
 * that is not defeated and not already listed, then raises OnEntityEnteredRange. Leaving the
 * trigger, or an entity-destroyed event, removes it; leaving also raises OnEntityExitedRange with
 * the exit time. The collider is disabled after initialization, enabled on possession, and each
 * disable clears both lists. OnRangeComponentUpdate fires at most once per update, whenever the
 * accumulated time reaches 0.1 seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX.Entities.PossessionSystem;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.Extensions;
using WelroRix.Unity.OdinInspector;
using WelroRix.Singletons;

namespace ELLEDEX.Entities.SubComponents
{
  public class EntityRangeComponent : EntitySubComponent
  {
    private SphereCollider m_sphereCollider;

    /// <summary>
    /// Index i here matches index i of m_liEntryTimesOfEntities; every add and remove keeps the two
    /// lists in step.
    /// </summary>
    [Watch]
    private List<EntityCollisionHandler> m_liEntitiesInRange = new List<EntityCollisionHandler>();

    /// <summary>
    /// Holds the Time.time value at entry for each handler; ResetEntryTimes can overwrite these
    /// values.
    /// </summary>
    [Watch]
    private List<float> m_liEntryTimesOfEntities = new List<float>();
    public Action<Entity> OnEntityEnteredRange;
    public Action<(Entity, float)> OnEntityExitedRange;
    public Action OnRangeComponentUpdate;
    /// <summary>
    /// Passed by reference to CustomEnableCollider on every enable and disable.
    /// </summary>
    int m_iLayer;
    float m_fUpdateEventTimer;
    /// <summary>
    /// The interval in seconds between OnRangeComponentUpdate events.
    /// </summary>
    float m_fUpdateEventTime = 0.1f;

    public List<EntityCollisionHandler> liEntitiesInRange
    {
      get { return m_liEntitiesInRange; }
    }

    public List<float> liEntryTimesOfEntities
    {
      get { return m_liEntryTimesOfEntities; }
    }

    public override void SetMainComponent(Entity _mainComponent)
    {
      base.SetMainComponent(_mainComponent);
    }

    public override void InitializeSubComponent()
    {
      base.InitializeSubComponent();
      m_sphereCollider = GetComponent<SphereCollider>();
    }

    public override void OnEntityInitialized()
    {
      UnityEventManager<EntityEvent>.Instance.AddListener<EntityDefeatedEvent>(OnEntityDefeated);
      UnityEventManager<EntityEvent>.Instance.AddListener<EntityDestroyedEvent>(OnEntityDestroyed);
      // Range detection stays off until the entity is possessed.
      Disable();
    }

    public override void OnPossessEntity(EntityController _entityController)
    {
      gameObject.CustomEnableCollider(true, ref m_iLayer);
    }

    public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
    {
      if (UnityEventManager<EntityEvent>.Instance != null)
      {
        UnityEventManager<EntityEvent>.Instance.RemoveListener<EntityDefeatedEvent>(
          OnEntityDefeated);
        UnityEventManager<EntityEvent>.Instance.RemoveListener<EntityDestroyedEvent>(
          OnEntityDestroyed);
      }
      Disable();
    }

    internal override void OnUpdate(float _fDeltaTime)
    {
      // Subtracting the interval instead of zeroing the timer keeps the remainder. For example,
      // deltas of 0.06 and 0.06 fire once at 0.12 and leave 0.02 in the timer.
      m_fUpdateEventTimer += _fDeltaTime;
      if (m_fUpdateEventTimer >= m_fUpdateEventTime)
      {
        OnRangeComponentUpdate?.Invoke();
        m_fUpdateEventTimer -= m_fUpdateEventTime;
      }
    }

    void OnDestroy()
    {
      // Drops the subscribers when the Unity object is destroyed.
      OnEntityEnteredRange = null;
      OnEntityExitedRange = null;
    }

    /// <summary>
    /// Setze den Radius des Range Components in dem die Entity ihre relevanten Umgebungs-Entities enthält
    /// </summary>
    /// <param name="_fRange">Radius</param>
    public void SetRange(float _fRange)
    {
      m_sphereCollider.radius = _fRange;
    }

    /// <summary>
    /// Deaktiviert das Range Component
    /// </summary>
    void Disable()
    {
      gameObject.CustomEnableCollider(false, ref m_iLayer);
      m_liEntitiesInRange.Clear();
      m_liEntryTimesOfEntities.Clear();
    }

    private void OnEntityDefeated(EntityDefeatedEvent _event)
    {
    }

    /// <summary>
    /// Entferne die Zerstoerte Entity
    /// </summary>
    private void OnEntityDestroyed(EntityDestroyedEvent _event)
    {
      EntityCollisionHandler collisionHandler;
      if (!_event.m_entitySender.bTryGetSubComponent<EntityCollisionHandler>(out collisionHandler))
        return;
      TryRemoveEntityInRange(collisionHandler);
    }

    /// <summary>
    /// Hinzufuegen der Entity zur Liste der Entities im Range, sofern die Entity noch nicht besiegt wurde und nicht bereits in der Liste enthalten ist
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
      EntityCollisionHandler collisionHandler;
      if (!other.TryGetComponent<EntityCollisionHandler>(out collisionHandler))
        return;
      if (collisionHandler.Entity.bDefeated || m_liEntitiesInRange.Contains(collisionHandler))
        return;
      m_liEntitiesInRange.Add(collisionHandler);
      m_liEntryTimesOfEntities.Add(Time.time);
      OnEntityEnteredRange?.Invoke(collisionHandler.Entity);
    }

    /// <summary>
    /// Entferne die Entity aus der Liste der Entities im Range
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
      EntityCollisionHandler collisionHandler;
      if (!other.TryGetComponent<EntityCollisionHandler>(out collisionHandler))
        return;
      TryRemoveEntityInRange(collisionHandler);
      // The exit event fires even for a handler that was never listed, for example one that
      // entered while it was defeated.
      OnEntityExitedRange?.Invoke((collisionHandler.Entity, Time.time));
    }

    /// <summary>
    /// Versuche den entsprechenden Entity Collision Handler zu entfernen
    /// </summary>
    /// <param name="_collisionHandler">Der zu entfernende Collision Handler</param>
    private void TryRemoveEntityInRange(EntityCollisionHandler _collisionHandler)
    {
      // The index is found first so that the entry time at the same position can be removed from
      // the parallel list.
      int iIndex = m_liEntitiesInRange.IndexOf(_collisionHandler);
      if (iIndex != -1)
      {
        m_liEntitiesInRange.Remove(_collisionHandler);
        m_liEntryTimesOfEntities.RemoveAt(iIndex);
      }
    }

    /// <summary>
    /// Sets every stored entry time to now, as if each entity currently in range had just entered.
    /// </summary>
    public void ResetEntryTimes()
    {
      float fTime = Time.time;

      for (int i = 0; i < m_liEntryTimesOfEntities.Count; i++)
      {
        m_liEntryTimesOfEntities[i] = fTime;
      }
    }
  }
}
