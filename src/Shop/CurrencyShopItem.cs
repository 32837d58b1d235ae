/*
 * A generic shop item that, once ShopManager approves the purchase, spawns one currency drop at
 * the current shop object's position and then reports a valid purchase.
 */
using WelroRix.Singletons;
using ELLEDEX.DropFramework;

using UnityEngine;
using UnityEngine.Assertions;

namespace ELLEDEX.Shop
{
    [CreateAssetMenu(fileName = "CurrencyShopItem", menuName = "Shop/GenericShopItems/Currency")]
    public class CurrencyShopItem : GenericShopItem
    {
        [SerializeField] private DropEntry m_currencyDropEntry;

        public override void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, ELLEDEX.Entities.Entity _entity, System.Action _OnValidPurchaseCallback)
        {
            if (!ShopManager.Instance.bCanEntityPurchaseItem(_entity, _shopItemBase))
            {
                // Without approval nothing is dropped and the callback is not invoked.
                return;
            }
            
            // Needs a current assortment with a shop object, because the drop spawns at that
            // object's position.
            MonoBehaviourSingleton<DropManager>.Instance.SpawnSingleDrop(m_currencyDropEntry, ShopManager.Instance.CurrentAssortmentInstance.m_goShopObject.transform.position, null);

            _OnValidPurchaseCallback?.Invoke();
        }
    }
}
