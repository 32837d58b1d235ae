/*
 * Matches the owning encounter's combat subtype against the configured value, and a non-combat
 * encounter fails whatever the comparer.
 */
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;

namespace ELLEDEX.Encounter.DataConditions {

    /// <summary>
    /// Checks the encounter that owns this data condition.
    /// </summary>
    public class CombatEncounterSubTypeCondition :
        EncounterDataConditionBase<IsComparer, Encounter.CombatEncounterSubType> {

        protected override bool bGetConditionMetStateInternal( Encounter _checkTarget, Encounter _checkSource = null ) {
            if (_checkTarget.eEncounterType != Encounter.EncounterType.Combat) return false;

            // Parsed as (subtype == value) == (comparer is Is), so Is with a match gives true and
            // IsNot with a match gives false.
            return _checkTarget.eCombatEncounterSubType ==
                   m_eTCompareValue == ( m_eTComparer == IsComparer.Is );
        }
    }
}
