/*
 * Tests whether the target's cursor is snapped to the owner entity, or to the target itself when
 * no owner is passed. It re-evaluates on each snap target change of the listener target's cursor.
 */
namespace ELLEDEX.Entities
{
    using DataConditions;
    using ELLEDEX.DataConditions.GenericDataConditionComparers;

    public class TargetedByTargetCondition : EntityDataConditionBase<IsComparer, VoidComparer>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // A null target or a null cursor fails both Is and IsNot.
            if (_entityTarget == null || _entityTarget.EntityCursor == null)
            {
                return false;
            }

            if (m_eTComparer is IsComparer.Is)
            {
                // For example, with no owner, Is holds only when the target's cursor is snapped to
                // the target itself.
                return _entityTarget.EntityCursor.CurrentSnapTargetEntity == (_entityOwner ?? _entityTarget);
            }
            else if (m_eTComparer is IsComparer.IsNot)
            {
                return _entityTarget.EntityCursor.CurrentSnapTargetEntity != (_entityOwner ?? _entityTarget);
            }

            return false;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData() { m_strText = string.Empty };
        }

        protected override void StartEventListener()
        {
            // Subscribing reads EntityCursor directly, so the listener target needs a cursor when
            // listening starts; StopEventListener reads the property again to unsubscribe.
            m_eventListenerTarget.EntityCursor.OnCursorSnapTargetChanged += OnCursorSnapTargetChanged;
        }

        private void OnCursorSnapTargetChanged(UnityEngine.Transform arg1, bool arg2) => UpdateEventBasedConditionMetState();

        protected override void StopEventListener()
        {
            m_eventListenerTarget.EntityCursor.OnCursorSnapTargetChanged -= OnCursorSnapTargetChanged;
        }
    }
}
