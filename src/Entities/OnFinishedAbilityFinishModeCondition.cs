/*
 * Checks the finish mode of the latest ability to end on the listened-to entity against a
 * configured list of modes. Depending on m_bSubscribeToCastSequenceFinished, the mode arrives
 * through OnBeforeCastSequenceFinished or through OnFinishedAbility. Both events route to
 * OnAbilityEventInvoked, which stores the mode, re-evaluates the condition and starts a coroutine.
 * That coroutine resets the mode to None at the end of the frame and re-evaluates again. Is passes
 * when the stored mode is in the list, and IsNot passes when it matches no entry.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using System.Collections;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class OnFinishedAbilityFinishModeCondition : EntityDataConditionBase<IsComparer, EntityAbilityHandler.FinishUsingAbilityMode[]>
    {
        /// <summary>
        /// Read by both StartEventListener and StopEventListener to choose the event, so it must
        /// hold the same value between subscribing and unsubscribing.
        /// </summary>
        [SerializeField, Tooltip("If true, condition will not subscribe to OnAbilityFinished, but to OnBeforeCastSequenceFinished")]
        private bool m_bSubscribeToCastSequenceFinished;

        /// <summary>
        /// Holds None outside the frame in which an ability finished. For example, with IsNot and
        /// the list [Cancelled], the idle value None passes, because None is not in the list.
        /// </summary>
        private EntityAbilityHandler.FinishUsingAbilityMode m_eFinishUsingAbilityMode;

        protected override void InitializeInternal(Entity _checkSource)
        {
            if (!m_bEventBased)
            {
                m_eventListenerTarget = _checkSource;
                StartEventListener();
            }
        }
        
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }
        
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // Any comparer other than Is or IsNot leaves this false.
            bool _bMetState = false;

            if(m_eTComparer == IsComparer.Is)
            {
                // An empty list makes Is false, because the loop never runs.
                for (int i = 0; i < m_eTCompareValue.Length; i++)
                {
                    if (m_eFinishUsingAbilityMode == m_eTCompareValue[i])
                    {
                        _bMetState = true;
                        break;
                    }
                }
            }

            // IsNot is true only if the mode differs from every entry. For example, with the list
            // [A, B] and mode A, the result is false because A is in the list.
            if(m_eTComparer == IsComparer.IsNot)
            {
                // Starting from the list length makes an empty list give false instead of passing
                // vacuously.
                _bMetState = m_eTCompareValue.Length > 0;
                for (int i = 0; i < m_eTCompareValue.Length; i++)
                {
                    if(m_eFinishUsingAbilityMode == m_eTCompareValue[i])
                    {
                        _bMetState = false;
                        break;
                    }
                }
            }

            return _bMetState;
        }

        protected override void StartEventListener()
        {
            if (m_bSubscribeToCastSequenceFinished)
            {
                m_eventListenerTarget.SubComponent<EntityAbilityHandler>().OnBeforeCastSequenceFinished += OnBeforeCastSequenceFinished;
            }
            else
            {
                m_eventListenerTarget.SubComponent<EntityAbilityHandler>().OnFinishedAbility += OnFinishedAbility;
            }
        }

        private void OnBeforeCastSequenceFinished(EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode, AbilityUsageData _abilityUsageData)
        {
            // Both event handlers ignore the ability usage data and pass on only the finish mode.
            OnAbilityEventInvoked(_eFinishAbilityMode);
        }

        private void OnFinishedAbility(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            OnAbilityEventInvoked(_eFinishAbilityMode);
        }

        protected override void StopEventListener()
        {
            if(m_eventListenerTarget == null)
            {
                return;
            }
            
            if (m_bSubscribeToCastSequenceFinished)
            {
                m_eventListenerTarget.SubComponent<EntityAbilityHandler>().OnBeforeCastSequenceFinished -= OnBeforeCastSequenceFinished;
            }
            else
            {
                m_eventListenerTarget.SubComponent<EntityAbilityHandler>().OnFinishedAbility -= OnFinishedAbility;
            }

            m_eventListenerTarget.StopCoroutine(coroResetFinishedAbilityBool());
        }

        private void OnAbilityEventInvoked(EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            m_eFinishUsingAbilityMode = _eFinishAbilityMode;
            UpdateEventBasedConditionMetState();
            // Each event starts a new reset coroutine on the watched entity.
            m_eventListenerTarget.StartCoroutine(coroResetFinishedAbilityBool());
        }

        private IEnumerator coroResetFinishedAbilityBool()
        {
            yield return new WaitForEndOfFrame();
            // None is the idle value that is compared against the list while no finish event is
            // pending.
            m_eFinishUsingAbilityMode = EntityAbilityHandler.FinishUsingAbilityMode.None;
            UpdateEventBasedConditionMetState();
        }

        protected override void DisposeInternal()
        {
            if (!m_bEventBased)
            {
                StopEventListener();
            }
        }
    }
}
