/*
 * Turns the player spawner's all-defeated flag into an encounter condition that is read from the
 * singleton on each check. Is returns the flag and IsNot returns its inverse.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.DataConditions;
using UnityEngine;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities;

namespace ELLEDEX.Encounter.DataConditions
{
    public class AllPlayersDefeatedCondition : EncounterDataConditionBase<IsComparer, VoidComparer>
    {
        protected override bool bGetConditionMetStateInternal( Encounter _checkTarget, Encounter _checkSource = null )
        {
            if ( m_eTComparer == IsComparer.Is )
            {
                return PlayerEntitySpawner.Instance.bAllPlayersDefeated;
            }

            if ( m_eTComparer == IsComparer.IsNot )
            {
                return !PlayerEntitySpawner.Instance.bAllPlayersDefeated;
            }
            // Any comparer other than Is or IsNot makes the condition fail.
            return false;
        }
    }
}
