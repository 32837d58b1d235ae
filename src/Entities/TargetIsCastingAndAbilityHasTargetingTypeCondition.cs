/*
 * Tests whether the target is casting an ability whose targeting data has, or lacks, a configured
 * targeting type. It re-evaluates on the start and finish events of the listener target's ability
 * handler, and looks the handler up again when unsubscribing.
 */
namespace ELLEDEX.Entities
{
    using DataConditions;
    using ELLEDEX.DataConditions.GenericDataConditionComparers;
    using SubComponents;

    public class TargetIsCastingAndAbilityHasTargetingTypeCondition : EntityDataConditionBase<IsComparer, EntityAbilities.AbilityBase.TargetingType>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // A target without an ability handler fails both comparers.
            if (!_entityTarget.bTryGetSubComponent(out EntityAbilityHandler abilityHandler)) { return false; }

            if (m_eTComparer is IsComparer.Is)
            {
                // If the target is not casting, the result is false; null ability data in use also
                // gives false, because the lifted comparison with null is false.
                return (abilityHandler.bUsingAbility && abilityHandler.AbilityDataInUse?.TargetingData.m_eTargetingType == m_eTCompareValue);
            }
            else if (m_eTComparer is IsComparer.IsNot)
            {
                // Not casting gives false for IsNot too, but casting with null ability data gives
                // true, because a null targeting type compares unequal to any value. For example,
                // casting with type A against compare value B gives true.
                return (abilityHandler.bUsingAbility && abilityHandler.AbilityDataInUse?.TargetingData.m_eTargetingType != m_eTCompareValue);
            }

            return false;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData() { m_strText = string.Empty };
        }

        protected override void StartEventListener()
        {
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
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            if (!m_eventListenerTarget.bTryGetSubComponent(out EntityAbilityHandler _abilityHandler)) { return; }

            _abilityHandler.OnStartedAbility -= OnStartedAbility;
            _abilityHandler.OnFinishedAbility -= OnFinishedAbility;
        }
    }
}
