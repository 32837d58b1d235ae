/*
 * Binds the generic data condition to encounters with an enum comparer, so encounter condition
 * lists can hold it.
 */
using ELLEDEX.DataConditions;
using System;

namespace ELLEDEX.Encounter.DataConditions {
    [Serializable]
    public abstract class EncounterDataConditionBase<TComparer, TCompareValue> :
        GenericDataCondition<Encounter, TComparer, TCompareValue>, IEncounterDataCondition where TComparer : Enum {
    }
}
