/*
 * Provides four interactable conditions that query the effect handler of the listener target. They
 * check whether any effect of a given type is active, whether damage is active, whether an effect
 * group of a given subtype is present, and whether a specific effect group is present. Each one
 * answers the positive comparer with the handler query and the negative comparer with its inverse.
 * A missing handler counts as not affected, so only the negative comparer passes. Between
 * StartEventListener and StopEventListener, each condition listens to the handler's
 * active-effect-groups-changed event and calls UpdateEventBasedConditionMetState on every change.
 */
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.GenericGameEvents;

namespace ELLEDEX.Interactables.DataConditions
{
    /// <summary>
    /// Compares against a configured effect type, and the comparer chooses between presence and
    /// absence.
    /// </summary>
    public class AffectedByEffectTypeCondition : InteractableDataConditionBase<IsComparer, EntityEffectDataEnums.EffectType>
    {
        /// <summary>
        /// Passed unchanged to the handler query.
        /// </summary>
        [UnityEngine.SerializeField]
        private bool m_bIgnoreExploitEffects = false;

        protected override bool bGetConditionMetStateInternal(Interactable _checkTarget, Interactable _checkSource = null)
        {
            bool bResult = false;

            // With no handler there are no effects, so IsNot holds and Is fails.
            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                return m_eTComparer == IsComparer.IsNot;
            }

            // If the comparer is neither Is nor IsNot, bResult keeps its false default.
            if (m_eTComparer == IsComparer.Is)
            {
                bResult = m_eventListenerTarget.InteractableEffectHandler.bIsAnyEffectOfTypeActive(m_eTCompareValue, m_bIgnoreExploitEffects);
            }

            if (m_eTComparer == IsComparer.IsNot)
            {
                bResult = !m_eventListenerTarget.InteractableEffectHandler.bIsAnyEffectOfTypeActive(m_eTCompareValue, m_bIgnoreExploitEffects);
            }

            return bResult;
        }

        /// <summary>
        /// Evaluates on demand with no cached state. The check target and source are forwarded, but
        /// the query reads m_eventListenerTarget.
        /// </summary>
        public override bool bUpdateConditionMetState(Interactable _checkTarget, Interactable _checkSource = null)
        {
            bool bConditionMet = bGetConditionMetStateInternal(_checkTarget, _checkSource);

            return bConditionMet;
        }

        /// <summary>
        /// Without a handler nothing is subscribed, and StopEventListener likewise skips
        /// unsubscribing.
        /// </summary>
        protected override void StartEventListener()
        {
            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                return;
            }

            // Every change to the active groups triggers a re-evaluation, whichever group changed.
            m_eventListenerTarget.InteractableEffectHandler.m_onActiveEffectGroupsChangedEvent += OnEffectGroupAppliedEvent;
        }

        void OnEffectGroupAppliedEvent(EntityEffectGroup _effectGroupSO)
        {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                return;
            }

            // Removes the same handler added in StartEventListener, so the condition stops
            // receiving updates.
            m_eventListenerTarget.InteractableEffectHandler.m_onActiveEffectGroupsChangedEvent -= OnEffectGroupAppliedEvent;
        }
    }

    /// <summary>
    /// Works like the effect type condition but is fixed to the Damage effect type, so its value
    /// type parameter carries nothing.
    /// </summary>
    public class AffectedByDamageCondition : InteractableDataConditionBase<IsComparer, VoidComparer>
    {
        [UnityEngine.SerializeField]
        private bool m_bIgnoreExploitEffects = false;

        protected override bool bGetConditionMetStateInternal(Interactable _checkTarget, Interactable _checkSource = null)
        {
            bool bResult = false;

            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                return m_eTComparer == IsComparer.IsNot;
            }

            if (m_eTComparer == IsComparer.Is)
            {
                // The Damage type is fixed here, so no compare value is read.
                bResult = m_eventListenerTarget.InteractableEffectHandler.bIsAnyEffectOfTypeActive(EntityEffectDataEnums.EffectType.Damage, m_bIgnoreExploitEffects);
            }

            if (m_eTComparer == IsComparer.IsNot)
            {
                bResult = !m_eventListenerTarget.InteractableEffectHandler.bIsAnyEffectOfTypeActive(EntityEffectDataEnums.EffectType.Damage, m_bIgnoreExploitEffects);
            }

            return bResult;
        }

        public override bool bUpdateConditionMetState(Interactable _checkTarget, Interactable _checkSource = null)
        {
            bool bConditionMet = bGetConditionMetStateInternal(_checkTarget, _checkSource);

            return bConditionMet;
        }

        protected override void StartEventListener()
        {
            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                return;
            }

            m_eventListenerTarget.InteractableEffectHandler.m_onActiveEffectGroupsChangedEvent += OnEffectGroupAppliedEvent;
        }

        void OnEffectGroupAppliedEvent(EntityEffectGroup _effectGroupSO)
        {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                return;
            }

            m_eventListenerTarget.InteractableEffectHandler.m_onActiveEffectGroupsChangedEvent -= OnEffectGroupAppliedEvent;
        }
    }

    /// <summary>
    /// Checks whether the handler holds any effect group with the configured subtype. This query
    /// takes no flag for ignoring exploit effects.
    /// </summary>
    public class EffectGroupSubtypeCondition : InteractableDataConditionBase<IsComparer, EntityEffectGroup.EffectGroupSubType>
    {
        protected override bool bGetConditionMetStateInternal(Interactable _checkTarget, Interactable _checkSource = null)
        {
            bool bResult = false;

            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                // Missing handler: only IsNot passes.
                return m_eTComparer == IsComparer.IsNot;
            }

            if (m_eTComparer == IsComparer.Is)
            {
                bResult = m_eventListenerTarget.InteractableEffectHandler.bHasEffectGroupWithSubType(m_eTCompareValue);
            }

            if (m_eTComparer == IsComparer.IsNot)
            {
                bResult = !m_eventListenerTarget.InteractableEffectHandler.bHasEffectGroupWithSubType(m_eTCompareValue);
            }

            return bResult;
        }

        public override bool bUpdateConditionMetState(Interactable _checkTarget, Interactable _checkSource = null)
        {
            bool bConditionMet = bGetConditionMetStateInternal(_checkTarget, _checkSource);

            return bConditionMet;
        }

        protected override void StartEventListener()
        {
            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                return;
            }

            m_eventListenerTarget.InteractableEffectHandler.m_onActiveEffectGroupsChangedEvent += OnEffectGroupAppliedEvent;
        }

        void OnEffectGroupAppliedEvent(EntityEffectGroup _effectGroupSO)
        {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                return;
            }

            m_eventListenerTarget.InteractableEffectHandler.m_onActiveEffectGroupsChangedEvent -= OnEffectGroupAppliedEvent;
        }
    }

    /// <summary>
    /// Checks for one specific effect group asset with Has or HasNot.
    /// </summary>
    public class AffectedByEffectGroupCondition : InteractableDataConditionBase<HasComparer, EntityEffectGroup>
    {
        /// <summary>
        /// Holds the group from the latest change notification until the next evaluation clears it.
        /// </summary>
        EntityEffectGroup m_effectGroupSO = null;

        protected override bool bGetConditionMetStateInternal(Interactable _checkTarget, Interactable _checkSource = null)
        {
            bool bResult = false;

            int _iIndex;

            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                return m_eTComparer == HasComparer.HasNot;
            }

            if (m_eTComparer == HasComparer.Has)
            {
                // The index output is discarded, since only presence matters.
                bResult = m_eventListenerTarget.InteractableEffectHandler.bHasEffectGroup(m_eTCompareValue, out _iIndex);
            }

            if (m_eTComparer == HasComparer.HasNot)
            {
                bResult = !m_eventListenerTarget.InteractableEffectHandler.bHasEffectGroup(m_eTCompareValue, out _iIndex);
            }

            // Cleared after every evaluation, so it holds a group only between a notification and
            // the next evaluation.
            m_effectGroupSO = null;

            return bResult;
        }

        public override bool bUpdateConditionMetState(Interactable _checkTarget, Interactable _checkSource = null)
        {
            bool bConditionMet = bGetConditionMetStateInternal(_checkTarget, _checkSource);

            return bConditionMet;
        }

        protected override void StartEventListener()
        {
            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                return;
            }

            m_eventListenerTarget.InteractableEffectHandler.m_onActiveEffectGroupsChangedEvent += OnEffectGroupAppliedEvent;
        }

        void OnEffectGroupAppliedEvent(EntityEffectGroup _effectGroupSO)
        {
            m_effectGroupSO = _effectGroupSO;

            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                return;
            }

            m_eventListenerTarget.InteractableEffectHandler.m_onActiveEffectGroupsChangedEvent -= OnEffectGroupAppliedEvent;
        }
    }
}
