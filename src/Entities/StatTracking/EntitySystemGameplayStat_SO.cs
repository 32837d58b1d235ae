/*
 * A ScriptableObject gameplay stat, created from the StatTracking asset menu, that adds an
 * Addressables asset reference set in the Inspector and exposed read-only through AssetReference.
 */
using ELLEDEX.StatTrackingSystem;
using UnityEngine;

namespace ELLEDEX.Entities.StatTracking
{
    [CreateAssetMenu(fileName = c_strAssetNameOnCreation, menuName = "StatTracking/Entity System Gameplay Stat")]
    public class EntitySystemGameplayStat_SO : GameplayStat_SO
    {
        [SerializeField] UnityEngine.AddressableAssets.AssetReference m_assetReference;

        public UnityEngine.AddressableAssets.AssetReference AssetReference
        {
            get
            {
                return m_assetReference;
            }
        }

        public const string c_strAssetNamePrefix = "EntitySystemGameplayStat";
        /// <summary>
        /// Default file name for assets made through the create menu; the class attribute reads
        /// this constant.
        /// </summary>
        public const string c_strAssetNameOnCreation = c_strAssetNamePrefix + "_NAME";
    }
}
