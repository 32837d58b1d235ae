/*
 * Compares a target's size category from its runtime data sheet instance against a configured size
 * with Smaller, Equal or Greater. In event-based mode it hooks the size-change event on the
 * listened entity's size subcomponent and recomputes on each change. StopEventListener removes the
 * handler from that same subcomponent.
 */
using UnityEngine;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;

namespace ELLEDEX.Entities
{
    public class SizeCondition : ELLEDEX.Entities.DataConditions.EntityDataConditionBase<NumericComparer, EntityDataEnums.Size>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            switch (m_eTComparer)
            {
                case NumericComparer.Smaller:
                    // Smaller and Greater compare the enum's underlying numeric values, so their
                    // meaning follows the order in which the Size values are numbered.
                    return _entityTarget.DataSheetInstance.eSize < m_eTCompareValue;

                case NumericComparer.Equal:
                    return _entityTarget.DataSheetInstance.eSize == m_eTCompareValue;

                case NumericComparer.Greater:
                    return _entityTarget.DataSheetInstance.eSize > m_eTCompareValue;

                default:
                    return false;
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // The block text holds only the comparer-specific prefix, without the size name.
            return new EffectBlockMessageData() { m_strText = GameConstants.GameConstants.Instance.EntityConditionConstants.SizeConditionBlockMessage.strGetText(_eApplicationCondition, m_eTComparer) };
        }

        protected override void StartEventListener()
        {
            m_eventListenerTarget.SubComponent<ELLEDEX.Entities.SubComponents.EntitySizeComponent>().OnEntitySizeChanged += OnEntitySizeChanged;
        }

        void OnEntitySizeChanged(Entity _entity, EntityDataEnums.Size _eNewSize)
        {
            // Both arguments are ignored; the state is recomputed from the entity.
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            m_eventListenerTarget.SubComponent<ELLEDEX.Entities.SubComponents.EntitySizeComponent>().OnEntitySizeChanged -= OnEntitySizeChanged;
        }
    }

}
