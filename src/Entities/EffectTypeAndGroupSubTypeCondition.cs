/*
 * Combines two filters: it asks whether the checked entity has an effect of the serialized
 * EffectType whose effect group has the configured sub type, and inverts that answer for HasNot.
 * Both values go to one query on the entity, so neither filter is tested on its own. Any change to
 * the listener target's active effect groups triggers re-evaluation.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects.EffectGroup;
using static ELLEDEX.Entities.Effects.EntityEffectDataEnums;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class EffectTypeAndGroupSubTypeCondition : EntityDataConditionBase<HasComparer, EntityEffectGroup.EffectGroupSubType>
    {
        /// <summary>
        /// Effect type paired with the generic compare value, which holds the sub type; the
        /// comparer applies to the pair, not to each filter separately.
        /// </summary>
        [SerializeField]
        EffectType m_eEffectType;

        #region Evaluate Condition
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            EffectBlockMessageData defaultData = new EffectBlockMessageData();

            return defaultData;
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_eTComparer == HasComparer.Has)
            {
                return _checkTarget.bHasEffectOfTypeWithEffectGroupOfSubType(m_eEffectType, m_eTCompareValue);
            }
            else if (m_eTComparer == HasComparer.HasNot)
            {
                return !_checkTarget.bHasEffectOfTypeWithEffectGroupOfSubType(m_eEffectType, m_eTCompareValue);
            }

            // Comparer values other than Has and HasNot give false.
            return false;
        }
        #endregion

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            // Needs an EntityEffectHandler on the listener target at both start and stop, since
            // SubComponent is called directly.
            m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged += OnEffectGroupsChanged;
        }

        private void OnEffectGroupsChanged(EntityEffectGroup _effectGroupSO, EntityEffectGroup _effectGroupInstance, bool _bApplied)
        {
            // The event arguments are ignored, so changes to unrelated groups also re-evaluate.
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityEffectHandler>().OnActiveEffectGroupsChanged -= OnEffectGroupsChanged;
        }
        #endregion
    }
}
