/*
 * Reports whether a generic trigger is currently active, with no choice of comparison because the
 * comparer is void. Trigger state-change events re-evaluate the condition, and their arguments are
 * ignored because the state is read back from the trigger.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.GenericSceneObjects;
using UnityEngine;

namespace ELLEDEX.Encounter.DataConditions
{
    public class ValidObjectEnteredTriggerCondition : EncounterDataConditionBase<VoidComparer, GenericTrigger>
    {
        protected override bool bGetConditionMetStateInternal( Encounter _checkTarget, Encounter _checkSource = null )
        {
            return m_eTCompareValue.bTriggerActive;
        }

        protected override void StartEventListener()
        {
            // With no trigger assigned there is nothing to subscribe to, and StopEventListener
            // skips the matching removal.
            if (m_eTCompareValue != null)
            {
                m_eTCompareValue.OnTriggerStateChanged += OnTriggerStateChanged;
            }
        }

        protected override void StopEventListener()
        {
            if (m_eTCompareValue != null)
            {
                m_eTCompareValue.OnTriggerStateChanged -= OnTriggerStateChanged;
            }
        }

        private void OnTriggerStateChanged(bool _bState, GameObject _goChangedBy)
        {
            UpdateEventBasedConditionMetState();
        }
    }
}
