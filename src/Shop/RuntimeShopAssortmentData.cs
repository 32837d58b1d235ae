/*
 * Runtime state for one shop: where drops are anchored, whether the player has already sold an
 * artifact, and how many units of each limited item remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Shop
{
    [Serializable]
    public class RuntimeShopAssortmentData : IDisposable
    {
        #region FIELDS
        public bool m_bPlayerHasSoldArtifact;
        public Transform m_tDropAnchor;
        /// <summary>
        /// Keys are ShopItemData references, because that class does not override equality, so each
        /// copy made from a pool keeps its own count.
        /// </summary>
        Dictionary<ShopItemData, int> m_dictLimitedAmountItems;
        #endregion FIELDS


        #region METHODS
        public void Dispose()
        {
            m_tDropAnchor = null;
            m_dictLimitedAmountItems = null;
        }

        public int iGetLimitedItemAmountLeft(ShopItemData _shopItem)
        {
            if (m_dictLimitedAmountItems == null)
                m_dictLimitedAmountItems = new Dictionary<ShopItemData, int>();

            // The first query stores the item's configured limit, for example 3, and later queries
            // return the stored, decremented value.
            if (!m_dictLimitedAmountItems.TryGetValue(_shopItem, out int iAmount))
            {
                iAmount = _shopItem.iLimitPurchaseAmount;
                m_dictLimitedAmountItems[_shopItem] = iAmount;
            }

            return iAmount;
        }

        public void OnLimitedItemPurchased(ShopItemData _shopItem)
        {
            // Items that were never queried have no entry, so a purchase made before any query is
            // not counted.
            if (m_dictLimitedAmountItems == null || !m_dictLimitedAmountItems.TryGetValue(_shopItem, out int iAmount))
            {
                return;
            }

            iAmount--;
            m_dictLimitedAmountItems[_shopItem] = iAmount;
        }
        #endregion METHODS
    }
}
