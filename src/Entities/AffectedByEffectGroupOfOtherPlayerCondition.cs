/*
 * Tests whether the target carries a given effect group applied by a player other than the check
 * source's, passing the source's iPlayerId to bHasEffectGroupOtherPlayer. Without a check source
 * there is nothing to compare against, so it logs and reports not met. Like the same-player
 * variant, it re-evaluates on any active effect group change of the listener target.
 */
using WelroRix.Singletons;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class AffectedByEffectGroupOfOtherPlayerCondition : EntityDataConditionBase<HasComparer, EntityEffectGroup>
    {
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) => new();
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // A null source makes both Has and HasNot return false; HasNot is not true in that
            // case.
            if (_checkSource != null)
            {
                if (m_eTComparer == HasComparer.Has)
                    return _checkTarget.bHasEffectGroupOtherPlayer(m_eTCompareValue, _checkSource.iPlayerId);

                else if (m_eTComparer == HasComparer.HasNot)
                    return !_checkTarget.bHasEffectGroupOtherPlayer(m_eTCompareValue, _checkSource.iPlayerId);
            }
            else
            {
                // This is logged on every evaluation that has no source.
                Debug.Log($"Condition {nameof(AffectedByEffectGroupOfOtherPlayerCondition)} could not be check as check source was zero. CheckTarget is {_checkTarget}");
            }
            return false;
        }
        /// <summary>
        /// Every group change re-evaluates, not only changes that involve m_eTCompareValue.
        /// </summary>
        protected override void StartEventListener() => m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged += OnEffectGroupsChanged;

        private void OnEffectGroupsChanged(EntityEffectGroup _effectGroupSO, EntityEffectGroup _effectGroupInstance, bool _bApplied) => UpdateEventBasedConditionMetState();
        protected override void StopEventListener() => m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged -= OnEffectGroupsChanged;
    }
}
