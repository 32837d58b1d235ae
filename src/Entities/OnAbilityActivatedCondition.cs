/*
 * Turns an ability activation on the listened-to entity into a true state that lasts one frame.
 * The entity's EntityAbilityHandler raises OnActivatedAbility. If a compare ability is configured,
 * only an ability with the same guid counts; otherwise every activation counts. The flag is set
 * and the condition re-evaluated, then a coroutine on the same entity clears the flag a frame
 * later and re-evaluates again. When the condition is not event-based, the check source is watched
 * from initialization until disposal.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using System.Collections;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Database;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class OnAbilityActivatedCondition : EntityDataConditionBase<VoidComparer, ScriptableObjectDatabaseEntryReference<AbilityBase>>
    {
        /// <summary>
        /// True from a matching activation until the next frame's reset or a ResetData call.
        /// </summary>
        private bool m_bActivatedAbility;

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
            return m_bActivatedAbility;
        }

        protected override void StartEventListener()
        {
            // An entity without an ability handler gets no subscription, and StopEventListener
            // skips such an entity in the same way.
            if (!m_eventListenerTarget.bTryGetSubComponent<EntityAbilityHandler>(out var _abilityHandler))
                return;

            _abilityHandler.OnActivatedAbility += OnActivatedAbility;
        }

        private void OnActivatedAbility(AbilityUsageData _abilityUsageData)
        {
            if (m_eTCompareValue != null)
            {
                // A null ability base gives a null guid through the null-conditional operator,
                // which fails the match unless the stored guid is also null.
                if (_abilityUsageData.IAbilityGetter.GetAbilityBase()?.strGuid != m_eTCompareValue.strGUID)
                    return;
            }

            m_bActivatedAbility = true;
            UpdateEventBasedConditionMetState();

            // Each matching activation starts its own reset coroutine on the watched entity.
            m_eventListenerTarget.StartCoroutine(coroReset());
        }

        protected override void StopEventListener()
        {
            if (!m_eventListenerTarget.bTryGetSubComponent<EntityAbilityHandler>(out var _abilityHandler))
                return;

            _abilityHandler.OnActivatedAbility -= OnActivatedAbility;
        }

        private IEnumerator coroReset()
        {
            yield return null;
            m_bActivatedAbility = false;
            UpdateEventBasedConditionMetState();
        }

        public override void ResetData()
        {
            m_bActivatedAbility = false;
        }

        /// <summary>
        /// Undoes the subscription that InitializeInternal made in the non-event-based case.
        /// </summary>
        protected override void DisposeInternal()
        {
            if (!m_bEventBased)
            {
                StopEventListener();
            }
        }
    }
}
