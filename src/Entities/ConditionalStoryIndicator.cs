using System.Collections.Generic;
using ELLEDEX.DataConditions;
using ELLEDEX.Interactables;
using ELLEDEX.PlayerProgression.Conditions;
using Sirenix.Serialization;
using UnityEngine;

namespace ELLEDEX.Entities
{

    /// <summary>
    /// Use this kind of indicator to show or hide an indicator dependant on a <see cref="IProgressionMilestoneDataCondition"/>
    /// Only ProgressionDataConditions are allowed atm, but this may be expanded to support EncounterDataConditionlists as well
    /// </summary>
    public class ConditionalStoryIndicator : InteractableIndicator
    {
        [OdinSerialize]
        private ProgressionMilestoneDataConditionList m_conditionlist;
        
        /// <summary>
        /// The condition list's event hooks and resources are released on every disable, and
        /// InternalOnEnable sets them up again.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_conditionlist != null)
            {
                m_conditionlist.DisableEventBasedConditionStateChange();
                m_conditionlist.Dispose();
            }
        }

        protected override void InternalOnEnable()
        {
            // List can be null for indicator but is never empty, since a behaviour would be considered default
            if (m_conditionlist != null)
            {
                // The condition is satisfied at runtime so we can just disable here if it is not satisfied
                SetTargetActiveState(m_conditionlist.bInitializeConditionsEventBased(OnConditionListStateChanged));
            }
            else
            {
                // With no condition list, the indicator target is always shown.
                SetTargetActiveState(true);    
            }
        }

        /// <summary>
        /// Mirrors the condition result directly onto the target's visibility, each time the list
        /// re-evaluates.
        /// </summary>
        private void OnConditionListStateChanged(GenericDataConditionList<IProgressionMilestoneDataCondition, PlayerProgressionConditionMockClass> conditionLists, bool conditionsMet)
        {
            if (conditionsMet)
            {
                SetTargetActiveState(true);
            }
            else
            {
                SetTargetActiveState(false);
            }
        }
    }
}
