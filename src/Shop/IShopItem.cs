using ELLEDEX.GameConstants;
using ELLEDEX.Loca;
using UnityEngine;

namespace ELLEDEX.Shop
{
    /// <summary>
    ///  Interface for shop items.
    /// </summary>
    public interface IShopItem
    {
        #region INTERFACE
        /// <summary>
        /// Is called once a shop gets opened from the object which represents the shop in the world. Intended for checking if the ShopItem's data conditions are met.
        /// </summary>
        /// <param name="_shopItemBase"></param>
        /// <param name="_entity"></param>
        void InitializeShopItem(ShopItemData _shopItemBase, Entities.Entity _entity, GameConstants.RandomSeedData _seedData);

        /// <summary>
        /// Called on every shop opening, unlike initialization, so per-visit state belongs here.
        /// </summary>
        void OnShopOpened(ShopItemData _shopItemBase, Entities.Entity _entity);

        /// <summary>
        /// The callback signals a valid purchase; implementations that reject the purchase must not
        /// invoke it.
        /// </summary>
        void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entities.Entity _entity, System.Action _OnValidPurchaseCallback);

        string strGetShopItemName();

        Sprite GetShopItemIcon();

        string strGetShopItemType();

        string strGetShopItemDescription();

        /// <summary>
        /// Default implementation so most shop items need not choose a tooltip color.
        /// </summary>
        Color GetShopItemTooltipColor() => GameConstants.GameConstants.Instance.ShopConstants.DefaultTooltipColor;

        /// <summary>
        /// Null means no extra info text is shown.
        /// </summary>
        string strInfoText() => null;

        #endregion INTERFACE
    }
}
