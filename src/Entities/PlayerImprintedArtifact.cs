/*
 * Tests whether the compare artifact's guid is in ProgressionSaveData's collected-artifact set,
 * answering for Has or HasNot. A player controller must exist for the check target's player id, or
 * the result is false for both comparers. The set itself is global save data and does not come
 * from that controller.
 */
using WelroRix.Singletons;
using ELLEDEX.Artifacts;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.PlayerProgression;
using System.Linq;
using ELLEDEX.AbilityEffects;

namespace ELLEDEX.Entities
{
    public class PlayerImprintedArtifact : EntityDataConditionBase<HasComparer, IAbilityArtifact>
    {
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }
        
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            PlayerEntityController _playerController = EntityPossessionManager.Instance.GetPlayerController(_checkTarget.iPlayerId);
            // With no controller, neither Has nor HasNot passes, whatever the set contains.
            if (_playerController == null)
                return false;

            if (m_eTComparer == HasComparer.Has)
                return ProgressionSaveData.s_hashCollectedArtifacts.Contains(m_eTCompareValue.strGuid);

            // Any comparer other than Has or HasNot returns false here without a lookup.
            return m_eTComparer == HasComparer.HasNot && !ProgressionSaveData.s_hashCollectedArtifacts.Contains(m_eTCompareValue.strGuid);
        }
        
        protected override void StartEventListener()
        {
            
        }
        
        protected override void StopEventListener()
        {
            
        }
    }
}
