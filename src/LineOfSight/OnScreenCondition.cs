/*
 * A condition that is met when a LineOfSightObject's bIsOnScreen flag matches the comparer: Is
 * requires true, and any other comparer requires false. Between StartEventListener and
 * StopEventListener it listens to the object's OnOnScreenStateChanged event, so the base class
 * re-evaluates whenever on-screen state flips.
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
    public class OnScreenCondition : EntityDataConditionBase<IsComparer, LineOfSightObject>
    {
        protected override bool bNeedsEventListenerTarget => false;

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }

        #region DataCondition
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // Without a compare value the check always fails, and no event is hooked.
            if(m_eTCompareValue == null)
            {
                return false;
            }
            // Example: comparer Is with the object off screen gives false == true, so the
            // condition is not met.
            return m_eTCompareValue.bIsOnScreen == (m_eTComparer == IsComparer.Is);
        }
        #endregion DataCondition

        #region Event-Based
        protected override void StartEventListener()
        {
            if(m_eTCompareValue == null)
            {
                return;
            }
            m_eTCompareValue.OnOnScreenStateChanged += OnOnScreenStateChanged;
        }

        /// <summary>
        /// The incoming flag is ignored; the base update reads bIsOnScreen again through
        /// bGetConditionMetStateInternal.
        /// </summary>
        private void OnOnScreenStateChanged(bool obj)
        {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            if (m_eTCompareValue == null)
            {
                return;
            }
            // Mirrors the subscription in StartEventListener so that a restart does not add a
            // second handler.
            m_eTCompareValue.OnOnScreenStateChanged -= OnOnScreenStateChanged;
        }
        #endregion Event-Based
    }
}
