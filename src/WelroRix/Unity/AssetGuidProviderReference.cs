using System;
using UnityEngine;

namespace WelroRix.Unity
{
    /// <summary>
    /// Serialized reference to an asset by its GUID only, so the asset is not a hard dependency of
    /// the asset holding the reference.
    /// </summary>
    [Serializable]
    public class AssetGuidProviderReference<T> where T : class
    {
        [SerializeField] private string m_strGuid;

        public string strGuid => m_strGuid;
    }
}
