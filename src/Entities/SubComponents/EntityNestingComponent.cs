/*
 * Keeps one slot for each nested-entity entry of the data sheet and holds an entity at the socket
 * with the same index in the current visuals. A slot is filled in one of two ways: its own data
 * sheet entity is spawned when the entity initializes or its data sheet changes, or an existing
 * entity is attached to a slot flagged for dynamic nesting. Each held entity gets this component
 * as a gravity blocker and is moved to its socket on every update. Detaching, either because a
 * detach condition list is met or through an explicit call, empties the slot, removes the gravity
 * block and wakes the entity. While the entity is not transformed, detaches are recorded per slot
 * index, so that reverting to the original data sheet does not respawn entities that were
 * detached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.DataConditions;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
  /// <summary>
  /// Implements IGravityBlocker so that it can be registered on the collision handler of each held
  /// entity.
  /// </summary>
  public class EntityNestingComponent : EntitySubComponent, IGravityBlocker
  {
    /// <summary>
    /// Supplies arNestingSockets, where socket i belongs to slot i; slots beyond the socket count
    /// are never spawned into, dynamically attached or repositioned.
    /// </summary>
    private EntityVisualComponent m_visualComponent;

    [WelroRix.Unity.OdinInspector.DebugWatch]
    private List<NestedEntitySlot> m_liNestedEntitySlots;

    /// <summary>
    /// Records, per slot index, whether the entity of the original data sheet was detached. It is
    /// created only on first initialization and written only while not transformed. It is read only
    /// when reverting, to skip respawning those slots.
    /// </summary>
    private bool[] m_arBOriginalDetachedStates;
    /// <summary>
    /// True while a non-original data sheet is applied; it is set on every data sheet change and
    /// cleared on destroy.
    /// </summary>
    private bool m_bTransformed;

    /// <summary>
    /// Raised after a slot is filled or emptied; listeners read the new state through the query
    /// methods.
    /// </summary>
    public Action m_onNestingSlotStateChangedEvent;

    public override void InitializeSubComponent()
    {
      m_visualComponent = m_entity.SubComponent<EntityVisualComponent>();
    }

    public override void OnEntityInitialized()
    {
      // Passing true creates the detached-state array. Spawning then passes false, so every static
      // slot is filled regardless of earlier records.
      InitializeNestingSlots(Entity.DataSheet, true);
      TrySpawnNestedEntities(false);
    }

    public override void OnBeforeRuntimeEntityDataSheetChanged(
      EntityDataSheet _newDataSheet,
      EntityDataSheetInstance _oldDataSheetInstance,
      bool _bRevertToOriginal)
    {
      // Dynamic entities are released before the slots are rebuilt, so they stay in the scene.
      // Static occupants are despawned afterwards, when InitializeNestingSlots disposes the old
      // slots.
      DetachAllDynamicEntities();
    }

    public override void OnRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet,
      EntityDataSheetInstance _newDataSheetInstance, EntityDataSheetInstance _cachedDataSheetInstance,
      bool _bRevertToOriginal)
    {
      // Reverting marks the entity as untransformed again, so detaches are recorded once more.
      // Slots that were detached in the original form are then skipped by the spawn call below.
      m_bTransformed = !_bRevertToOriginal;
      // Passing false keeps the existing detached-state array, so detach records from the original
      // form survive a transformation.
      InitializeNestingSlots(_newDataSheet, false);
      TrySpawnNestedEntities(_bRevertToOriginal);
    }

    public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
    {
      // Dynamic entities are freed first, so the disposal that follows destroys only spawned
      // occupants.
      DetachAllDynamicEntities();
      TryDisposeNestingSlots();
      m_bTransformed = false;
      m_arBOriginalDetachedStates = null;
    }

    /// <summary>
    /// Scans every slot and returns true only when a slot's current occupant is this exact entity.
    /// </summary>
    public bool bIsEntityNested(Entity _entity)
    {
      if (m_liNestedEntitySlots == null || m_liNestedEntitySlots.Count == 0)
        return false;
      for (var index = 0; index < m_liNestedEntitySlots.Count; ++index)
      {
        var nestedEntitySlot = m_liNestedEntitySlots[index];
        // Unity's overloaded equality counts destroyed entities as null.
        if (nestedEntitySlot.m_entityInstance != null &&
            nestedEntitySlot.m_entityInstance == _entity)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Counts empty slots of either kind. Returns false when there are no slots at all.
    /// </summary>
    public bool bHasFreeSlots()
    {
      if (m_liNestedEntitySlots == null)
        return false;
      for (var index = 0; index < m_liNestedEntitySlots.Count; ++index)
      {
        if (m_liNestedEntitySlots[index].m_entityInstance == null)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Counts only empty slots flagged for dynamic nesting, because those are the only slots
    /// AttachDynamicEntity fills.
    /// </summary>
    public bool bHasFreeDynamicSlot()
    {
      if (m_liNestedEntitySlots == null)
        return false;
      for (var index = 0; index < m_liNestedEntitySlots.Count; ++index)
      {
        if (m_liNestedEntitySlots[index].m_entityInstance == null &&
            m_liNestedEntitySlots[index].bDynamicallyNestedEntity)
          return true;
      }

      return false;
    }

    public bool bHasOccupiedSlot()
    {
      if (m_liNestedEntitySlots == null)
        return false;
      for (var index = 0; index < m_liNestedEntitySlots.Count; ++index)
      {
        if (m_liNestedEntitySlots[index].m_entityInstance != null)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Returns the first empty slot and its index, or (null, -1) when every slot is occupied. The
    /// slot list must not be null.
    /// </summary>
    private (NestedEntitySlot, int) GetUnoccupiedSlot()
    {
      for (var index = 0; index < m_liNestedEntitySlots.Count; ++index)
      {
        if (m_liNestedEntitySlots[index].m_entityInstance == null)
          return (m_liNestedEntitySlots[index], index);
      }

      return (null, -1);
    }

    /// <summary>
    /// Disposes slots from last to first, despawning every occupant, then drops the list so that
    /// later calls see no slots.
    /// </summary>
    private void TryDisposeNestingSlots()
    {
      if (m_liNestedEntitySlots == null)
        return;
      for (var index = m_liNestedEntitySlots.Count - 1; index >= 0; --index)
        DisposeNestingSlot(m_liNestedEntitySlots[index], true);
      m_liNestedEntitySlots = null;
    }

    /// <summary>
    /// Stops the slot's detach conditions from reacting to events. When _bDespawnEntity is set and
    /// the slot has an occupant, it also disposes the condition list and destroys the occupant as a
    /// despawn. In both cases the slot is emptied and the change event fires.
    /// </summary>
    private void DisposeNestingSlot(NestedEntitySlot _slot, bool _bDespawnEntity)
    {
      if (_slot.m_detachConditionList != null)
        _slot.m_detachConditionList.DisableEventBasedConditionStateChange();
      if (_bDespawnEntity && _slot.m_entityInstance != null)
      {
        _slot.m_detachConditionList.Dispose();
        _slot.m_detachConditionList = null;
        _slot.m_entityInstance.DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.Despawn), true);
      }

      _slot.m_entityInstance = null;
      m_onNestingSlotStateChangedEvent?.Invoke();
    }

    /// <summary>
    /// Rebuilds the slots from scratch: the old slots and their occupants are disposed, then one
    /// NestedEntitySlot is created per entry. With no entries the list stays null.
    /// </summary>
    private void InitializeNestingSlots(EntityDataSheet _newDataSheet, bool _bInitDetachedStates)
    {
      TryDisposeNestingSlots();
      if (_newDataSheet.liNestedEntities != null && _newDataSheet.liNestedEntities.Count > 0)
      {
        m_liNestedEntitySlots = new List<NestedEntitySlot>();
        for (var index = 0; index < _newDataSheet.liNestedEntities.Count; ++index)
        {
          var nestedEntitySlot = new NestedEntitySlot(_newDataSheet.liNestedEntities[index]);
          m_liNestedEntitySlots.Add(nestedEntitySlot);
        }
      }

      if (!_bInitDetachedStates || m_liNestedEntitySlots == null)
        return;
      // A fresh array starts with every slot not detached; for example, three entries give three
      // false flags.
      m_arBOriginalDetachedStates = new bool[m_liNestedEntitySlots.Count];
    }

    /// <summary>
    /// Places an existing entity into the first empty slot that is flagged for dynamic nesting and
    /// has a socket. It then sets the entity's sleep mode, adds the gravity block and moves it to
    /// the socket pose. If no such slot exists or the visuals have no sockets, nothing happens.
    /// </summary>
    public void AttachDynamicEntity(Entity _entity, EntitySleepMode _eEntitySleepMode)
    {
      if (m_liNestedEntitySlots == null || m_visualComponent.Visuals == null ||
          m_visualComponent.Visuals.arNestingSockets == null)
        return;
      for (var slotIndex = 0; slotIndex < m_liNestedEntitySlots.Count; ++slotIndex)
      {
        var nestedEntitySlot = m_liNestedEntitySlots[slotIndex];
        // Only the first free slot with a socket marked for dynamic nesting is taken.
        if (nestedEntitySlot != null && !nestedEntitySlot.bOccupied && nestedEntitySlot.bDynamicallyNestedEntity &&
            slotIndex < m_visualComponent.Visuals.arNestingSockets.Length)
        {
          nestedEntitySlot.m_entityInstance = _entity;
          var socket = m_visualComponent.Visuals.arNestingSockets[slotIndex];
          _entity.SetSleepState(_eEntitySleepMode);
          _entity.SubComponent<EntityCollisionHandler>().AddGravityBlocker(this);
          _entity.transform.SetPositionAndRotation(socket.position, socket.rotation);
          m_onNestingSlotStateChangedEvent?.Invoke();
          return;
        }
      }
    }

    /// <summary>
    /// Spawns the data sheet entity of each static slot that has a socket. For example, with 4
    /// slots and 3 sockets, only slots 0 to 2 can be filled. Dynamic slots are left empty for
    /// AttachDynamicEntity.
    /// </summary>
    private void TrySpawnNestedEntities(bool _bDontSpawnIfOriginalDetached)
    {
      if (m_liNestedEntitySlots == null || m_visualComponent.Visuals == null ||
          m_visualComponent.Visuals.arNestingSockets == null)
        return;
      var length = Mathf.Min(m_liNestedEntitySlots.Count, m_visualComponent.Visuals.arNestingSockets.Length);
      for (var index = 0; index < length; ++index)
      {
        // The detached-state array is read only in revert mode; otherwise every qualifying slot is
        // spawned.
        if (!_bDontSpawnIfOriginalDetached || !m_arBOriginalDetachedStates[index])
        {
          var nestedEntitySlot = m_liNestedEntitySlots[index];
          if (nestedEntitySlot != null &&
              nestedEntitySlot.DataSheet != null &&
              !nestedEntitySlot.bDynamicallyNestedEntity)
          {
            var socket = m_visualComponent.Visuals.arNestingSockets[index];
            // The entity is spawned in this entity's scene at the socket pose.
            nestedEntitySlot.m_entityInstance = EntityManager.Instance.SpawnNestedEntity(nestedEntitySlot.DataSheet,
              socket.position,
              socket.rotation, gameObject.scene, EntityManager.EntitySpawnCause.None);
            nestedEntitySlot.m_entityInstance.SubComponent<EntityCollisionHandler>().AddGravityBlocker(this);
            m_onNestingSlotStateChangedEvent?.Invoke();
            // Starts event-based watching of the detach conditions against the owner. A true
            // result means the conditions already hold, so the new entity is detached at once.
            // Later changes arrive in OnDetachConditionsChanged.
            if (nestedEntitySlot.m_detachConditionList.bInitializeConditionsEventBased(m_entity,
              OnDetachConditionsChanged))
              DetachNestedEntity(nestedEntitySlot, index);
          }
        }
      }
    }

    /// <summary>
    /// Ignores unmet states. When the conditions become met, it finds the slot that owns this exact
    /// list and detaches that slot's entity. Lists that no slot owns are ignored.
    /// </summary>
    private void OnDetachConditionsChanged(
      GenericDataConditionList<IEntityDataCondition, Entity> _conditionList,
      bool _bConditionsMet)
    {
      if (!_bConditionsMet)
        return;
      // The casts to object force a reference comparison, so only the slot's own list instance
      // matches.
      var index = m_liNestedEntitySlots.FindIndex(s =>
        (object)s.m_detachConditionList == (object)_conditionList);
      if (index < 0)
        return;
      DetachNestedEntity(m_liNestedEntitySlots[index], index);
    }

    /// <summary>
    /// Detaches every occupant whose data sheet equals the given one, so several slots can be freed
    /// in one call.
    /// </summary>
    public void DetachNestedEntityOfDataSheet(EntityDataSheet _entityDataSheet)
    {
      if (m_liNestedEntitySlots == null)
        return;
      for (var index = 0; index < m_liNestedEntitySlots.Count; ++index)
      {
        NestedEntitySlot nestedEntitySlot = m_liNestedEntitySlots[index];
        if (nestedEntitySlot.m_entityInstance != null &&
            nestedEntitySlot.m_entityInstance.DataSheet == _entityDataSheet)
          DetachNestedEntity(m_liNestedEntitySlots[index], index);
      }
    }

    /// <summary>
    /// Detaches each occupant of a dynamic slot and returns those entities in slot order. Returns
    /// null, not an empty list, when there are no slots or no dynamic occupants.
    /// </summary>
    public List<Entity> DetachAllDynamicEntities()
    {
      if (m_liNestedEntitySlots == null)
        return null;
      List<Entity> entityList = null;
      for (var index = 0; index < m_liNestedEntitySlots.Count; ++index)
      {
        var nestedEntitySlot = m_liNestedEntitySlots[index];
        if (nestedEntitySlot.bDynamicallyNestedEntity &&
            nestedEntitySlot.m_entityInstance != null)
        {
          if (entityList == null)
            entityList = new List<Entity>();
          entityList.Add(nestedEntitySlot.m_entityInstance);
          DetachNestedEntity(m_liNestedEntitySlots[index], index);
        }
      }

      return entityList;
    }

    /// <summary>
    /// Resets the occupant's rigidbody velocity, removes this gravity blocker and wakes the
    /// occupant. It then empties the slot without despawning, so the entity stays in the scene as a
    /// free entity.
    /// </summary>
    private void DetachNestedEntity(NestedEntitySlot _slot, int _iIndex)
    {
      if (_slot.m_entityInstance != null)
      {
        _slot.m_entityInstance.SubComponent<EntityCharacterController>().CharacterMovement
          .ResetRigidbodyVelocity();
        _slot.m_entityInstance.SubComponent<EntityCollisionHandler>().RemoveGravityBlocker(this);
        _slot.m_entityInstance.SetSleepState(EntitySleepMode.NotAsleep);
      }

      DisposeNestingSlot(_slot, false);
      if (m_bTransformed)
        return;
      // In the original form the slot index is marked detached, so a later revert does not respawn
      // it.
      m_arBOriginalDetachedStates[_iIndex] = true;
    }

    /// <summary>
    /// Fills the first empty slot of any kind, or does nothing when all slots are full. Unlike
    /// AttachDynamicEntity it does not move the entity; the next update puts it on its socket, if
    /// one exists.
    /// </summary>
    public void RequestReattach(Entity _entity, EntitySleepMode _eEntitySleepMode)
    {
      var (slot, iSlotIndex) = GetUnoccupiedSlot();
      if (slot == null)
        return;
      ReattachNestedEntity(slot, iSlotIndex, _eEntitySleepMode, _entity);
    }

    /// <summary>
    /// Leaves an occupied slot untouched. Otherwise it clears the slot's original-form detached
    /// flag, stops event-based reattach watching and turns detach watching back on, then sets up
    /// the occupant like a spawned one.
    /// </summary>
    private void ReattachNestedEntity(NestedEntitySlot _slot, int _iIndex,
      EntitySleepMode _eEntitSleepMode, Entity _entity = null)
    {
      if (_slot != null && _slot.m_entityInstance != null)
        return;
      if (!m_bTransformed)
        m_arBOriginalDetachedStates[_iIndex] = false;
      _slot.m_reattachConditionList.DisableEventBasedConditionStateChange();
      _slot.m_detachConditionList.bEnableEventBasedConditionStateChange(m_entity);
      _slot.m_entityInstance = _entity;
      _slot.m_entityInstance.SetSleepState(_eEntitSleepMode);
      _slot.m_entityInstance.SubComponent<EntityCollisionHandler>().AddGravityBlocker(this);
      m_onNestingSlotStateChangedEvent?.Invoke();
    }

    internal override void OnUpdate(float _fDeltaTime)
    {
      UpdateNestedEntityPositions();
    }

    private void UpdateNestedEntityPositions()
    {
      if (m_liNestedEntitySlots == null)
        return;
      for (var index = 0; index < m_liNestedEntitySlots.Count; ++index)
      {
        var nestedEntitySlot = m_liNestedEntitySlots[index];
        if (nestedEntitySlot.m_entityInstance != null &&
            index < m_visualComponent.Visuals.arNestingSockets.Length)
        {
          // Occupied slots without a matching socket are skipped; positions are applied every
          // update so held entities follow the sockets.
          var socket = m_visualComponent.Visuals.arNestingSockets[index];
          nestedEntitySlot.m_entityInstance.SetNestedPositionAndRotation(socket.position,
            socket.rotation);
        }
      }
    }
  }
}
