/*
 * Tests whether a spawner's entity is defeated, and IsNot passes while it is not. Both defeat and
 * restore events re-evaluate the condition, so it can flip back after a restore.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.DataConditions;
using UnityEngine;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities;

namespace ELLEDEX.Encounter.DataConditions
{
    public class EntityDefeatedCondition : EncounterDataConditionBase<IsComparer, SingleEntitySpawner>
    {
        protected override bool bGetConditionMetStateInternal( Encounter _checkTarget, Encounter _checkSource = null )
        {
            return m_eTCompareValue.bEntityDefeated == ( m_eTComparer == IsComparer.Is );
        }

        protected override void StartEventListener()
        {
            m_eTCompareValue.EntityDefeatedEvent += OnEntityDefeated;
            m_eTCompareValue.EntityRestoredEvent += OnEntityRestored;
        }

        private void OnEntityDefeated()
        {
            UpdateEventBasedConditionMetState();
        }

        private void OnEntityRestored()
        {
	        UpdateEventBasedConditionMetState();
        }
		
        /// <summary>
        /// Must detach the same two handlers that StartEventListener attached, or the spawner keeps
        /// calling into this condition.
        /// </summary>
        protected override void StopEventListener()
        {
            m_eTCompareValue.EntityDefeatedEvent -= OnEntityDefeated;
            m_eTCompareValue.EntityRestoredEvent -= OnEntityRestored;
        }
    }
}
