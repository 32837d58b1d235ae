/*
 * A generic shop item that grants Credit. It first asks ShopManager whether the entity may buy the
 * item. It then picks a credit amount, adds it to the player's Credit resource and reports a valid
 * purchase through the callback.
 */
using WelroRix.Singletons;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.PlayerProgression;

using UnityEngine;
using UnityEngine.Assertions;

namespace ELLEDEX.Shop
{
    [CreateAssetMenu(fileName = "CreditShopItem", menuName = "Shop/GenericShopItems/Credit")]
    public class CreditShopItem : GenericShopItem
    {
        [SerializeField] private int m_iCreditAmount;
        [Tooltip("If true, gives as much Credit as it costs resources")]
        [SerializeField] private bool m_bCopyCostAmount;
        public override void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, ELLEDEX.Entities.Entity _entity, System.Action _OnValidPurchaseCallback)
        {
            // An unaffordable purchase returns without granting anything or invoking the callback.
            if (!ShopManager.Instance.bCanEntityPurchaseItem(_entity, _shopItemBase))
            {
                return;
            }

            int iCreditAmount = m_iCreditAmount;
            
            // When the first cost is flagged m_bCostMaxAmount, that cost's amount is granted
            // instead of the fixed amount. For example, a first cost of 50 with the flag set
            // grants 50 Credit even if m_iCreditAmount is 20. With no costs, the fixed amount
            // applies.
            if (_shopItemBase.liItemCosts.Count > 0 && _shopItemBase.liItemCosts[0].m_bCostMaxAmount)
            {
                iCreditAmount = _shopItemBase.liItemCosts[0].m_iAmount;
            }
            
            PlayerEntityController.ModifyResource(PlayerResources.ResourceType.Credit, iCreditAmount);
            
            _OnValidPurchaseCallback?.Invoke();
        }
    }

}
