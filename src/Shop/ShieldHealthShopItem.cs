/*
 * Shop item asset that queues its configured shield health drop once ShopManager allows the entity
 * to buy it, then invokes the purchase callback.
 */
using WelroRix.Singletons;
using WelroRix.Unity;
using ELLEDEX.DropFramework;
using System;

namespace ELLEDEX.Shop
{
    [UnityEngine.CreateAssetMenu(fileName = "ShieldHealthShopItem", menuName = "Shop/GenericShopItems/ShieldHealth")]
    public class ShieldHealthShopItem : GenericShopItem
    {
        [UnityEngine.SerializeField] DropEntry m_shieldHealthDropEntry;

        public override void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entities.Entity _entity, Action _OnValidPurchaseCallback)
        {
            // On refusal, neither the drop nor the callback happens.
            if (!ShopManager.Instance.bCanEntityPurchaseItem(_entity, _shopItemBase))
                return;

            ShopManager.QueueShopDrop(m_shieldHealthDropEntry);

            _OnValidPurchaseCallback?.Invoke();
        }
    }
}
