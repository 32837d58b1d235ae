/*
 * Compares a global count against a configured integer: the number of entities affected by one
 * configured effect group, as reported by the static EntityEffectHandler. The checked and source
 * entities play no part in the result. Because the count is global, the listener subscribes to a
 * static event and needs no listener target. It re-evaluates only when the changed group is the
 * configured one.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using System;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class AmountOfEntitiesAffectedByEffectGroupCondition : EntityDataConditionBase<NumericComparer, int>
    {
        /// <summary>
        /// Group asset whose affected-entity count is queried and matched against the groups
        /// reported by the static event.
        /// </summary>
        [SerializeField]
        EntityEffectGroup m_effectGroupSO;

        /// <summary>
        /// False because the subscription is to a static event, not to an entity.
        /// </summary>
        protected override bool bNeedsEventListenerTarget => false;

        #region Evaluate Condition
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            EffectBlockMessageData defaultData = new EffectBlockMessageData();

            return defaultData;
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            bool bResult = false;

            // Example: with compare value 2 and three affected entities, Smaller and Equal give
            // false and Greater gives true.
            switch (m_eTComparer)
            {
                case NumericComparer.Smaller:
                    bResult = EntityEffectHandler.iGetAffectedEntitiesOfEffectGroup(m_effectGroupSO) < m_eTCompareValue;
                    break;

                case NumericComparer.Equal:
                    bResult = EntityEffectHandler.iGetAffectedEntitiesOfEffectGroup(m_effectGroupSO) == m_eTCompareValue;
                    break;

                case NumericComparer.Greater:
                    bResult = EntityEffectHandler.iGetAffectedEntitiesOfEffectGroup(m_effectGroupSO) > m_eTCompareValue;
                    break;

                default:
                    // Any comparer other than Smaller, Equal and Greater throws rather than
                    // returning false.
                    throw new NotImplementedException();
            }

            return bResult;
        }
        #endregion

        #region Event Listener Handling
        protected override void StartEventListener()
        {
            EntityEffectHandler.OnGlobalEffectGroupActiveAmountChanged += OnGlobalEffectGroupActiveAmountChanged;
        }

        private void OnGlobalEffectGroupActiveAmountChanged(EntityEffectGroup _effectGroupSO, int _iAmountActive)
        {
            // Reference comparison against the serialized asset; _iAmountActive isn't used here.
            if(_effectGroupSO != m_effectGroupSO)
            {
                return;
            }

            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            EntityEffectHandler.OnGlobalEffectGroupActiveAmountChanged -= OnGlobalEffectGroupActiveAmountChanged;
        }
        #endregion
    }
}
