/*
 * Shop item asset that queues its configured health drop once ShopManager allows the entity to buy
 * it, then reports the valid purchase.
 */
using WelroRix.Singletons;
using WelroRix.Unity;
using ELLEDEX.DropFramework;
using System;

namespace ELLEDEX.Shop
{
    [UnityEngine.CreateAssetMenu(fileName = "HealthShopItem", menuName = "Shop/GenericShopItems/Health")]
    public class HealthShopItem : GenericShopItem
    {
        [UnityEngine.SerializeField] DropEntry m_healthDropEntry;

        public override void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entities.Entity _entity, Action _OnValidPurchaseCallback)
        {
            // A refused purchase returns before the drop is queued, so the callback is not
            // invoked.
            if (!ShopManager.Instance.bCanEntityPurchaseItem(_entity, _shopItemBase))
                return;

            ShopManager.QueueShopDrop(m_healthDropEntry);

            _OnValidPurchaseCallback?.Invoke();
        }
    }
}
