/*
 * Defines conditions that test an `Interactable`, plus a serializable list type that holds them as
 * encounter data conditions. `AffectedByDamageTypeCondition` reads the effect handler of the
 * target it listens to and compares whether that handler applies a configured `DamageType`. The
 * result is either `Is` or `IsNot`. The condition subscribes to the handler's
 * active-effect-groups-changed event, so any change in the target's active effects re-evaluates
 * it. A target without an effect handler is treated as applying no damage types.
 */
using System;
using ELLEDEX.DataConditions;
using ELLEDEX.Encounter.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using static ELLEDEX.Entities.SubComponents.Damage;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.Interactables.DataConditions
{
    /// <summary>
    /// Ties the generic data condition to `Interactable` targets and marks it as usable wherever
    /// encounter conditions are expected; `TComparer` must be an enum.
    /// </summary>
    [Serializable]
    public abstract class InteractableDataConditionBase<TComparer, TCompareValue> : GenericDataCondition<Interactable, TComparer, TCompareValue>,
        IEncounterDataCondition where TComparer : Enum
    {
        protected InteractableDataConditionBase() { }
    }

    [Serializable]
    public class InteractableDataConditionList : GenericDataConditionList<IEncounterDataCondition, Interactable>
    {
        public InteractableDataConditionList():base()
        {
            
        }
    }

    /// <summary>
    /// Checks if the given interactable applies a damage effect of the given <see cref="DamageType"/>.
    /// </summary>
    public class AffectedByDamageTypeCondition : InteractableDataConditionBase<IsComparer, DamageType>
    {
        /// <summary>
        /// Checks `m_eventListenerTarget` rather than the `_checkTarget` argument. With the `Is`
        /// comparer it returns whether the handler applies `m_eTCompareValue`, and with `IsNot` it
        /// returns the negation.
        /// </summary>
        protected override bool bGetConditionMetStateInternal(Interactable _checkTarget, Interactable _checkSource = null)
        {
            bool bConditionMet = false;
            // No effect handler means nothing is applied, so `IsNot` is met and `Is` is not.
            if (m_eventListenerTarget.InteractableEffectHandler == null)
            {
                return m_eTComparer == IsComparer.IsNot;
            }
            if (m_eTComparer == IsComparer.Is)
            {
                bConditionMet = m_eventListenerTarget.InteractableEffectHandler
                    .bAppliesDamageType(m_eTCompareValue);
            }
            if (m_eTComparer == IsComparer.IsNot)
            {
                bConditionMet = !m_eventListenerTarget.InteractableEffectHandler
                    .bAppliesDamageType(m_eTCompareValue);
            }

            return bConditionMet;

        }

        /// <summary>
        /// Every explicit update recomputes the state directly rather than relying on a cached
        /// result.
        /// </summary>
        public override bool bUpdateConditionMetState(Interactable _checkTarget, Interactable _checkSource = null)
        {
            return bGetConditionMetStateInternal(_checkTarget, _checkSource);
        }


        /// <summary>
        /// Skipped when there is no effect handler. The condition then only changes on explicit
        /// updates, which is consistent with the `IsNot`-true rule above.
        /// </summary>
        protected override void StartEventListener()
        {
            if (m_eventListenerTarget.InteractableEffectHandler == null) return;
            m_eventListenerTarget.InteractableEffectHandler.m_onActiveEffectGroupsChangedEvent += OnEffectGroupAppliedEvent;
        }
        
        /// <summary>
        /// Fires on any change to the active effect groups, not only on additions, and lets the
        /// base class re-evaluate and propagate the new state.
        /// </summary>
        void OnEffectGroupAppliedEvent(ELLEDEX.Entities.Effects.EffectGroup.EntityEffectGroup _effectGroupSO)
        {
            UpdateEventBasedConditionMetState();
        }
        
        /// <summary>
        /// Must mirror the subscription so the handler does not keep a reference to this condition
        /// after it stops listening.
        /// </summary>
        protected override void StopEventListener()
        {
            if (m_eventListenerTarget.InteractableEffectHandler == null ) return;
            m_eventListenerTarget.InteractableEffectHandler.m_onActiveEffectGroupsChangedEvent -= OnEffectGroupAppliedEvent;
        }
    }
}
