/*
 * Asset describing one shop: its categories, its title and optional open and close sound
 * overrides. It also holds runtime-only links to the shop's world object and to its
 * RuntimeShopAssortmentData. Categories are stored through Odin serialization, which can keep
 * derived category types such as PlayerSellArtifactShopCategory.
 */
using ELLEDEX.Audio;
using ELLEDEX.Loca;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.Shop
{
    [CreateAssetMenu(fileName = "ShopAssortment_", menuName = "Shop/Assortment")]
    public class ShopAssortment : SerializedScriptableObject
    {
        #region FIELDS
        [OdinSerialize] List<ShopCategory> m_liShopCategories = new List<ShopCategory>();

        [SerializeField] string m_strShopTitle;
        [SerializeField] LocalizedString m_localizedTitle;
        [SerializeField] AudioClipData m_openSfxOverride;
        [SerializeField] AudioClipData m_closeSfxOverride;

        /// <summary>
        /// Both runtime fields are not serialized, so they are never saved with the asset and stay
        /// null until runtime code assigns them.
        /// </summary>
        [System.NonSerialized, HideInInspector] public GameObject m_goShopObject;
        [System.NonSerialized] public RuntimeShopAssortmentData m_runtimeAssortmentData;
        #endregion FIELDS


        #region PROPERTIES
        public List<ShopCategory> liShopCategories => m_liShopCategories;
        public AudioClipData OpenSfxOverride => m_openSfxOverride;
        public AudioClipData CloseSfxOverride => m_closeSfxOverride;
        #endregion PROPERTIES


        #region METHODS
        public string strGetTitle()
        {
            // A missing or empty localized title falls back to the plain serialized title.
            if (m_localizedTitle == null || m_localizedTitle.IsEmpty)
                return m_strShopTitle;

            return m_localizedTitle.GetLocalizedString();
        }

        public bool bPlayerHasSoldArtifact()
        {
            // Reports false while no runtime data is attached.
            return m_runtimeAssortmentData != null
                && m_runtimeAssortmentData.m_bPlayerHasSoldArtifact;
        }
        #endregion METHODS
    }
}
