/*
 * Compares the target's data sheet with a configured data sheet, using Is or IsNot. It is marked
 * as non-event-based only, so its listener hooks are empty and it is evaluated only when asked.
 */
using UnityEngine;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Database;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using System;

namespace ELLEDEX.Entities
{
    public class DataSheetCondition : ELLEDEX.Entities.DataConditions.EntityDataConditionBase<IsComparer, EntityDataSheet>, ELLEDEX.DataConditions.INonEventBasedConditionOnly
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {

            switch (m_eTComparer)
            {
                case IsComparer.Is:
                    // Compares the sheet the entity references, not its runtime data sheet
                    // instance.
                    return _entityTarget.DataSheet == m_eTCompareValue;

                case IsComparer.IsNot:
                    return _entityTarget.DataSheet != m_eTCompareValue;

                default:
                    return false;
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // The suffix is the compared sheet's debug name in upper case.
            return new EffectBlockMessageData() { m_strText = GameConstants.GameConstants.Instance.EntityConditionConstants.DataSheetConditionBlockMessage.strGetText(_eApplicationCondition, m_eTComparer) + " " + m_eTCompareValue.strDebugName.ToUpper() };
        }

        protected override void StartEventListener()
        {
        }

        protected override void StopEventListener()
        {
        }
    }
}
