/*
 * Base asset for shop items whose subclasses decide what a purchase does, while this class
 * supplies the icon, name and description. Name and description use the localized string and fall
 * back to the plain serialized text when the localized reference is empty. InitializeShopItem and
 * OnShopOpened do nothing here, so subclasses override them only when they need setup. The tooltip
 * color and info text use the defaults in IShopItem.
 */
using WelroRix.Singletons;
using WelroRix.Unity;
using ELLEDEX.GameConstants;
using ELLEDEX.Loca;
using ELLEDEX.PlayerProgression;
using System;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.Shop
{
    public abstract class GenericShopItem : ScriptableObject, IShopItem
    {
        #region FIELDS
        [SerializeField] Sprite m_icon;
        [SerializeField] string m_strName;
        [SerializeField] string m_strDescription;
        [SerializeField] LocalizedString m_localizedName;
        [SerializeField] LocalizedString m_localizedDescription;
        #endregion FIELDS


        #region METHODS
        /// <summary>
        /// Each implementation decides whether the purchase goes through; the shown subclasses
        /// invoke the callback only after the item's effect has been applied.
        /// </summary>
        public abstract void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entities.Entity _entity, Action _OnValidPurchaseCallback);

        public virtual void InitializeShopItem(ShopItemData _shopItemBase, Entities.Entity _entity, GameConstants.RandomSeedData _seedData)
        {

        }

        public virtual void OnShopOpened(ShopItemData _shopItemBase, Entities.Entity _entity)
        {

        }
        #endregion METHODS


        #region INTERFACE
        public Sprite GetShopItemIcon() => m_icon;

        public string strGetShopItemName()
        {
            if (m_localizedName.IsEmpty)
                return m_strName;

            return m_localizedName.GetLocalizedString();
        }

        public string strGetShopItemDescription()
        {
            if (m_localizedDescription.IsEmpty)
                return m_strDescription;

            return m_localizedDescription.GetLocalizedString();
        }

        public string strGetShopItemType()
        {
            return null; //empty for now
        }
        #endregion INTERFACE
    }
}
