/*
 * Tests whether the target currently has a given effect group active through
 * Entity.bHasEffectGroup, with HasNot inverting the result. It re-evaluates on every
 * OnActiveEffectGroupsChanged raised by the listener target's EntityEffectHandler, whichever group
 * changed.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;

namespace ELLEDEX.Entities
{
    public class AffectedByEffectGroupCondition : EntityDataConditionBase<HasComparer, EntityEffectGroup>
    {
        /// <summary>
        /// Returns an empty message, so no blocked-effect text is produced for this condition.
        /// </summary>
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) => new();

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // Comparers other than Has and HasNot reach the final false.
            if (m_eTComparer == HasComparer.Has)
                return _checkTarget.bHasEffectGroup(m_eTCompareValue);

            else if (m_eTComparer == HasComparer.HasNot)
                return !_checkTarget.bHasEffectGroup(m_eTCompareValue);

            return false;
        }
        /// <summary>
        /// The handler is looked up from m_eventListenerTarget at both start and stop, so that
        /// field must still point at the same entity when StopEventListener runs.
        /// </summary>
        protected override void StartEventListener() => m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged += OnEffectGroupsChanged;

        private void OnEffectGroupsChanged(EntityEffectGroup _effectGroupSO, EntityEffectGroup _effectGroupInstance, bool _bApplied) => UpdateEventBasedConditionMetState();
        protected override void StopEventListener() => m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged -= OnEffectGroupsChanged;
    }
}
