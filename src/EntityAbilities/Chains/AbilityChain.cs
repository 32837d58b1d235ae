/*
 * Scriptable asset describing an ordered chain of abilities of one type, with display data for the
 * UI. It also serves as a shop item and as a progression unlockable. Buying it or adding it as an
 * unlockable both unlock it through PlayerEntityController, and its unlocked state is read back
 * from there. Callers walk the chain by index with GetAbilityBase, bIsLastAbility and
 * iGetLastIndex.
 */
using WelroRix.Extensions;
using WelroRix.Unity;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameConstants;
using ELLEDEX.PlayerProgression;
using ELLEDEX.Shop;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.EntityAbilities.Chains
{
    [CreateAssetMenu(fileName = "AbilityChain", menuName = "Entities/Abilities/AbilityChain")]
    public class AbilityChain : SerializedScriptableObject, IAbilityGetter, IAssetGuidProvider, IShopItem, IProgressionUnlockable
    {
        [SerializeField] private LocalizedString m_localizedArtifactText;
        [SerializeField] private string m_strName;

        [SerializeField, TextArea] private string m_strDescription;
        [SerializeField] private UIDisplayDataContainer_SO m_uiDisplayDataSO;

        [SerializeField] private AbilityBase.AbilityType m_eAbilityType;
        [SerializeField] private List<AbilityBase> m_liChainAbilities;

        [SerializeField] private string m_strGUID;
        #region Properties

        public UIDisplayDataContainer_SO UIDisplayDataSO => m_uiDisplayDataSO;
        /// <summary>
        /// Null when no display data asset is assigned; the localized name and description members
        /// below behave the same way.
        /// </summary>
        public Sprite Icon => m_uiDisplayDataSO?.Icon;
        public bool bIsConsumable => false;
        public bool bIsAbilityUsable => true;

        public string strGuid { get => m_strGUID; set => m_strGUID = value; }
        public AbilityBase.AbilityType eAbilityType => m_eAbilityType;

        #endregion
        /// <summary>
        /// Returns null only for an empty chain. Any other call needs an index in 0..Count-1, or
        /// the list indexer throws.
        /// </summary>
        public AbilityBase GetAbilityBase(int _iIndex)
        {
            if(m_liChainAbilities.Count == 0)
            {
                return null;
            }
            return m_liChainAbilities[_iIndex];
        }

        /// <summary>
        /// In a chain of three abilities only index 2 counts as last; in an empty chain only -1
        /// does.
        /// </summary>
        public bool bIsLastAbility(int _iIndex)
        {
            if(m_liChainAbilities.Count-1 == _iIndex)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns -1 for an empty chain.
        /// </summary>
        public int iGetLastIndex()
        {
            return m_liChainAbilities.Count - 1; 
        }

        #region IShopItem Implementation
        public LocalizedString LocalizedName => m_uiDisplayDataSO?.Name.LocalizedString;
        public LocalizedString LocalizedDescription => m_uiDisplayDataSO?.Description.LocalizedString;
        /// <summary>
        /// Uses the asset's Unity object name, not the localized display name.
        /// </summary>
        public string strUnlockableDisplayName => name;
        public string strUnlockableDescription => m_strDescription;

        public string strGetName() => m_uiDisplayDataSO?.Name.strGetLocalizedText();
        public Sprite GetIcon() => m_uiDisplayDataSO?.Icon;
        public string strGetDescription() => m_uiDisplayDataSO?.Description.strGetLocalizedText();
        public string strGetSubDescription() => m_uiDisplayDataSO?.SubDescription.strGetLocalizedText();

        public void InitializeShopItem(ShopItemData _shopItemBase, Entity _entity, RandomSeedData _seedData) { }
        public void OnShopOpened(ShopItemData _shopItemBase, Entity _entity) { }

        /// <summary>
        /// A refused purchase returns without calling the callback. An allowed one unlocks the
        /// chain first and then runs the callback.
        /// </summary>
        public void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entity _entity, Action _OnValidPurchaseCallback)
        {
            if (!ShopManager.Instance.bCanEntityPurchaseItem(_entity, _shopItemBase))
            {
                return;
            }

            PlayerEntityController.UnlockAbility(this, false);

            _OnValidPurchaseCallback?.Invoke();
        }
        public string strGetShopItemName() => strGetName();
        public Sprite GetShopItemIcon() => Icon;
        public string strGetShopItemDescription() => strGetDescription();
        /// <summary>
        /// Falls back to the literal "TYPE" when no GameConstants instance exists.
        /// </summary>
        public string strGetShopItemType() => GameConstants.GameConstants.Instance != null ? GameConstants.GameConstants.Instance.AbilityConstants.strTypeName(eAbilityType) : "TYPE";
        public Color GetShopItemTooltipColor() => GameConstants.GameConstants.Instance.AbilityConstants.GetAbilityTypeTooltipColor(eAbilityType);
        #endregion

        #region IProgressionUnlockable Implementation

        /// <summary>
        /// Returns false for a chain that is already unlocked, so granting it again does nothing.
        /// </summary>
        public bool bAddUnlockable()
        {
            if (bIsUnlocked())
            {
                return false;
            }
            PlayerEntityController.UnlockAbility(this, false);
            return true;
        }

        /// <summary>
        /// Removal is always refused with a warning, and the method returns false.
        /// </summary>
        public bool bRemoveUnlockable()
        {
            Debug.LogWarning("Spells can not be removed for now");
            return false;
        }

        public bool bIsUnlocked()
        {
            return PlayerEntityController.bIsAbilityUnlocked((IAbilityGetter)this);
        }

        #endregion
    }
}
