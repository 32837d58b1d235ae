using System;
using UnityEngine;
using UnityEngine.Audio;

namespace ELLEDEX.Audio
{
    /// <summary>
    /// How a clip is played: the values copied onto the AudioSource that plays it.
    /// </summary>
    [Serializable]
    public class AudioClipSettings
    {
        [Range(0f, 1f)]
        public float m_fVolume = 1f;

        [Range(-3f, 3f)]
        public float m_fPitch = 1f;

        /// <summary>
        /// 0 plays the clip in 2D, 1 fully in 3D.
        /// </summary>
        [Range(0f, 1f)]
        public float m_fSpatialBlend = 0f;

        public AudioMixerGroup m_audioMixerGroup;

        public void Copy(AudioClipSettings _other)
        {
            m_fVolume = _other.m_fVolume;
            m_fPitch = _other.m_fPitch;
            m_fSpatialBlend = _other.m_fSpatialBlend;
            m_audioMixerGroup = _other.m_audioMixerGroup;
        }

        internal void ApplyTo(AudioSource _audioSource)
        {
            _audioSource.volume = m_fVolume;
            _audioSource.pitch = m_fPitch;
            _audioSource.spatialBlend = m_fSpatialBlend;
            _audioSource.outputAudioMixerGroup = m_audioMixerGroup;
        }
    }
}
