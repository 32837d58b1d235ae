/*
 * Compares a target's health against a configured number using Smaller, Equal or Greater. The
 * health is read either as relative health scaled to a percentage or as raw hitpoints. In
 * event-based mode it subscribes to the health-change event of the listened entity's health
 * subcomponent and re-evaluates on every change. StartEventListener and StopEventListener must run
 * on the same m_eventListenerTarget so the handler is removed from the component it was added to.
 */
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using UnityEngine;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using WelroRix.Singletons;

namespace ELLEDEX.Entities
{
    public class HitpointCondition : ELLEDEX.Entities.DataConditions.EntityDataConditionBase<NumericComparer, float>
    {
        /// <summary>
        /// Selects whether m_eTCompareValue is read as a percentage (relative health times 100) or
        /// as raw hitpoints.
        /// </summary>
        enum HitpointConditionType
        {
            Percent, Hitpoints
        }

        [SerializeField] HitpointConditionType m_eHitpointConditionType;

        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            switch (m_eHitpointConditionType)
            {
                // Each case pairs one type with one comparer through a when clause. Example:
                // relative health 0.25 becomes 25, so with a compare value of 30 and Smaller the
                // result is true.
                case HitpointConditionType.Percent when m_eTComparer == NumericComparer.Smaller:
                    return _entityTarget.fGetRelativeHealth() * 100f < this.m_eTCompareValue;

                case HitpointConditionType.Percent when m_eTComparer == NumericComparer.Equal:
                    // Equal is an exact float comparison, so it is met only when the scaled value
                    // matches the compare value exactly.
                    return _entityTarget.fGetRelativeHealth() * 100f == this.m_eTCompareValue;

                case HitpointConditionType.Percent when m_eTComparer == NumericComparer.Greater:
                    return _entityTarget.fGetRelativeHealth() * 100f > this.m_eTCompareValue;

                case HitpointConditionType.Hitpoints when m_eTComparer == NumericComparer.Smaller:
                    // Raw mode reads fHealth from the runtime data sheet instance, not from the
                    // health subcomponent.
                    return _entityTarget.DataSheetInstance.fHealth < this.m_eTCompareValue;

                case HitpointConditionType.Hitpoints when m_eTComparer == NumericComparer.Equal:
                    return _entityTarget.DataSheetInstance.fHealth == this.m_eTCompareValue;

                case HitpointConditionType.Hitpoints when m_eTComparer == NumericComparer.Greater:
                    return _entityTarget.DataSheetInstance.fHealth > this.m_eTCompareValue;

                // Reached for any comparer other than the three handled ones.
                default:
                    return false;
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData() { m_strText = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConditionConstants.HitpointConditionBlockMessage.strGetText(_eApplicationCondition, m_eTComparer) };
        }

        protected override void StartEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityHealth>().OnHealthChanged += OnHealthChanged;
        }

        void OnHealthChanged(float _fNewHealthValue, float _fRelativeHealth)
        {
            // Both arguments are ignored; the condition recomputes from the entity itself.
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityHealth>().OnHealthChanged -= OnHealthChanged;
        }
    }

}
