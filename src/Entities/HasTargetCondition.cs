/*
 * Tests whether the checked entity's cursor currently snaps to a target entity, with HasNot
 * inverting it. It re-evaluates whenever the listener target's cursor reports a snap-target
 * change.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;

namespace ELLEDEX.Entities
{
    public class HasTargetCondition : EntityDataConditionBase<HasComparer, VoidComparer>
    {
        #region Evaluate Condition
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            EffectBlockMessageData defaultData = new EffectBlockMessageData();

            return defaultData;
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_eTComparer == HasComparer.Has)
            {
                // The null-conditional makes an entity without a cursor count as having no target:
                // Has gives false and HasNot gives true.
                return _checkTarget.EntityCursor?.CurrentSnapTargetEntity != null;
            }
            else if (m_eTComparer == HasComparer.HasNot)
            {
                return _checkTarget.EntityCursor?.CurrentSnapTargetEntity == null;
            }

            return false;
        }
        #endregion

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            // Entities without a cursor get no subscription; StopEventListener makes the same
            // check, so start and stop stay symmetric.
            if(m_eventListenerTarget.EntityCursor == null)
            {
                return;
            }

            m_eventListenerTarget.EntityCursor.OnCursorSnapTargetChanged += OnCursorSnapTargetChanged;
        }

        void OnCursorSnapTargetChanged(UnityEngine.Transform arg1, bool arg2)
        {
            // Both event arguments are ignored.
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            if(m_eventListenerTarget.EntityCursor == null)
            {
                return;
            }

            m_eventListenerTarget.EntityCursor.OnCursorSnapTargetChanged -= OnCursorSnapTargetChanged;
        }
        #endregion
    }
}
