/*
 * Tests whether an artifact's guid is in the saved collected-artifact records and answers for Has
 * or HasNot. The guid comes from m_artifactData when that is set, and otherwise from
 * m_abilityChainArtifactData. The answer is read from ProgressionSaveData each time the condition
 * is checked, so the event listener hooks are empty and the blocked-message data is a default
 * instance.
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
    /// Checks whether a specific guid is contained inside player characters collected artifact collection.
    /// </summary>
    public class ArtifactInCollectionCondition : EntityDataConditionBase<HasComparer, VoidComparer>
    {
        /// <summary>
        /// Takes priority: when this is set, m_abilityChainArtifactData is never consulted, even if
        /// it is also assigned.
        /// </summary>
        [SerializeField]
        private ArtifactData m_artifactData;

        /// <summary>
        /// Used only as the fallback source of the guid when m_artifactData is null.
        /// </summary>
        [SerializeField] 
        private AbilityChainArtifactData m_abilityChainArtifactData;
        
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }
        
        /// <summary>
        /// Has returns the save lookup and HasNot returns its negation for whichever reference is
        /// set.
        /// </summary>
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_artifactData != null)
            {
                if (m_eTComparer == HasComparer.Has)
                    return ProgressionSaveData.bHasCollectedArtifact(m_artifactData.strGuid);

                if (m_eTComparer == HasComparer.HasNot)
                    return !ProgressionSaveData.bHasCollectedArtifact(m_artifactData.strGuid);
            }
            else if (m_abilityChainArtifactData != null)
            {
                if (m_eTComparer == HasComparer.Has)
                    return ProgressionSaveData.bHasCollectedArtifact(m_abilityChainArtifactData.strGuid);

                if (m_eTComparer == HasComparer.HasNot)
                    return !ProgressionSaveData.bHasCollectedArtifact(m_abilityChainArtifactData.strGuid);
            }
            
            // Reached when both artifact references are null, or when the comparer is neither Has
            // nor HasNot.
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
