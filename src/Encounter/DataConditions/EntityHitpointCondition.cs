/*
 * Compares the health of a spawner's entity with a threshold, either as a 0 to 100 percentage of
 * relative health or as raw hitpoints. Re-evaluation is driven by the global entity event manager.
 * Damage or a hitpoint change on any entity, not only this one, triggers a re-check.
 */
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using UnityEngine;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;

namespace ELLEDEX.Encounter.DataConditions
{
    public class EntityHitpointCondition : EncounterDataConditionBase<NumericComparer, SingleEntitySpawner>
    {
        /// <summary>
        /// A percentage on the 0 to 100 scale in Percent mode, or raw hitpoints in Hitpoints mode.
        /// </summary>
        [SerializeField]
        private float m_fCompareValue;

        [SerializeField]
        private HitpointConditionType m_eHitpointConditionType;

        protected override bool bGetConditionMetStateInternal( Encounter _checkTarget, Encounter _checkSource = null )
        {
            var _entity = m_eTCompareValue.SpawnedEntity;
            // Before the spawner has spawned anything, the condition fails for every comparer.
            if ( _entity == null )
            {
                return false;
            }

            switch ( m_eHitpointConditionType )
            {
                case HitpointConditionType.Percent:
                    if ( m_eTComparer == NumericComparer.Smaller )
                    {
                        // Relative health is scaled to 0 to 100, so 0.25 relative health with a
                        // compare value of 30 passes Smaller.
                        return _entity.fGetRelativeHealth() * 100 < m_fCompareValue;
                    }

                    if ( m_eTComparer == NumericComparer.Equal )
                    {
                        // Uses exact float equality, so it passes only when the scaled value hits
                        // the threshold exactly, such as 0.5 relative health against 50.
                        return _entity.fGetRelativeHealth() * 100 == m_fCompareValue;
                    }

                    if ( m_eTComparer == NumericComparer.Greater )
                    {
                        return _entity.fGetRelativeHealth() * 100 > m_fCompareValue;
                    }

                    // Any other comparer falls through to the final false.
                    break;
                case HitpointConditionType.Hitpoints:
                    if ( m_eTComparer == NumericComparer.Smaller )
                    {
                        // Reads current health from the entity's runtime data sheet; for example,
                        // 40 health against a compare value of 50 passes Smaller.
                        return _entity.DataSheetInstance.fHealth < m_fCompareValue;
                    }

                    if ( m_eTComparer == NumericComparer.Equal )
                    {
                        return _entity.DataSheetInstance.fHealth == m_fCompareValue;
                    }

                    if ( m_eTComparer == NumericComparer.Greater )
                    {
                        return _entity.DataSheetInstance.fHealth > m_fCompareValue;
                    }

                    break;
            }

            return false;
        }

        protected override void StartEventListener()
        {
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityTakeDamageEvent>(OnEntityHitpointsChanged);
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityHitpointModifiedEvent>(OnEntityHitpointsChanged);
        }

        protected override void StopEventListener()
        {
            // Null-conditional because the event manager may no longer exist when listening stops;
            // StartEventListener assumes it exists.
            UnityEventManager<EntityEvent>.Instance?.RemoveListener<EntityTakeDamageEvent>(OnEntityHitpointsChanged);
            UnityEventManager<EntityEvent>.Instance?.RemoveListener<EntityHitpointModifiedEvent>(OnEntityHitpointsChanged);
        }

        private void OnEntityHitpointsChanged( EntityEvent _event )
        {
            UpdateEventBasedConditionMetState();
        }

        private enum HitpointConditionType
        {
            Percent,
            Hitpoints
        }
    }
}
