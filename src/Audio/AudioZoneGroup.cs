using UnityEngine;
using UnityEngine.Audio;

namespace ELLEDEX.Audio
{
    /// <summary>
    /// A channel that plays one playlist at a time (e.g. music or ambience); starting another
    /// playlist in the same group fades out the one playing.
    /// </summary>
    [CreateAssetMenu(fileName = "AudioZoneGroup_", menuName = "Audio/Zone Group")]
    public class AudioZoneGroup : ScriptableObject
    {
        [SerializeField]
        private AudioMixerGroup m_outputMixerGroup;

        [SerializeField, Min(0f)]
        private float m_fFadeInDuration = 1f;

        [SerializeField, Min(0f)]
        private float m_fFadeOutDuration = 1f;

        public AudioMixerGroup OutputMixerGroup => m_outputMixerGroup;

        public float fFadeInDuration => m_fFadeInDuration;

        public float fFadeOutDuration => m_fFadeOutDuration;
    }
}
