/*
 * Closes the shop on purchase, locks input for all players and requests a switch to the configured
 * daytime. Input is restored only when the lighting scene change calls back. The purchase callback
 * fires right away, before the daytime change completes.
 */
using WelroRix.Singletons;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Environment;
using ELLEDEX.InputUtils;
using ELLEDEX.Shop;
using System;
using UnityEngine;

namespace ELLEDEX.Entities
{
    [CreateAssetMenu(fileName = "DaytimeShopItem", menuName = "Shop/GenericShopItems/Daytime")]
    public class DaytimeShopItem : GenericShopItem
    {
        [ SerializeField]
        DaytimeManager.Daytime m_eDaytime;

        public override void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entity _entity, Action _OnValidPurchaseCallback)
        {
            ShopManager.Instance.RequestShopClose();
            // This push is paired with the pop in OnLightingSceneChanged, so players keep no
            // controller mapping until the lighting change reports back.
            MonoBehaviourSingleton<EntityPossessionManager>.Instance.PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet.None, false, false);
            DaytimeManager.RequestDaytimeChange(m_eDaytime, OnLightingSceneChanged, true);
            _OnValidPurchaseCallback?.Invoke();
        }

        void OnLightingSceneChanged()
        {
            MonoBehaviourSingleton<EntityPossessionManager>.Instance.PopControllerMapRuleSetAllPlayers(ControllerMapRuleSet.None);
        }
    }
}
