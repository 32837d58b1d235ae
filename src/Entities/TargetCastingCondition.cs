/*
 * Tests whether the target's ability handler is currently using an ability, with Is or IsNot. It
 * subscribes to the start and finish events of the listener target's ability handler and
 * re-evaluates on each one, ignoring the event arguments.
 */
namespace ELLEDEX.Entities
{
    using DataConditions;
    using ELLEDEX.DataConditions.GenericDataConditionComparers;
    using SubComponents;

    public class TargetCastingCondition : EntityDataConditionBase<IsComparer, VoidComparer>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // A null target, or one without an ability handler, fails both Is and IsNot.
            if (_entityTarget == null || !_entityTarget.bTryGetSubComponent(out EntityAbilityHandler abilityHandler)) { return false; }

            if (m_eTComparer is IsComparer.Is)
            {
                return abilityHandler.bUsingAbility;
            }
            else if (m_eTComparer is IsComparer.IsNot)
            {
                return !abilityHandler.bUsingAbility;
            }

            return false;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData() { m_strText = string.Empty };
        }

        protected override void StartEventListener()
        {
            // If the listener target has no ability handler, nothing is subscribed.
            if (!m_eventListenerTarget.bTryGetSubComponent(out EntityAbilityHandler _abilityHandler)) { return; }

            _abilityHandler.OnStartedAbility += OnStartedAbility;
            _abilityHandler.OnFinishedAbility += OnFinishedAbility;
        }

        private void OnStartedAbility(EntityAbilities.AbilityUsageData obj)
        {
            UpdateEventBasedConditionMetState();
        }

        private void OnFinishedAbility(EntityAbilities.AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            // The finish mode is ignored; every finish triggers re-evaluation.
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            // The handler is looked up again rather than cached, so unsubscribing reaches a
            // component only if the listener target still carries one at that point.
            if (!m_eventListenerTarget.bTryGetSubComponent(out EntityAbilityHandler _abilityHandler)) { return; }

            _abilityHandler.OnStartedAbility -= OnStartedAbility;
            _abilityHandler.OnFinishedAbility -= OnFinishedAbility;
        }
    }
}
