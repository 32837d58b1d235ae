/*
 * Asset listing ShopItemData candidates; ShopItemEntry copies one at random from this list when it
 * picks from a pool.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Shop
{
    [CreateAssetMenu(fileName = "ShopItemPool_", menuName = "Shop/ItemPool")]
    public class ShopItemPool : SerializedScriptableObject
    {
        [OdinSerialize] List<ShopItemData> m_liShopItems = new List<ShopItemData>();

        public List<ShopItemData> liShopItems => m_liShopItems;
    }
}
