/*
 * Tests whether a spawner's entity has been destroyed and re-evaluates when the spawner raises its
 * destroyed event. IsNot passes while the entity still exists.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.DataConditions;
using UnityEngine;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities;

namespace ELLEDEX.Encounter.DataConditions
{
    public class EntityDestroyedCondition : EncounterDataConditionBase<IsComparer, SingleEntitySpawner>
    {
        protected override bool bGetConditionMetStateInternal( Encounter _checkTarget, Encounter _checkSource = null )
        {
            return m_eTCompareValue.bEntityDestroyed == ( m_eTComparer == IsComparer.Is );
        }

        protected override void StartEventListener()
        {
            m_eTCompareValue.EntityDestroyedEvent += OnEntityDestroyed;
        }

        private void OnEntityDestroyed()
        {
            UpdateEventBasedConditionMetState();
        }
		
        /// <summary>
        /// Mirrors the subscription in StartEventListener; if the handler stayed attached, the
        /// spawner would keep this condition referenced.
        /// </summary>
        protected override void StopEventListener()
        {
            m_eTCompareValue.EntityDestroyedEvent -= OnEntityDestroyed;
        }
    }
}
