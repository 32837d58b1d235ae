/*
 * Tests whether the compare value's data-sheet guid is in the saved collected-prop records. Has
 * returns the lookup, HasNot returns its negation, and any other comparer gives false. The answer
 * is read from save data on each check, so no listener is registered.
 */
using WelroRix.Singletons;
using ELLEDEX.Artifacts;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.PlayerProgression;
using ELLEDEX.AbilityEffects;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class PropInCollectionCondition : EntityDataConditionBase<HasComparer, EntityDataSheet>
    {
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }
        
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_eTComparer == HasComparer.Has)
                return ProgressionSaveData.bHasCollectedPropEntity(m_eTCompareValue.strGuid);

            // Short-circuits to false for any comparer other than HasNot, so the lookup is
            // skipped.
            return m_eTComparer == HasComparer.HasNot && !ProgressionSaveData.bHasCollectedPropEntity(m_eTCompareValue.strGuid);
        }
        
        protected override void StartEventListener()
        {
            
        }
        
        protected override void StopEventListener()
        {
            
        }
    }
}
