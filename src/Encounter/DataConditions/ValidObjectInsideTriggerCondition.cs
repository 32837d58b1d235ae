/*
 * Runs the same trigger-driven check as the entered variant but with an Is or IsNot comparer, so
 * it can also pass while the trigger is inactive.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.GenericSceneObjects;
using UnityEngine;

namespace ELLEDEX.Encounter.DataConditions
{
    public class ValidObjectInsideTriggerCondition : EncounterDataConditionBase<IsComparer, GenericTrigger>
    {
        protected override bool bGetConditionMetStateInternal( Encounter _checkTarget, Encounter _checkSource = null )
        {
            // Is passes while the trigger is active, and IsNot passes while it is inactive.
            return m_eTCompareValue.bTriggerActive == ( m_eTComparer == IsComparer.Is );
        }

        protected override void StartEventListener()
        {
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
            // The new state and the object that caused it are ignored; the state is read back from
            // the trigger when the condition is evaluated.
            UpdateEventBasedConditionMetState();
        }
    }
}
