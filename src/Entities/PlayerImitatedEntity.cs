/*
 * Tests whether the compare value's data-sheet guid is in the saved collected-prop records, the
 * same lookup that PropInCollectionCondition uses. Has returns the lookup result, HasNot its
 * negation, and any other comparer gives false. Nothing is event-driven, so the listener hooks are
 * empty.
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
    public class PlayerImitatedEntity : EntityDataConditionBase<HasComparer, EntityDataSheet>
    {
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }
        
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_eTComparer == HasComparer.Has)
                return ProgressionSaveData.bHasCollectedPropEntity(m_eTCompareValue.strGuid);

            // Has has already returned above, so this line yields true only for HasNot when the
            // guid is absent.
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
