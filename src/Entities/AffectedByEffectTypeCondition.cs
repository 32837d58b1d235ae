/*
 * Tests whether any active effect on the target is of a configured effect type through
 * bIsAnyEffectOfTypeActive, optionally skipping exploit effects. Its block message puts the
 * comparer-specific constant text in front of the effect type's name. Event-driven re-evaluation
 * happens only when the group that changed applies that type.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using UnityEngine;


namespace ELLEDEX.Entities
{
    public class AffectedByEffectTypeCondition : EntityDataConditionBase<HasComparer, EntityEffectDataEnums.EffectType>
    {
        /// <summary>
        /// This is passed straight into bIsAnyEffectOfTypeActive and defaults to true, so exploit
        /// effects are ignored unless it is cleared.
        /// </summary>
        [SerializeField] private bool m_bIgnoreExploitEffects = true;

        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // Any comparer other than Has or HasNot falls through to false.
            if (m_eTComparer == HasComparer.Has)
                return _entityTarget.bIsAnyEffectOfTypeActive(m_eTCompareValue, m_bIgnoreExploitEffects);

            else if (m_eTComparer == HasComparer.HasNot)
                return !_entityTarget.bIsAnyEffectOfTypeActive(m_eTCompareValue, m_bIgnoreExploitEffects);

            return false;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            EffectBlockMessageData data = new EffectBlockMessageData();

            // Produces "<prefix> <EffectType>!", with the enum value rendered by string.Format as
            // its name.
            data.m_strText = string.Format("{0} {1}!", GameConstants.GameConstants.Instance.EntityConditionConstants.AffectedByConditionBlockMessage.strGetText(_eApplicationCondition, this.m_eTComparer), this.m_eTCompareValue);

            return data;
        }

        protected override void StartEventListener() => m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged += OnEffectGroupsChangedInternal;
        /// <summary>
        /// Both applying and removing a group pass through here, since _bApplied is not read.
        /// </summary>
        private void OnEffectGroupsChangedInternal(EntityEffectGroup _effectGroupSO, EntityEffectGroup _effectGroupInstance, bool _bApplied)
        {
            // Filtering on the changed group instance skips re-evaluation for groups that do not
            // apply this effect type.
            if (_effectGroupInstance.bAppliesEffectType(m_eTCompareValue))
                UpdateEventBasedConditionMetState();
        }
        protected override void StopEventListener() => m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged -= OnEffectGroupsChangedInternal;
    }
}
