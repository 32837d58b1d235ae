/*
 * Counts the entities in the target's range whose data sheet instance carries a configured tag,
 * then compares the count with a configured number using the numeric comparer. Re-evaluation is
 * driven by the update event of the listener target's range component, which calls
 * UpdateEventBasedConditionMetState. The cached reference lets StopEventListener unsubscribe from
 * the same component it subscribed to.
 */
namespace ELLEDEX.Entities
{
    using DataConditions;
    using ELLEDEX.DataConditions.GenericDataConditionComparers;
    using SubComponents;
    using UnityEngine;

    public class AmountOfEntitiesWithTagInRangeCondition : EntityDataConditionBase<NumericComparer, int>
    {
        [SerializeField] private EntityTag m_entityTag;

        private EntityRangeComponent m_rangeComponent;

        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // With no tag assigned, the condition is false for every comparer, including Smaller.
            if (m_entityTag == null) return false;
            // The range component is looked up on the target passed in for every call.
            if (!_entityTarget.bTryGetSubComponent(out EntityRangeComponent rangeComponent)) return false;

            var iAmountOfTags = 0;
            for (var i = 0; i < rangeComponent.liEntitiesInRange.Count; i++)
            {
                if (!rangeComponent.liEntitiesInRange[i].Entity.bDataSheetInstanceHasTag(m_entityTag)) continue;
                iAmountOfTags++;
            }

            return bIsAmountInRange(iAmountOfTags);
        }

        private bool bIsAmountInRange(int _iEntityAmount)
        {
            // An empty range list gives a count of 0, so Equal with compare value 0 is true;
            // comparer values other than the three handled give false.
            return m_eTComparer switch
            {
                NumericComparer.Smaller => _iEntityAmount < m_eTCompareValue,
                NumericComparer.Equal => _iEntityAmount == m_eTCompareValue,
                NumericComparer.Greater => _iEntityAmount > m_eTCompareValue,
                _ => false,
            };
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            // No block message is produced, so callers receive null.
            return null;
        }

        protected override void StartEventListener()
        {
            if (!m_eventListenerTarget.bTryGetSubComponent(out m_rangeComponent)) return;

            m_rangeComponent.OnRangeComponentUpdate += OnRangeComponentUpdate;
        }

        private void OnRangeComponentUpdate() => UpdateEventBasedConditionMetState();

        protected override void StopEventListener()
        {
            // A failed lookup in StartEventListener leaves this field null, so there is nothing to
            // remove.
            if (m_rangeComponent == null) return;

            m_rangeComponent.OnRangeComponentUpdate -= OnRangeComponentUpdate;
        }
    }
}
