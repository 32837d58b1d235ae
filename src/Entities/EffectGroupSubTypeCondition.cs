/*
 * Checks whether the checked entity has an active effect group of a configured EffectGroupSubType,
 * inverted by HasNot. It re-evaluates whenever the listener target's effect handler reports an
 * applied or removed group.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Entities
{
    public class EffectGroupSubTypeCondition : EntityDataConditionBase<HasComparer, EntityEffectGroup.EffectGroupSubType>
    {
        #region Evaluate Condition
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            EffectBlockMessageData defaultData = new EffectBlockMessageData();

            return defaultData;
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // Has returns the query directly and HasNot returns its negation; any other comparer
            // falls through to false.
            if (m_eTComparer == HasComparer.Has)
            {
                return _checkTarget.bHasEffectGroupWithSubType(m_eTCompareValue);
            }
            else if (m_eTComparer == HasComparer.HasNot)
            {
                return !_checkTarget.bHasEffectGroupWithSubType(m_eTCompareValue);
            }

            return false;
        }
        #endregion

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            // The effect handler is fetched from the listener target, which is held separately
            // from the checked entity, and is fetched again on stop to unsubscribe.
            m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged += OnEffectGroupsChanged;
        }

        private void OnEffectGroupsChanged(EntityEffectGroup _effectGroupSO, EntityEffectGroup _effectGroupInstance, bool _bApplied)
        {
            // No filtering by sub type: every group change triggers re-evaluation.
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged -= OnEffectGroupsChanged;
        }
        #endregion
    }
}
