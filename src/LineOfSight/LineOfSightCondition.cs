/*
 * A condition that is met when a LineOfSightObject's bIsInLineOfSight flag matches the comparer:
 * Is requires true, and any other comparer requires false. Between StartEventListener and
 * StopEventListener it subscribes to the object's OnLineOfSightStateChanged event and has the base
 * class re-evaluate on each change.
 */
using WelroRix.Singletons;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities;
using UnityEngine;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using IsComparer = ELLEDEX.DataConditions.GenericDataConditionComparers.IsComparer;
using ELLEDEX.AbilityEffects;

namespace ELLEDEX.LineOfSight
{
    public class LineOfSightCondition : EntityDataConditionBase<IsComparer, LineOfSightObject>
    {
        protected override bool bNeedsEventListenerTarget => false;

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }

        #region DataCondition
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // With no compare value the condition is never met, and the listener methods also skip
            // subscribing.
            if(m_eTCompareValue == null)
            {
                return false;
            }
            // Example: a comparer other than Is with the object out of sight gives false == false,
            // so the condition is met.
            return m_eTCompareValue.bIsInLineOfSight == (m_eTComparer == IsComparer.Is);

        }
        #endregion DataCondition

        #region Event-Based
        protected override void StartEventListener()
        {
            if(m_eTCompareValue == null)
            {
                return;
            }
            m_eTCompareValue.OnLineOfSightStateChanged += OnLineOfSightStateChanged;
        }

        /// <summary>
        /// The passed state is ignored; the base update re-reads it through
        /// bGetConditionMetStateInternal.
        /// </summary>
        private void OnLineOfSightStateChanged(bool obj)
        {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            if (m_eTCompareValue == null)
            {
                return;
            }
            // Unsubscribes the same handler that StartEventListener added, so a later restart does
            // not cause double evaluation.
            m_eTCompareValue.OnLineOfSightStateChanged -= OnLineOfSightStateChanged;
        }
        #endregion Event-Based
    }
}
