/*
 * A generic condition list whose entries are encounter conditions evaluated against an encounter.
 */
using ELLEDEX.DataConditions;

namespace ELLEDEX.Encounter.DataConditions {
    public class EncounterDataConditionList : GenericDataConditionList<IEncounterDataCondition, Encounter> {
    }
}
