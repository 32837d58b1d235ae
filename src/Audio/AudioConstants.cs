using UnityEngine;

namespace ELLEDEX.Audio
{
    [CreateAssetMenu(fileName = "AudioConstants", menuName = "GameConstants/Audio/AudioConstants")]
    public class AudioConstants : ScriptableObject
    {
        /// <summary>
        /// Volume factor for sounds of entities whose renderers are not visible.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float m_fInvisibleVolumeMultiplier = 0.1f;

        /// <summary>
        /// Volume factor for the idle sounds of companions.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float m_fIdleCompanionVolumeMultiplier = 0.5f;

        public float fInvisibleVolumeMultiplier => m_fInvisibleVolumeMultiplier;

        public float fIdleCompanionVolumeMultiplier => m_fIdleCompanionVolumeMultiplier;
    }
}
