/*
 * Makes a stat-mod asset sellable in the shop by describing the ability it grants. That ability
 * comes from a single ability asset or, if that is unset, from an ability chain. The shop type
 * text names the tier the player would reach next, followed by the ability type. The tooltip
 * colour follows the ability type, and the info text comes from a localized string.
 */
using WelroRix.Singletons;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Chains;
using ELLEDEX.EntityStatSystem;
using ELLEDEX.GameConstants;
using ELLEDEX.Loca;
using ELLEDEX.Shop;
using UnityEngine;

namespace ELLEDEX.Entities
{
    [CreateAssetMenu(fileName = "EntityStatMod_", menuName = "EntityStatSystem/SpellStatMod")]
    public class SpellStatMod_SO : EntityStatMod_SO, IShopItem
    {
        [SerializeField] AbilityBase m_spellSO;
        [SerializeField] AbilityChain m_spellChainSO;
        [SerializeField] CustomLocalizedString m_shopItemInfoText;
        private IAbilityGetter m_abilityGetter;

        /// <summary>
        /// Resolves once and caches the result, with the single ability taking priority over the
        /// chain. While both are unset the cache stays null and the lookup is retried on each
        /// access.
        /// </summary>
        private IAbilityGetter IAbilityGetter
        {
            get
            {
                if (m_abilityGetter == null)
                {
                    if (m_spellSO != null)
                        m_abilityGetter = m_spellSO;
                    else
                        m_abilityGetter = m_spellChainSO;
                }

                return m_abilityGetter;
            }
        }

        public override string strGetShopItemType()
        {
            // Without a possession manager instance there is no player to query, so placeholder
            // text is returned.
            if (MonoBehaviourSingleton<EntityPossessionManager>.Instance == null)
            {
                return "TYPE";
            }
            
            // Asks the first player controller, index 0, for the current tier of this ability by
            // its guid.
            EntityDataEnums.Tier _eCurrentHighestGeneralTier =
                MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0)
                    .eGetAbilityTier(IAbilityGetter.strGuid, IAbilityGetter, 0);
        
            return $"{MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.strTierName(eGetNextTier(_eCurrentHighestGeneralTier))} {MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.strTypeName(IAbilityGetter.eAbilityType)}";
        }
    
        /// <summary>
        /// Steps one enum value up, with a cap: Tier3 or any higher value becomes MaxTier, and a
        /// lower tier maps to the value numerically one above it.
        /// </summary>
        private static EntityDataEnums.Tier eGetNextTier(EntityDataEnums.Tier _eTier)
        {
            if (_eTier >= EntityDataEnums.Tier.Tier3)
                return EntityDataEnums.Tier.MaxTier;

            return _eTier + 1;
        }

        public Color GetShopItemTooltipColor()
        {
            return MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.GetAbilityTypeTooltipColor(IAbilityGetter.eAbilityType);
        }

        public string strInfoText()
        {
            return m_shopItemInfoText.strGetLocalizedText();
        }
    }
}
