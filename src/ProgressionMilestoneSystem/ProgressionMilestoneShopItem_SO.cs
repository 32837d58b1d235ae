/*
 * Lets a progression milestone asset act as a shop item by forwarding its name, description and
 * icon from the milestone base. Buying it unlocks the milestone in the progression save data and
 * then reports a valid purchase. The initialize and shop-opened hooks do nothing, and the item
 * type is null.
 */
using ELLEDEX.Shop;
using ELLEDEX.Entities;
using ELLEDEX.GameConstants;
using ELLEDEX.PlayerProgression;

using UnityEngine;

namespace ELLEDEX.ProgressionMilestoneSystem
{
    [CreateAssetMenu(fileName = "ProgressionMilestoneShopItem_", menuName = "ProgressionMilestones/ShopItem")]
    public class ProgressionMilestoneShopItem_SO : ProgressionMilestoneBase_SO, IShopItem
    {
        public string strGetShopItemName()
        {
            return strGetName();
        }

        public string strGetShopItemDescription()
        {
            return strGetDescription();
        }

        public Sprite GetShopItemIcon()
        {
            // Returns the icon field from the milestone base directly, not through a localized
            // accessor.
            return m_imgIcon;
        }

        public void InitializeShopItem(ShopItemData _shopItemBase, Entity _entity, RandomSeedData _seedData)
        {
            // Nothing to initialize, the progression milestone has no level up behaviours
        }

        /// <summary>
        /// Unlike the generic shop items, this does not check ShopManager for affordability first.
        /// </summary>
        public void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entity _entity, System.Action _OnValidPurchaseCallback)
        {
            // The unlock call's bool result is ignored, and the callback runs either way.
            ProgressionSaveData.bUnlockProgressionMilestone(this);
            _OnValidPurchaseCallback?.Invoke();
        }

        public void OnShopOpened(ShopItemData _shopItemBase, Entity _entity)
        {
            // Nothing to reset, the progression milestone has no level up behaviours
        }

        public string strGetShopItemType()
        {
            // A null type string; callers receive no category label for this item.
            return null;
        }
    }
}
