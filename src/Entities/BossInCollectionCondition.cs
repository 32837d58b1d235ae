/*
 * Tests whether the configured guid is in the saved collected-boss records. Has returns the save
 * lookup, HasNot returns its negation, and any other comparer gives false. The state is read from
 * ProgressionSaveData on each check, so no event listener is registered.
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
    /// <summary>
    /// Checks whether a specific guid is contained inside player characters collected boss collection.
    /// </summary>
    public class BossInCollectionCondition : EntityDataConditionBase<HasComparer, VoidComparer>
    {
        /// <summary>
        /// Passed unchanged to the boss collection lookup; it is a plain string, not a data asset
        /// reference.
        /// </summary>
        [SerializeField]
        private string m_strGuid;
        
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }
        
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_eTComparer == HasComparer.Has)
                return ProgressionSaveData.bHasCollectedBossEntity(m_strGuid);

            if (m_eTComparer == HasComparer.HasNot)
                return !ProgressionSaveData.bHasCollectedBossEntity(m_strGuid);
			
            // Reached only when the comparer is neither Has nor HasNot.
            return false;
        }
        
        protected override void StartEventListener()
        {
            
        }
        
        protected override void StopEventListener()
        {
            
        }
    }
}
