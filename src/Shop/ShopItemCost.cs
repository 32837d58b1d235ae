/*
 * One price line of a shop item: a resource type and amount, or the player's whole holding of that
 * resource, optionally charged against that resource's container.
 */
using static ELLEDEX.PlayerProgression.PlayerResources;
using System;
using UnityEngine;

namespace ELLEDEX.Shop
{
    [Serializable]
    public class ShopItemCost
    {
        #region FIELDS
        public ResourceType m_eResourceType;
        [Tooltip("If true, costs the maximum amount possible, aka however much the player has.")]
        public bool m_bCostMaxAmount;
        public int m_iAmount;
        [Tooltip("If true, will deduct the specified amount of either max health or initial shield. When paying with shield health, shield health is also deducted.")]
        public bool m_bCostsContainer;
        #endregion FIELDS


        #region PROPERTIES
        /// <summary>
        /// True only for Health and ShieldHealth, the resource types that have a container.
        /// </summary>
        bool bShowCostsContainer => m_eResourceType == ResourceType.Health || m_eResourceType == ResourceType.ShieldHealth;
        #endregion PROPERTIES


        public ShopItemCost()
        {

        }

        /// <summary>
        /// Sets only the type and the amount; both flags stay false.
        /// </summary>
        public ShopItemCost(ResourceType _eResourceType, int _iAmount)
        {
            m_eResourceType = _eResourceType;
            m_iAmount = _iAmount;
        }
    }
}
