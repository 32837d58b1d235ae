/*
 * Per-item shop configuration: the sold IShopItem, its costs, supply and limit settings, sold-out
 * and availability conditions with their descriptions, and events to fire on purchase, plus
 * runtime-only purchased and locked state. Name, type, description and icon are read through the
 * IShopItem and are null when none is set. Instances come from the inspector, from copying a pool
 * entry, or from CreateFromPlayerArtifact for sell entries. UpdateMaxItemCosts refreshes
 * whole-holding costs from the player's current resources, and bIsItemFree checks whether anything
 * is charged.
 */
using WelroRix.Extensions;
using WelroRix.Unity;
using ELLEDEX.Entities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.GameConstants;
using ELLEDEX.GenericGameEvents;
using ELLEDEX.PlayerProgression.Conditions;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.Shop
{
    [Serializable]
    public class ShopItemData
    {
        #region FIELDS
        [Tooltip("Will force the Item to not be able for purchase without greying out its Icon and regardless of Soldout, Locked, Availability states.")]
        [SerializeField] bool m_bForceUnpurchaseable;
        [SerializeField] bool m_bUnlimitedSupply;
        [SerializeField] bool m_bHideIfSoldOut;
        [SerializeField] bool m_bHideSoldOutLabel;

        [SerializeField] bool m_bLimitAmount;
        /// <summary>
        /// The inspector keeps this at 1 or more; RuntimeShopAssortmentData reads it as the
        /// starting count of a limited item.
        /// </summary>
        [SerializeField, MinAttribute(1)] int m_iLimitPurchaseAmount = 1;

        [Tooltip("If true, Icon will always be greyed out independent of Soldout or Locked state.")]
        [SerializeField] bool m_bGreyOutIcon;
        [SerializeField] bool m_bConditionallySoldOut;

        [SerializeField] EntityDataConditionList m_soldOutConditions = new EntityDataConditionList();
        [SerializeField] ProgressionMilestoneDataConditionList m_milestoneSoldOutConditions = new ProgressionMilestoneDataConditionList();

        [Tooltip("Valid ShopItems are: \n Abilities, \n AbilityChains, \n Consumables, \n Artifacts, \n ArtifactContainer \n GenericShopItems \n EntityDataSheets \n EntityStatMod_SO")]
        [OdinSerializeAttribute] private IShopItem m_iShopItem;

        [SerializeField] bool m_bConditionallyAvailable;
        [SerializeField] bool m_bHideIfUnavailable;

        [SerializeField] EntityDataConditionList m_itemConditions = new EntityDataConditionList();
        [SerializeField] ProgressionMilestoneDataConditionList m_milestoneItemConditions = new ProgressionMilestoneDataConditionList();

        [SerializeField][TextArea] string m_strConditionDescription;
        [SerializeField] LocalizedString m_localizedConditionDescription;

        [Tooltip("Use a custom Text instead of the default 'Free'.")]
        [SerializeField] bool m_bOverrideFreeItemCostText;
        [SerializeField] Loca.CustomLocalizedString m_overrideFreeText;
        [SerializeField] List<ShopItemCost> m_liItemCosts = new List<ShopItemCost>();

        [SerializeField] List<GenericGameEventBase> m_liOnPurchaseEvent = new List<GenericGameEventBase>();

        /// <summary>
        /// Not serialized, so it is kept only in memory and never stored with the asset.
        /// </summary>
        [System.NonSerialized] public bool m_bPurchased;

        [System.NonSerialized, HideInInspector] public bool m_bLocked;
        [System.NonSerialized, HideInInspector] public GameObject m_goShopObject;

        bool m_bForceUnavailable = false;
        #endregion FIELDS


        #region PROPERTIES
        public bool bForceUnpurchaseable => m_bForceUnpurchaseable;
        public bool bUnlimitedSupply => m_bUnlimitedSupply;
        public bool bHideIfSoldOut => m_bHideIfSoldOut;
        public bool bHideSoldoutLabel => m_bHideSoldOutLabel;
        bool bDisableHideSoldoutLabel => m_bUnlimitedSupply || m_bHideIfSoldOut;

        /// <summary>
        /// A purchase limit is possible only without unlimited supply and without conditional
        /// sold-out state. bEnableLimitAmount also requires the limit flag, while the public
        /// bLimitAmount returns the raw flag alone.
        /// </summary>
        bool bCanLimitAmount => !m_bUnlimitedSupply && !m_bConditionallySoldOut;
        bool bEnableLimitAmount => bCanLimitAmount && m_bLimitAmount;
        public bool bLimitAmount => m_bLimitAmount;
        public int iLimitPurchaseAmount => m_iLimitPurchaseAmount;

        public bool bForceGreyOutIcon => m_bGreyOutIcon;
        public bool bConditionallySoldOut => m_bConditionallySoldOut;

        public EntityDataConditionList SoldOutConditions => m_soldOutConditions;
        public ProgressionMilestoneDataConditionList MilestoneSoldOutConditions => m_milestoneSoldOutConditions;

        public IShopItem IShopItem => m_iShopItem;
        /// <summary>
        /// These forward to the IShopItem and yield null when no item is set.
        /// </summary>
        public string strName => m_iShopItem?.strGetShopItemName();
        public string strType => m_iShopItem?.strGetShopItemType();
        public string strItemDescription => m_iShopItem?.strGetShopItemDescription();
        public Sprite Icon => m_iShopItem?.GetShopItemIcon();

        public bool bConditionallyAvailable => m_bConditionallyAvailable;
        public bool bHideIfUnavailable => m_bHideIfUnavailable;

        public string strGetConditionDescription()
        {
            // Null and empty localized descriptions both fall back to the plain text. Data built
            // by CreateFromPlayerArtifact has no LocalizedString, so the tooltip text set there is
            // returned.
            if (m_localizedConditionDescription == null)
                return m_strConditionDescription;

            if (m_localizedConditionDescription.IsEmpty)
                return m_strConditionDescription;

            return m_localizedConditionDescription.GetLocalizedString();
        }

        public EntityDataConditionList ItemConditions => m_itemConditions;
        public ProgressionMilestoneDataConditionList MilestoneItemConditions => m_milestoneItemConditions;

        public bool bOverrideFreeItemCostText => m_bOverrideFreeItemCostText;
        public Loca.CustomLocalizedString OverrideFreeCostText => m_overrideFreeText;
        public List<ShopItemCost> liItemCosts => m_liItemCosts;

        public List<GenericGameEventBase> liOnPurchaseEvents => m_liOnPurchaseEvent;

        /// <summary>
        /// True when availability depends on conditions and the item stays visible while
        /// unavailable.
        /// </summary>
        bool bShowConditionDescription => m_bConditionallyAvailable && !m_bHideIfUnavailable;
        /// <summary>
        /// Within this class, only CreateFromPlayerArtifact and the copy constructor set this
        /// value.
        /// </summary>
        public bool bForceUnavailable => m_bForceUnavailable;
        #endregion PROPERTIES


        #region METHODS
        public ShopItemData()
        {

        }

        /// <summary>
        /// Copies the item, the availability settings and conditions, the forced-unavailable flag,
        /// the purchased flag, and each cost's type and amount. All other settings, such as supply,
        /// limits, sold-out options, condition descriptions and purchase events, keep their
        /// defaults. The condition lists are shared with the source, while the costs are new
        /// objects whose max-amount and container flags are false.
        /// </summary>
        public ShopItemData(ShopItemData _copy)
        {
            m_iShopItem = _copy.IShopItem;

            m_bConditionallyAvailable = _copy.bConditionallyAvailable;

            m_bHideIfUnavailable = _copy.m_bHideIfUnavailable;

            m_itemConditions = _copy.ItemConditions;

            m_milestoneItemConditions = _copy.MilestoneItemConditions;

            m_bForceUnavailable = _copy.m_bForceUnavailable;

            m_liItemCosts = new List<ShopItemCost>();
            for (int i = 0; i < _copy.liItemCosts.Count; i++)
            {
                m_liItemCosts.Add(new ShopItemCost(_copy.liItemCosts[i].m_eResourceType, _copy.liItemCosts[i].m_iAmount));
            }

            m_bPurchased = _copy.m_bPurchased;
        }

        public void SetIShopItem(IShopItem _iShopItem)
        {
            m_iShopItem = _iShopItem;
        }

        /// <summary>
        /// Builds sell data for an artifact. The artifact becomes the item, or null if it does not
        /// implement IShopItem, and the sell cost comes from the shop constants. Whether the player
        /// has already sold an artifact decides both the forced-unavailable flag and which tooltip
        /// text is used.
        /// </summary>
        internal static ShopItemData CreateFromPlayerArtifact(Artifacts.IAbilityArtifact _IArtifact)
        {
            ShopItemData data = new ShopItemData();

            data.SetIShopItem(_IArtifact as IShopItem);

            //set cost to constants cost
            data.m_liItemCosts.Add(GameConstants.GameConstants.Instance.ShopConstants.PlayerSellArtifactCost);

            bool bPlayerHasSoldArtifact = ShopManager.Instance.bHasPlayerSoldArtifactInAssortmentInstance();
            data.m_bForceUnavailable = bPlayerHasSoldArtifact; //set force unavailable by if player has sold artifact before

            data.m_strConditionDescription = bPlayerHasSoldArtifact ? GameConstants.GameConstants.Instance.ShopConstants.strArtifactSoldTooltip : GameConstants.GameConstants.Instance.ShopConstants.strSellArtifactTooltip;

            return data;
        }

        /// <summary>
        /// Rewrites each whole-holding cost in place with the player's current amount of that
        /// resource; for example, holding 40 sets that cost's amount to 40. Other costs are left
        /// unchanged.
        /// </summary>
        public void UpdateMaxItemCosts()
        {
            for (int i = 0; i < m_liItemCosts.Count; i++)
            {
                ShopItemCost cost = m_liItemCosts[i];
                if (cost.m_bCostMaxAmount)
                    cost.m_iAmount = Entities.PossessionSystem.PlayerEntityController.StaticPlayerResources.iGetResourceAmount(cost.m_eResourceType);
            }
        }

        /// <summary>
        /// A missing or empty cost list counts as free. Otherwise any whole-holding cost or
        /// non-zero amount makes the item not free, so costs [0, 0] are free while [0, whole
        /// holding] are not, even if the player holds nothing.
        /// </summary>
        public bool bIsItemFree()
        {
            if (m_liItemCosts == null || m_liItemCosts.Count == 0)
                return true;

            for (int i = 0; i < m_liItemCosts.Count; i++)
            {
                ShopItemCost cost = m_liItemCosts[i];

                if (cost.m_bCostMaxAmount || cost.m_iAmount != 0)
                    return false;
            }

            return true;
        }
        #endregion METHODS
    }
}
