/*
 * Checks whether the checked entity has a configured effect group in its effect timeline,
 * optionally with a time restriction, and inverts the result for HasNot. A positive
 * m_fMaxTimeInTimeline selects the time-restricted query and passes that limit along. Zero or a
 * negative value selects the unrestricted query. The listener re-evaluates whenever the listener
 * target's EntityEffectHandler reports a change in active effect groups.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class EffectGroupInEntityTimeline : EntityDataConditionBase<HasComparer, EntityEffectGroup>
    {
        /// <summary>
        /// Zero or negative values, including the field default of 0, disable the restriction.
        /// </summary>
        [Tooltip("Only used if this greater than 0. Usage Example: Spell Levitate is removed from entity X at 54 seconds. " +
            "By Effect Constants definition, the effect is 3 seconds in the effect timeline. " +
            "This value is now set to 2, meaning our condition should only be true if 57 (CurrentTime) - 54 is equal or less than our specified time of 2 seconds. " +
            "In the case of 57-54=3, this is not the case and this condition is false.")]
        [SerializeField]
        float m_fMaxTimeInTimeline;

        #region Evaluate Condition
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            EffectBlockMessageData defaultData = new EffectBlockMessageData();

            return defaultData;
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // Example: with 2 the check calls the restricted query with a 2-second limit; with 0
            // or -1 it falls through to the unrestricted query.
            if (m_fMaxTimeInTimeline > 0f)
            {
                if (m_eTComparer == HasComparer.Has)
                {
                    return _checkTarget.bHasEffectGroupInTimelineWithTimeRestriction(m_eTCompareValue, m_fMaxTimeInTimeline);
                }
                else if (m_eTComparer == HasComparer.HasNot)
                {
                    return !_checkTarget.bHasEffectGroupInTimelineWithTimeRestriction(m_eTCompareValue, m_fMaxTimeInTimeline);
                }
            }
            else
            {
                if (m_eTComparer == HasComparer.Has)
                {
                    return _checkTarget.bHasEffectGroupInTimeline(m_eTCompareValue);
                }
                else if (m_eTComparer == HasComparer.HasNot)
                {
                    return !_checkTarget.bHasEffectGroupInTimeline(m_eTCompareValue);
                }
            }

            // Reached only for comparer values other than Has and HasNot.
            return false;
        }
        #endregion

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            // Precondition: the listener target must have an EntityEffectHandler, since
            // SubComponent is called without a try-check here and in StopEventListener.
            m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged += OnEffectGroupsChanged;
        }

        private void OnEffectGroupsChanged(EntityEffectGroup _effectGroupSO, EntityEffectGroup _effectGroupInstance, bool _bApplied)
        {
            // All three event arguments are ignored, so any applied or removed group, not just the
            // configured one, triggers re-evaluation.
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged -= OnEffectGroupsChanged;
        }
        #endregion
    }
}
