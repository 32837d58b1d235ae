/*
 * Reports whether the target's EntityNestingComponent has at least one occupied slot, inverted for
 * HasNot. It re-evaluates whenever that component on the listener target raises
 * m_onNestingSlotStateChangedEvent, and it produces no blocked-effect text.
 */
using WelroRix.Singletons;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// Checks for if an entity is nested or has another entity nested within it
    /// </summary>
    public class NestedEntityCondition : EntityDataConditionBase<HasComparer, VoidComparer>
    {
        /// <summary>
        /// Returns an empty message.
        /// </summary>
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) => new();

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // Comparer values other than Has or HasNot give false.
            if (m_eTComparer == HasComparer.Has)
                return _checkTarget.SubComponent<EntityNestingComponent>().bHasOccupiedSlot();

            else if (m_eTComparer == HasComparer.HasNot)
                return !_checkTarget.SubComponent<EntityNestingComponent>().bHasOccupiedSlot();

            return false;
        }

        /// <summary>
        /// Subscribe and unsubscribe both resolve the component from m_eventListenerTarget, so the
        /// handler is removed only if that field still names the same entity.
        /// </summary>
        protected override void StartEventListener() => m_eventListenerTarget.SubComponent<EntityNestingComponent>().m_onNestingSlotStateChangedEvent += OnNestingSlotStateChanged;
        
        private void OnNestingSlotStateChanged() => UpdateEventBasedConditionMetState();
        
        protected override void StopEventListener() => m_eventListenerTarget.SubComponent<EntityNestingComponent>().m_onNestingSlotStateChangedEvent -= OnNestingSlotStateChanged;
    }
}
