/*
 * Tests whether a configured GameObject is active by its own activeSelf flag, which ignores
 * inactive parents. No events are listened to.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.DataConditions;
using UnityEngine;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Encounter.DataConditions
{
    public class GameObjectActiveCondition : EncounterDataConditionBase<IsComparer, GameObject>
    {
        protected override bool bGetConditionMetStateInternal( Encounter _checkTarget, Encounter _checkSource = null )
        {
            if ( m_eTComparer == IsComparer.Is )
            {
                return m_eTCompareValue.activeSelf;
            }

            if ( m_eTComparer == IsComparer.IsNot )
            {
                return !m_eTCompareValue.activeSelf;
            }

            // Comparers other than Is and IsNot make the condition fail.
            return false;
        }
    }
}
