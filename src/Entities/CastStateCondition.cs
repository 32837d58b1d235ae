/*
 * Compares the checked entity's current ability state type, read from its EntityAbilityHandler,
 * with a configured AbilityStateType for equality or inequality. A null target, or one without an
 * ability handler, fails the check. The listener subscribes to the listener target's
 * OnAbilityStateChanged and re-evaluates on every state change.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.AbilityStateMachine;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Entities
{
    public class CastStateCondition : EntityDataConditionBase<IsComparer, AbilityStateType>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // The null check comes first, so bTryGetSubComponent is never called on a null target.
            if (_entityTarget == null || !_entityTarget.bTryGetSubComponent<EntityAbilityHandler>(out EntityAbilityHandler abilityHandler))
            {
                return false;
            }

            if (m_eTComparer == IsComparer.Is)
            {
                return abilityHandler.eCurrentAbilityStateType == m_eTCompareValue;
            }
            else if (m_eTComparer == IsComparer.IsNot)
            {
                return abilityHandler.eCurrentAbilityStateType != m_eTCompareValue;
            }

            // Reached only for comparer values other than Is and IsNot.
            return false;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // Sets the text explicitly, unlike the other conditions here, which leave every field
            // at its default.
            EffectBlockMessageData defaultData = new EffectBlockMessageData
            {
                m_strText = string.Empty
            };

            return defaultData;
        }

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            if (m_eventListenerTarget.bTryGetSubComponent<EntityAbilityHandler>(out EntityAbilityHandler abilityHandler))
            {
                abilityHandler.OnAbilityStateChanged += OnAbilityStateChanged;
            }
        }

        private void OnAbilityStateChanged(AbilityStateType _eNewState)
        {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            // Looks the handler up again on stop, so it detaches from whichever handler the
            // listener target holds at that moment; a target without one is left untouched.
            if (m_eventListenerTarget.bTryGetSubComponent<EntityAbilityHandler>(out EntityAbilityHandler abilityHandler))
            {
                abilityHandler.OnAbilityStateChanged -= OnAbilityStateChanged;
            }
        }
        #endregion
    }
}
