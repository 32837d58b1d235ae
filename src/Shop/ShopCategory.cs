/*
 * Serializable group of shop item entries, with entity and milestone conditions, events fired when
 * any of its items is bought, a localized title and an optional seeded shuffle. InitializeCategory
 * runs the shuffle. OnCategoryOpened is an empty hook that derived categories override to rebuild
 * their entries.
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
    public class ShopCategory
    {
        #region FIELDS
        [SerializeField] EntityDataConditionList m_entityCategoryConditions = new EntityDataConditionList();
        [SerializeField] ProgressionMilestoneDataConditionList m_categoryConditions = new ProgressionMilestoneDataConditionList();
        /// <summary>
        /// Protected so that derived categories such as PlayerSellArtifactShopCategory can refill
        /// it at runtime.
        /// </summary>
        [OdinSerialize] protected List<ShopItemEntry> m_liShopItems = new List<ShopItemEntry>();

        [SerializeField] List<GenericGameEventBase> m_liOnAnyItemOfCategoryPurchasedEvent = new List<GenericGameEventBase>();

        [SerializeField] string m_strDescription;
        [SerializeField] LocalizedString m_localizedTitle;
        [Tooltip("If true, randomly shuffles the shop items of this category.")]
        [SerializeField] bool m_bShuffleShopItems = false;
        #endregion FIELDS


        #region PROPERTIES
        public List<GenericGameEventBase> liOnAnyItemOfCategoryPurchasedEvent => m_liOnAnyItemOfCategoryPurchasedEvent;

        protected virtual bool bEditorHideShopItems => false;

        public List<ShopItemEntry> liShopItems => m_liShopItems;

        public EntityDataConditionList EntityCategoryConditions => m_entityCategoryConditions;
        public ProgressionMilestoneDataConditionList ProgressionCategoryConditions => m_categoryConditions;
        #endregion PROPERTIES


        #region METHODS
        /// <summary>
        /// Only the milestone condition list is recreated when null; the entity condition list is
        /// not checked here.
        /// </summary>
        internal void EditorOnValidate()
        {
            if (m_categoryConditions == null)
                m_categoryConditions = new ProgressionMilestoneDataConditionList();
        }

        public virtual void OnCategoryOpened(Entity _invokingEntity)
        {

        }

        public virtual void InitializeCategory(GameConstants.RandomSeedData _seedData)
        {
            if (m_bShuffleShopItems)
                ShuffleShopItems(_seedData);
        }

        /// <summary>
        /// Only the IShopItem references move between entries; each entry keeps its own costs,
        /// limits, conditions and flags. For example, entries A (cost 5) and B (cost 10) may become
        /// B (cost 5) and A (cost 10).
        /// </summary>
        void ShuffleShopItems(GameConstants.RandomSeedData _seedData)
        {
            List<IShopItem> liShopItems = new List<IShopItem>();
            foreach (ShopItemEntry shopItemEntry in m_liShopItems)
            {
                liShopItems.Add(shopItemEntry.ShopItemData.IShopItem);
            }

            // The whole list is shuffled using the random instance of the given seed data.
            liShopItems.ShuffleWithSystemSeed(liShopItems.Count, _seedData.RandomInstance);

            for (int i = 0; i < liShopItems.Count; i++)
            {
                m_liShopItems[i].SetIShopItem(liShopItems[i]);
            }
        }

        public string strGetName()
        {
            // The plain fallback for the title is the description field.
            if (m_localizedTitle == null || m_localizedTitle.IsEmpty)
                return m_strDescription;

            return m_localizedTitle.GetLocalizedString();
        }
        #endregion METHODS
    }
}
