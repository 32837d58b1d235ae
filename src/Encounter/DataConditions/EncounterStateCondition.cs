/*
 * Compares an encounter's state with a configured state. It uses the explicitly assigned encounter
 * when one is set and otherwise the encounter being checked. Only the assigned encounter is
 * watched for state changes, and each change re-evaluates the condition.
 */
using WelroRix.Extensions;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using UnityEngine;

namespace ELLEDEX.Encounter.DataConditions {

    /// <summary>
    /// Checks the encounter that owns this data condition.
    /// </summary>
    public class EncounterStateCondition : EncounterDataConditionBase<IsComparer, Encounter.EncounterState> {
        /// <summary>
        /// Optional; when null, the condition falls back to the check target and subscribes to no
        /// event.
        /// </summary>
        [SerializeField]
        private Encounter m_checkEncounter;

        protected override bool bGetConditionMetStateInternal( Encounter _checkTarget, Encounter _checkSource = null ) {
            // The equality result is compared with (comparer is Is), so IsNot inverts the match.
            return ( m_checkEncounter != null ? m_checkEncounter : _checkTarget ).eEncounterState ==
                   m_eTCompareValue == ( m_eTComparer == IsComparer.Is );
        }

        protected override void StartEventListener() {
            if ( m_checkEncounter == null ) return;
            m_checkEncounter.OnEncounterStateChanged += OnEncounterStateChanged;
        }

        private void OnEncounterStateChanged( Encounter obj ) {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener() {
            if ( m_checkEncounter == null ) return;
            m_checkEncounter.OnEncounterStateChanged -= OnEncounterStateChanged;
        }
    }
}
