using System;
using UnityEngine;

namespace ELLEDEX.Audio
{
    /// <summary>
    /// Clips that share one set of settings, of which one is picked at random per play (e.g.
    /// footsteps).
    /// </summary>
    [Serializable]
    public class AudioClipDataList
    {
        public AudioClip[] m_arAudioClips = new AudioClip[0];

        public AudioClipSettings m_settings = new AudioClipSettings();

        [NonSerialized]
        private int m_iLastClipIndex = -1;

        /// <summary>
        /// Returns null for an empty list. With _bAvoidRepeat the clip picked last time is not
        /// picked again, unless it is the only one.
        /// </summary>
        public AudioClip GetRandomClip(bool _bAvoidRepeat)
        {
            if (m_arAudioClips == null || m_arAudioClips.Length == 0)
            {
                return null;
            }

            int iIndex;
            if (_bAvoidRepeat && m_arAudioClips.Length > 1 && m_iLastClipIndex >= 0 && m_iLastClipIndex < m_arAudioClips.Length)
            {
                // Picks among the others by skipping over the last index.
                iIndex = UnityEngine.Random.Range(0, m_arAudioClips.Length - 1);
                if (iIndex >= m_iLastClipIndex)
                {
                    iIndex++;
                }
            }
            else
            {
                iIndex = UnityEngine.Random.Range(0, m_arAudioClips.Length);
            }

            m_iLastClipIndex = iIndex;
            return m_arAudioClips[iIndex];
        }
    }
}
