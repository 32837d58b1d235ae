/*
 * Tests whether the configured ability chain is among the unlocked abilities of the player
 * controller for the check target's player id. If there is no controller for that id, the result
 * is false for both Has and HasNot. Otherwise Has returns the membership test and HasNot returns
 * its negation.
 */
using WelroRix.Singletons;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Chains;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using System.Linq;
using ELLEDEX.AbilityEffects;

namespace ELLEDEX.Entities
{
    public class PlayerUnlockedAbilityChainCondition : EntityDataConditionBase<HasComparer, AbilityChain>
    {
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }
        
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            PlayerEntityController playerController = EntityPossessionManager.Instance.GetPlayerController(_checkTarget.iPlayerId);
            if (playerController == null)
                return false;

            if (m_eTComparer == HasComparer.Has)
                return playerController.liUnlockedAbilities.Contains(m_eTCompareValue);
            
            // Comparers other than Has and HasNot fall through to false.
            return m_eTComparer == HasComparer.HasNot && !playerController.liUnlockedAbilities.Contains(m_eTCompareValue);
        }
        
        protected override void StartEventListener()
        {
            
        }
        
        protected override void StopEventListener()
        {
            
        }
    }
}
