using System;
using UnityEngine;

namespace ELLEDEX.Audio
{
    /// <summary>
    /// A clip together with the settings it is played with.
    /// </summary>
    [Serializable]
    public class AudioClipData
    {
        public AudioClip m_audioClip;

        public AudioClipSettings m_settings = new AudioClipSettings();
    }
}
