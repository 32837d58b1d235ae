/*
 * Compares a player's currency or experience amount with a fixed integer, using strict less-than,
 * equality or greater-than. The player is found through the check target's player id, and
 * iGetPlayerResourceAmount reads the counter named by m_eResourceType. Listening is global: every
 * PlayerResourceModifiedEvent on the player event manager triggers a re-evaluation, whichever
 * player's resources changed.
 */
using System;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using static ELLEDEX.PlayerProgression.PlayerResources;
using Sirenix.OdinInspector;
using UnityEngine;
using ELLEDEX.AbilityEffects;

namespace ELLEDEX.Entities
{
    public class ProgressionResourceCondition : EntityDataConditionBase<NumericComparer, int>
    {
        [SerializeField] 
        private ResourceType m_eResourceType = ResourceType.Currency;

        /// <summary>
        /// Lists the two resource types that iGetPlayerResourceAmount handles; any other type
        /// throws there.
        /// </summary>
        private static readonly ValueDropdownList<ResourceType> s_liValidResourceTypes = new ValueDropdownList<ResourceType>
        {
            ResourceType.Currency,
            ResourceType.Experience
        };

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            PlayerEntityController _playerController = EntityPossessionManager.Instance.GetPlayerController(_checkTarget.iPlayerId);
            // A missing controller gives false for every comparer, before the comparer is checked.
            if (_playerController == null)
                return false;

            switch (m_eTComparer)
            {
                case NumericComparer.Smaller:
                    // The comparisons are strict. With a value of 100, Smaller passes at 99 and
                    // Greater passes at 101, but neither passes at 100.
                    return iGetPlayerResourceAmount(_playerController) < m_eTCompareValue;
                case NumericComparer.Equal:
                    return iGetPlayerResourceAmount(_playerController) == m_eTCompareValue;
                case NumericComparer.Greater:
                    return iGetPlayerResourceAmount(_playerController) > m_eTCompareValue;
                default:
                    // Comparers other than the three handled throw when the condition is
                    // evaluated.
                    throw new NotImplementedException();
            }
        }

        private int iGetPlayerResourceAmount(PlayerEntityController _entityController)
        {
            switch (m_eResourceType)
            {
                case ResourceType.Experience:
                    return _entityController.PlayerResources.iExperience;
                case ResourceType.Currency:
                    return _entityController.PlayerResources.iCurrency;
                default:
                    // Resource types other than Experience and Currency throw when read.
                    throw new NotImplementedException();
            }
        }

        protected override void StartEventListener()
        {
            // Pairs with StopEventListener, which removes the same handler from the same event
            // manager instance.
            UnityEventManager<PlayerEvent>.Instance.AddListener<PlayerResourceModifiedEvent>(OnPlayerResourceModified);
        }

        private void OnPlayerResourceModified(PlayerResourceModifiedEvent _event)
        {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            UnityEventManager<PlayerEvent>.Instance.RemoveListener<PlayerResourceModifiedEvent>(OnPlayerResourceModified);
        }
        
        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }
    }
}
