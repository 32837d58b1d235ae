/*
 * Specializes the generic condition-based event invoker for progression milestone conditions. Its
 * check target is always the shared static mock target from the condition list, and
 * bShowCheckTargetInInspector is turned off.
 */
using ELLEDEX.GenericGameEvents;
using UnityEngine;

namespace ELLEDEX.PlayerProgression
{
    using ELLEDEX.PlayerProgression.Conditions;

    public class ProgressionConditionBasedEventInvoker : GenericConditionBasedEventInvoker<ProgressionMilestoneDataConditionList, IProgressionMilestoneDataCondition, PlayerProgressionConditionMockClass>
    {
        protected override bool bShowCheckTargetInInspector => false;

        protected override PlayerProgressionConditionMockClass CheckTarget => ProgressionMilestoneDataConditionList.s_mockCheckTarget;
    }
}
