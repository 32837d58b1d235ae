/*
 * One slot in a shop category, wrapping a ShopItemData together with slot-level options. These are
 * sale and surprise flags, display data and reveal conditions for surprise items, an optional
 * buy-input hint, and an item pool. PickItemFromPool replaces the slot's data with a copy of a
 * random pool entry, and CreateShopItemDataFromPlayerArtifact replaces it with sell data and marks
 * the slot as a player sell entry. bIsSoldOut combines the runtime purchased state with the limit
 * counts from ShopManager.
 */
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.GameConstants;
using ELLEDEX.PlayerProgression;
using ELLEDEX.PlayerProgression.Conditions;
using Sirenix.Serialization;
using System;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.Shop
{
    [Serializable]
    public class ShopItemEntry
    {
        [Tooltip("When this condition is true, the surprise item will be revealed, i.e. its regular data is shown.")]
        [SerializeField] ProgressionMilestoneDataConditionList m_revealSurpriseItemConditions = new ProgressionMilestoneDataConditionList();

        #region FIELDS
        [SerializeField] bool m_bPickFromPool;

        [SerializeField] bool m_bSaleItem;
        [SerializeField] bool m_bSurpriseItem;
        [SerializeField][Tooltip("Used as display data for this surprise item.")] ItemDisplayData m_surpriseItemDisplayData;
        [SerializeField] bool m_bUseRevealConditions;

        [SerializeField] ShopItemPool m_shopItemPool;

        [SerializeField] ShopItemData m_shopItemData = new ShopItemData();

        [SerializeField] InputUtils.UIInputHintDataSO m_overrideBuyInputSO;
        #endregion FIELDS


        #region PROPERTIES
        public bool bUseRevealCondition => m_bUseRevealConditions;
        public ProgressionMilestoneDataConditionList RevealSurpriseItemConditions => m_revealSurpriseItemConditions;
        /// <summary>
        /// Reveal conditions apply only to surprise items that have them enabled.
        /// </summary>
        bool bIsSurpriseItemAndUseRevealConditions => m_bSurpriseItem && m_bUseRevealConditions;

        public bool bPickFromPool => m_bPickFromPool;

        public bool bSaleItem => m_bSaleItem;
        public bool bSurpriseItem => m_bSurpriseItem;
        public ItemDisplayData SurpriseItemData => m_surpriseItemDisplayData;
        public ShopItemData ShopItemData => m_shopItemData;

        public InputUtils.UIInputHintDataSO OverrideBuyInputSO => m_overrideBuyInputSO;
        public bool bIsPlayerSellEntry { get; private set; }
        #endregion PROPERTIES


        #region METHODS
        internal void SetIShopItem(IShopItem _shopItem)
        {
            this.ShopItemData.SetIShopItem(_shopItem);
        }

        internal void CreateShopItemDataFromPlayerArtifact(Artifacts.IAbilityArtifact _IArtifact)
        {
            m_shopItemData = ShopItemData.CreateFromPlayerArtifact(_IArtifact);
            // Nothing in this class clears the flag, so a reused entry stays marked once it has
            // held sell data.
            bIsPlayerSellEntry = true;
        }

        internal void PickItemFromPool(GameConstants.RandomSeedData _seedData)
        {
            // Next excludes its upper bound, so the index covers every pool entry; an empty pool
            // gives 0, and the following list access throws.
            int iRandomIndex = _seedData.RandomInstance.Next(0, m_shopItemPool.liShopItems.Count);
            // Copying keeps purchases made in this slot from changing the pool asset's data.
            m_shopItemData = new ShopItemData(m_shopItemPool.liShopItems[iRandomIndex]);
            WelroRix.Unity.DebugWriter.AddDebugLine($"SEED-SHOPITEMENTRY: Picked shop item from pool {m_shopItemPool} with random index {iRandomIndex} and Seed {_seedData.iSeed} / {_seedData.strSeedVisual}");
        }

        public bool bIsSoldOut()
        {
            //is soldoutif purchased and no unlimited supply and not limited item which has amount left
            if (m_shopItemData.m_bPurchased)
            {
                if (m_shopItemData.bUnlimitedSupply)
                    return false;

                // For example, a purchased limited item with 2 left is not sold out while one with
                // 0 left is, and without the limit flag a single purchase sells the item out.
                return !m_shopItemData.bLimitAmount || ShopManager.Instance.iGetLimitedItemAmountLeft(m_shopItemData) == 0;
            }

            // Items not yet purchased can still count as sold out through ShopManager's
            // conditional check.
            return ShopManager.Instance.bIsShopItemConditionallySoldOut(this);
        }
        #endregion METHODS
    }
}
