using System;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.Loca
{
    /// <summary>
    /// A localised text entry that reads as an empty string while no entry is set.
    /// </summary>
    [Serializable]
    public class CustomLocalizedString
    {
        [SerializeField]
        private LocalizedString m_localizedString = new LocalizedString();

        public LocalizedString LocalizedString => m_localizedString;

        public string strGetLocalizedText()
        {
            if (m_localizedString == null || m_localizedString.IsEmpty)
            {
                return string.Empty;
            }

            return m_localizedString.GetLocalizedString();
        }
    }
}
