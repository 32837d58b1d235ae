/*
 * Tests whether the configured ability is among the unlocked abilities of the player controller
 * for the check target's player id. A missing controller gives false for both comparers. Otherwise
 * Has returns the membership result and HasNot returns its negation.
 */
using WelroRix.Singletons;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using System.Linq;
using ELLEDEX.AbilityEffects;

namespace ELLEDEX.Entities
{
    public class PlayerUnlockedSpell : EntityDataConditionBase<HasComparer, AbilityBase>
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
            
            // Has has already returned above, so only HasNot with the ability absent yields true
            // here.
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
