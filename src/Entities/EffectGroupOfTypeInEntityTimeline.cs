/*
 * Tests whether the checked entity's effect timeline holds any effect group of a configured
 * EffectType, with HasNot inverting the answer. A positive m_fMaxTimeInTimeline switches to the
 * time-restricted type query with that limit, while zero or below uses the plain type query.
 * Changes to the listener target's active effect groups trigger re-evaluation, whatever group
 * changed. It mirrors EffectGroupInEntityTimeline but matches by type instead of by a specific
 * group asset.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class EffectGroupOfTypeInEntityTimeline : EntityDataConditionBase<HasComparer, EntityEffectDataEnums.EffectType>
    {
        /// <summary>
        /// A value of exactly 0, the field default, leaves the check unrestricted.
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
            // Example: with the limit at 1.5 and HasNot, the result is the negation of the
            // restricted type query called with 1.5.
            if (m_fMaxTimeInTimeline > 0f)
            {
                if (m_eTComparer == HasComparer.Has)
                {
                    return _checkTarget.bHasEffectGroupOfTypeInTimelineWithTimeRestriction(m_eTCompareValue, m_fMaxTimeInTimeline);
                }
                else if (m_eTComparer == HasComparer.HasNot)
                {
                    return !_checkTarget.bHasEffectGroupOfTypeInTimelineWithTimeRestriction(m_eTCompareValue, m_fMaxTimeInTimeline);
                }
            }
            else
            {
                if (m_eTComparer == HasComparer.Has)
                {
                    return _checkTarget.bHasEffectGroupOfTypeInTimeline(m_eTCompareValue);
                }
                else if (m_eTComparer == HasComparer.HasNot)
                {
                    return !_checkTarget.bHasEffectGroupOfTypeInTimeline(m_eTCompareValue);
                }
            }

            // Only comparer values other than Has and HasNot reach this.
            return false;
        }
        #endregion

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            // Requires an EntityEffectHandler on the listener target; StopEventListener looks it
            // up the same way, so the target must still have one when the listener stops.
            m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged += OnEffectGroupsChanged;
        }

        private void OnEffectGroupsChanged(EntityEffectGroup _effectGroupSO, EntityEffectGroup _effectGroupInstance, bool _bApplied)
        {
            // Re-evaluates for every change, including groups of other types.
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged -= OnEffectGroupsChanged;
        }
        #endregion
    }
}
