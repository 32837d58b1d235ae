/*
 * Tests whether a stat modification's guid is among the active stat modifications of a player's
 * controller. By default player 0 is checked; when m_bUseInteractingPlayerID is set, the check
 * target's player id is used instead. A missing controller gives false for both comparers. Has
 * returns the membership result and HasNot returns its negation.
 */
using WelroRix.Singletons;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.EntityStatSystem;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.AbilityEffects;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class PlayerUnlockedStatMod : EntityDataConditionBase<HasComparer, EntityStatMod_SO>
    {
        [SerializeField, Tooltip("Default behaviour: USes ID 0. If true, checks the player ID of the interacting player instead of player one.")] 
        private bool m_bUseInteractingPlayerID;

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }
        
        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // Example: with the flag off and a target that belongs to player 1, player 0's
            // controller is still the one checked.
            int _iPlayerId = m_bUseInteractingPlayerID ? _checkTarget.iPlayerId : 0;
            PlayerEntityController _playerController = EntityPossessionManager.Instance.GetPlayerController(_iPlayerId);
            
            if (_playerController == null)
                return false;

            if (m_eTComparer == HasComparer.Has)
                return _playerController.EntityStatData.liActiveStatModifications.Contains(m_eTCompareValue.strGuid);
            
            return m_eTComparer == HasComparer.HasNot && !_playerController.EntityStatData.liActiveStatModifications.Contains(m_eTCompareValue.strGuid);
        }
        
        protected override void StartEventListener()
        {
            
        }
        
        protected override void StopEventListener()
        {
            
        }
    }
}
