/*
 * Display-only asset with an icon, a name and a description, and no purchase behaviour;
 * ShopItemEntry references it as the display data for a surprise item.
 */
using ELLEDEX.Loca;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.Shop
{
    [CreateAssetMenu(fileName = "ItemDisplayData", menuName = "Shop/ItemDisplayData")]
    public class ItemDisplayData : ScriptableObject
    {
        #region FIELDS
        [SerializeField] Sprite m_icon;
        [SerializeField] LocalizedString m_localizedName;
        [SerializeField] LocalizedString m_localizedDescription;
        #endregion FIELDS


        #region PROPERTIES
        public Sprite Icon => m_icon;


        public string strName
        {
            get
            {
                // Without a localized name, the asset's own Unity object name is shown instead.
                if (m_localizedName.IsEmpty)
                    return name;

                return m_localizedName.GetLocalizedString();
            }
        }

        public string strDescription
        {
            get
            {
                // Unlike the name, an empty description falls back to the fixed text
                // "DESCRIPTION".
                if (m_localizedDescription.IsEmpty)
                    return "DESCRIPTION";

                return m_localizedDescription.GetLocalizedString();
            }
        }
        #endregion PROPERTIES
    }
}
