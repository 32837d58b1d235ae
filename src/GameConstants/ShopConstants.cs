using static ELLEDEX.PlayerProgression.PlayerResources;
using ELLEDEX.Shop;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = "ShopConstants", menuName = "GameConstants/Shop")]
    public class ShopConstants : ScriptableObject
    {
        /// <summary>
        /// Percentage value, so 50 means half price.
        /// </summary>
        [SerializeField]
        private int m_iSaleDiscountRateInPercent = 50;

        [SerializeField]
        private float m_fCloseDistance = 1.5f;                

        [SerializeField]
        private Color m_defaultTooltipColor;
        /// <summary>
        /// Used to tint item icons that can't be bought.
        /// </summary>
        [SerializeField, Tooltip("The color item icons are set to if they are sold out, unavailable etc.")]
        private Color m_cantBePurchasedColor;

        [SerializeField]
        private LocalizedString m_localizedSellArtifactTooltip;
        [SerializeField]
        private LocalizedString m_localizedArtifactSoldTooltip;

        /// <summary>
        /// The cost the player pays to sell an artifact, if we're charging them for this service. When it is set to 0, there won't be a charge when selling the artifact.
        /// </summary>
        [SerializeField]
        private ShopItemCost m_playerSellArtifactCost;

        /// <summary>
        /// The sprite that represents the person's health in the UI
        /// </summary>
        [SerializeField]
        private Sprite m_healhResourceSprite;
        /// <summary>
        /// The sprite that represents the person's experience in the UI
        /// </summary>
        [SerializeField]
        private Sprite m_experienceResourceSprite;
        /// <summary>
        /// The sprite that represents the person's gold in the UI
        /// </summary>
        [SerializeField]
        private Sprite m_currencyResourceSprite;
        /// <summary>
        /// The sprite that represents the person's credit in the UI
        /// </summary>
        [SerializeField]
        private Sprite m_creditResourceSprite;
        /// <summary>
        /// The sprite that represents the person's shield health in the UI
        /// </summary>
        [SerializeField]
        private Sprite m_shieldHealthResourceSprite;

        /// <summary>
        /// The icon that is used in place for a surprise shop item. Instead of being a potential ability, armor etc., its icon is a surprise.
        /// </summary>
        [SerializeField]
        private Sprite m_surpriseItemIcon;
        [SerializeField]
        private LocalizedString m_localizedSurpriseItemName, m_localizedSurpriseItemDescription;

        /// <summary>
        /// The icon that is used for locked item until their parent has been purchased.
        /// </summary>
        [SerializeField]
        private Sprite m_lockedItemIcon;
        /// <summary>
        /// Cost labels used for locked, free and sold-out items in place of a number.
        /// </summary>
        [SerializeField]
        private LocalizedString m_localizedLockedItemName, m_localizedLockedItemDescription, m_localizedLockedItemCostText, m_localizedFreeItemCostText, m_localizedSoldoutItemCostText;

        public int iSaleDiscountRateInPercent { get { return m_iSaleDiscountRateInPercent; } }
        public float fCloseDistance { get { return m_fCloseDistance; } }

        public Color DefaultTooltipColor { get { return m_defaultTooltipColor; } }
        public Color CantBePurchasedColor { get { return m_cantBePurchasedColor; } }

        internal ShopItemCost PlayerSellArtifactCost => m_playerSellArtifactCost;
        /// <summary>
        /// Each getter resolves the string in the currently active locale when it is read.
        /// </summary>
        public string strSellArtifactTooltip     => m_localizedSellArtifactTooltip.GetLocalizedString();
        public string strArtifactSoldTooltip     => m_localizedArtifactSoldTooltip.GetLocalizedString();
        
        public Sprite GetResourceSpriteByItemCost(ShopItemCost itemCost)
        {
            return GetResourceSprite(itemCost.m_eResourceType);
        }

        public Sprite GetResourceSprite(ResourceType _eResourceType)
        {
            switch (_eResourceType)
            {
                case ResourceType.Health:
                    return m_healhResourceSprite;
                case ResourceType.Experience:
                    return m_experienceResourceSprite;
                case ResourceType.Currency:
                    return m_currencyResourceSprite;
                case ResourceType.Credit:
                    return m_creditResourceSprite;
                case ResourceType.ShieldHealth:
                    return m_shieldHealthResourceSprite;
                default:
                    // Resource types without a sprite here return null, so callers must handle a
                    // missing icon.
                    return null;
            }
        }

        // Surprise item
        public Sprite SurpriseItemIcon => m_surpriseItemIcon;
        public string strSurpriseItemName => m_localizedSurpriseItemName.GetLocalizedString();
        public string strSurpriseItemDescription => m_localizedSurpriseItemDescription.GetLocalizedString();

        public Sprite LockedItemIcon => m_lockedItemIcon;
        public string strLockedItemName => m_localizedLockedItemName.GetLocalizedString();
        public string strLockedItemDescription => m_localizedLockedItemDescription.GetLocalizedString();
        public string strLockedItemCostText => m_localizedLockedItemCostText.GetLocalizedString();
        public string strFreeItemCostText => m_localizedFreeItemCostText.GetLocalizedString();
        public string strSoldoutItemCostText => m_localizedSoldoutItemCostText.GetLocalizedString();
    }
}
