/*
 * Decides whether another entity may target this one, using a serialized switch plus a list of
 * conditions that must all pass for the given sender. Each condition is added at most once and is
 * subscribed to. Condition state changes, removals and additions (unless suppressed) raise one
 * reused EntityTargetableConditionStateChangedEvent through the global entity event manager.
 * Destroying the object unsubscribes and clears every condition.
 */
using System.Collections.Generic;
using ELLEDEX.Entities.PossessionSystem;
using WelroRix.Unity.EventManager;
using WelroRix.Singletons;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
  /// <summary>
  /// Komponente enthält Wert, ob der Character angegriffen werden kann.
  /// </summary>
  public class EntityTargetable : EntitySubComponent
  {
    [SerializeField]
    private bool m_bCanBeTargeted = true;

    private List<IEntityTargetableCondition> m_liITargetableConditions =
      new List<IEntityTargetableCondition>();

    /// <summary>
    /// Created once in InitializeSubComponent and reused for every trigger.
    /// </summary>
    private EntityTargetableConditionStateChangedEvent m_targetableConditionStateChangedEvent;

    public override void InitializeSubComponent()
    {
      base.InitializeSubComponent();

      m_targetableConditionStateChangedEvent = new EntityTargetableConditionStateChangedEvent(m_entity);
    }

    void OnDestroy()
    {
      for (int i = 0; i < m_liITargetableConditions.Count; i++)
      {
        m_liITargetableConditions[i].IOnTargetableConditionStateChanged -= OnTargetableConditionStateChanged;
      }

      m_liITargetableConditions.Clear();
      m_targetableConditionStateChangedEvent = null;
    }

    /// <summary>
    /// True: Angriff auf Character durch Stehleos ist möglich.
    /// </summary>
    public bool bCanBeTargetedByEntity(Entity _entitySender)
    {
      // The switch is checked before any condition is asked.
      if (m_bCanBeTargeted == false)
        return false;

      // An empty list means the entity is targetable; the first failing condition ends the check.
      for (int i = 0; i < m_liITargetableConditions.Count; i++)
      {
        if (m_liITargetableConditions[i].bITargetableConditionFulfilled(_entitySender, m_entity) == false)
          return false;
      }

      return true;
    }

    /// <summary>
    /// Füge Bedingung hinzu, ob der Charakter angegriffen werden kann.
    /// Wenn alle Bedingungen erfüllt sind, kann er angegriffen werden.
    /// </summary>
    public void AddTargetableCondition(IEntityTargetableCondition _ICondition,
      bool _bInvokeChangedEvent = true)
    {
      // Duplicates are ignored, so a condition is subscribed at most once.
      if (m_liITargetableConditions.Contains(_ICondition) == false)
      {
        m_liITargetableConditions.Add(_ICondition);
        _ICondition.IOnTargetableConditionStateChanged += OnTargetableConditionStateChanged;

        if (_bInvokeChangedEvent)
          OnTargetableConditionStateChanged();
      }
    }

    public void RemoveTargetableCondition(IEntityTargetableCondition _ICondition)
    {
      // The change event is raised even when the condition was not in the list.
      m_liITargetableConditions.Remove(_ICondition);
      _ICondition.IOnTargetableConditionStateChanged -= OnTargetableConditionStateChanged;

      OnTargetableConditionStateChanged();
    }

    private void OnTargetableConditionStateChanged()
    {
      // The event is skipped when no event manager instance exists.
      if (UnityEventManager<EntityEvent>.Instance != null)
        UnityEventManager<EntityEvent>.Instance.TriggerEvent(m_targetableConditionStateChangedEvent);
    }
  }
}
