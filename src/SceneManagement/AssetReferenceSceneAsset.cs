using System;
using UnityEngine.AddressableAssets;

namespace ELLEDEX.SceneManagement
{
    /// <summary>
    /// An addressable reference to a scene asset.
    /// </summary>
    [Serializable]
    public class AssetReferenceSceneAsset : AssetReference
    {
        public AssetReferenceSceneAsset(string _strGuid) : base(_strGuid) { }
    }
}
