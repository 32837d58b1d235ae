/*
 * Holds how a 3D sound fades with distance and copies those three values onto an AudioSource
 * through ApplyTo.
 */
using System;
using UnityEngine;

namespace ELLEDEX.Audio
{
    /// <summary>
    /// How a 3D sound fades with distance from the listener.
    /// </summary>
    [Serializable]
    public class Audio3DSettings
    {
        public AudioRolloffMode m_eRolloffMode = AudioRolloffMode.Logarithmic;

        /// <summary>
        /// Min(0f) clamps only values edited in the inspector; ApplyTo passes them on unchanged.
        /// </summary>
        [Min(0f)]
        public float m_fMinDistance = 1f;

        [Min(0f)]
        public float m_fMaxDistance = 500f;

        internal void ApplyTo(AudioSource _audioSource)
        {
            _audioSource.rolloffMode = m_eRolloffMode;
            _audioSource.minDistance = m_fMinDistance;
            _audioSource.maxDistance = m_fMaxDistance;
        }
    }
}
