/*
 * Compares the owning encounter's type with the configured type; Is passes on a match and IsNot on
 * a mismatch.
 */
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using UnityEngine;

namespace ELLEDEX.Encounter.DataConditions {

    /// <summary>
    /// Checks the encounter that owns this data condition.
    /// </summary>
    public class EncounterTypeConditions : EncounterDataConditionBase<IsComparer, Encounter.EncounterType> {
        protected override bool bGetConditionMetStateInternal( Encounter _checkTarget, Encounter _checkSource = null ) {
            // No combat check comes first here, so every encounter type can match.
            return _checkTarget.eEncounterType ==
                   m_eTCompareValue == ( m_eTComparer == IsComparer.Is );
        }
    }
}
