/*
 * Shop item asset whose purchase unlocks a progression milestone in the save data instead of
 * queueing a drop.
 */
using WelroRix.Singletons;
using WelroRix.Unity;
using ELLEDEX.DropFramework;
using ELLEDEX.PlayerProgression;
using System;

namespace ELLEDEX.Shop
{
    [UnityEngine.CreateAssetMenu(fileName = "MilestoneShopItem_MILESTONE", menuName = "Shop/GenericShopItems/Milestone")]
    public class MilestoneShopItem : GenericShopItem
    {
        [UnityEngine.SerializeField] ProgressionMilestoneBase_SO m_milestoneSO;

        public override void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entities.Entity _entity, Action _OnValidPurchaseCallback)
        {
            // With no milestone assigned, the purchase is ignored silently: nothing is unlocked
            // and the callback does not fire.
            if (m_milestoneSO == null)
                return;

            if (!ShopManager.Instance.bCanEntityPurchaseItem(_entity, _shopItemBase))
                return;

            ProgressionSaveData.bUnlockProgressionMilestone(m_milestoneSO);

            _OnValidPurchaseCallback?.Invoke();
        }
    }
}
