/*
 * Tests whether a target carries one configured entity tag, looking either at its data sheet or at
 * its runtime data sheet instance. The result is the tag's presence compared with whether the
 * comparer is Has, so HasNot inverts it. It is non-event-based only, so the listener hooks are
 * empty.
 */
using UnityEngine;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using System;

namespace ELLEDEX.Entities
{
    public class EntityTagCondition : ELLEDEX.Entities.DataConditions.EntityDataConditionBase<HasComparer, ELLEDEX.DataConditions.GenericDataConditionComparers.VoidComparer>, ELLEDEX.DataConditions.INonEventBasedConditionOnly
    {
        [SerializeField] EntityTag m_entityTag;
        [SerializeField] [Tooltip("If true, checks the datasheet instead of the datasheet instance.")]
        bool m_bCheckDataSheet;
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // A null target, a missing sheet or a missing tag list makes the condition false for
            // both Has and HasNot.
            if (_entityTarget == null || !bCanCheck())
            {
                return false;
            }

            // Example: tag present with Has gives true == true, so true; tag present with HasNot
            // gives true == false, so false.
            return ((m_bCheckDataSheet ? _entityTarget.DataSheet.liEntityTags.Contains(m_entityTag) : _entityTarget.DataSheetInstance.liEntityTags.Contains(m_entityTag)) == (m_eTComparer == HasComparer.Has));

            // Local function that checks only the sheet that will actually be read, as chosen by
            // m_bCheckDataSheet.
            bool bCanCheck()
            {
                if (!m_bCheckDataSheet)
                {
                    return _entityTarget.DataSheetInstance != null && _entityTarget.DataSheetInstance.liEntityTags != null;
                }
                else
                {
                    return _entityTarget.DataSheet != null && _entityTarget.DataSheet.liEntityTags != null;
                }
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }

        protected override void StartEventListener()
        {
        }

        protected override void StopEventListener()
        {
        }
    }
}
