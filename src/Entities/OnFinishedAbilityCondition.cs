/*
 * Turns the end of any ability on the listened-to entity into a true state that lasts until the
 * end of that frame. OnFinishedAbility from the entity's EntityAbilityHandler sets the flag and
 * re-evaluates the condition, whatever the ability or finish mode. A coroutine then clears the
 * flag after WaitForEndOfFrame and re-evaluates again. In the non-event-based case, the check
 * source is watched from initialization until disposal.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;
using System.Collections;
using ELLEDEX.Entities.PossessionSystem;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class OnFinishedAbilityCondition : EntityDataConditionBase<VoidComparer, VoidComparer>
    {
        /// <summary>
        /// True from an ability finishing until the end-of-frame reset.
        /// </summary>
        bool m_bFinishedAbility;

        protected override void InitializeInternal(Entity _checkSource)
        {
            if (!m_bEventBased)
            {
                // The check source becomes the watched entity only when the condition is not
                // event-based.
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
            return m_bFinishedAbility;
        }

        protected override void StartEventListener()
        {
            // Assumes m_eventListenerTarget is set and has an EntityAbilityHandler sub-component.
            m_eventListenerTarget.SubComponent<EntityAbilityHandler>().OnFinishedAbility += OnFinishedAbility;
        }

        private void OnFinishedAbility(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            m_bFinishedAbility = true;
            UpdateEventBasedConditionMetState();
            // Each finished ability starts a separate reset coroutine on the watched entity.
            m_eventListenerTarget.StartCoroutine(coroResetFinishedAbilityBool());
        }

        protected override void StopEventListener()
        {
            if (m_eventListenerTarget != null)
            {
                m_eventListenerTarget.SubComponent<EntityAbilityHandler>().OnFinishedAbility -= OnFinishedAbility;
                m_eventListenerTarget.StopCoroutine(coroResetFinishedAbilityBool());
            }
        }

        private IEnumerator coroResetFinishedAbilityBool()
        {
            // Waiting for the end of the frame, rather than the next frame, keeps the flag true
            // for the rest of the frame in which the ability finished.
            yield return new WaitForEndOfFrame();
            m_bFinishedAbility = false;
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
