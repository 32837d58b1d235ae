/*
 * Tests whether the compare value's data-sheet guid is in the saved collected-companion records.
 * Has returns the lookup, HasNot its negation, and any other comparer gives false. The check reads
 * save data directly, so the listener hooks stay empty.
 */
using WelroRix.Singletons;
using ELLEDEX.Artifacts;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.PlayerProgression;
using ELLEDEX.AbilityEffects;

namespace ELLEDEX.Entities
{
    public class CreatureInCollectionCondition : EntityDataConditionBase<HasComparer, EntityDataSheet>
    {
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }
        
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_eTComparer == HasComparer.Has)
                return ProgressionSaveData.bHasCollectedCompanionEntity(m_eTCompareValue.strGuid);

            // For any comparer other than HasNot this short-circuits to false and the save lookup
            // is skipped.
            return m_eTComparer == HasComparer.HasNot && !ProgressionSaveData.bHasCollectedCompanionEntity(m_eTCompareValue.strGuid);
        }
        
        protected override void StartEventListener()
        {
            
        }
        
        protected override void StopEventListener()
        {
            
        }
    }
}
