/*
 * Holds localized name, description and sub-description strings plus an icon sprite for showing
 * something in UI. UIDisplayDataAssetReference is a typed Addressables reference, so such an asset
 * can be referenced by GUID and loaded on demand instead of being linked directly.
 */
namespace WelroRix.Unity
{
    using System;
    using ELLEDEX.Loca;
    using UnityEngine;
    using OdinInspector;
    using UnityEngine.AddressableAssets;

    [Serializable]
    public class UIDisplayDataAssetReference : AssetReferenceT<UIDisplayDataContainer_SO>
    {
        /// <summary>
        /// Passes the asset GUID to the base Addressables reference, which resolves it to a
        /// UIDisplayDataContainer_SO.
        /// </summary>
        public UIDisplayDataAssetReference(string guid) : base(guid) { }
    }

    [CreateAssetMenu(fileName = "UIDisplayData_TYPE_NAME")]
    public class UIDisplayDataContainer_SO : ScriptableObject
    {
        [SerializeField]
        private CustomLocalizedString m_name;
        [SerializeField]
        private CustomLocalizedString m_description;
        [SerializeField]
        private CustomLocalizedString m_subDescription;
        [SerializeField, IconPreviewField]
        private Sprite m_icon;

        /// <summary>
        /// Read-only accessors; the values are set only in the inspector, through the serialized
        /// fields.
        /// </summary>
        public CustomLocalizedString Name => m_name;
        public CustomLocalizedString Description => m_description;
        public CustomLocalizedString SubDescription => m_subDescription;
        public Sprite Icon => m_icon;
    }
}
