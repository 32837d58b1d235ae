using UnityEngine;

namespace ELLEDEX.Audio
{
    /// <summary>
    /// Clips an audio zone group plays in order or shuffled, e.g. the music of an area.
    /// </summary>
    [CreateAssetMenu(fileName = "AudioPlaylist_", menuName = "Audio/Playlist")]
    public class AudioPlaylist : ScriptableObject
    {
        [SerializeField]
        private AudioClip[] m_arAudioClips = new AudioClip[0];

        [SerializeField, Range(0f, 1f)]
        private float m_fVolume = 1f;

        public int iClipCount => m_arAudioClips == null ? 0 : m_arAudioClips.Length;

        public float fVolume => m_fVolume;

        public AudioClip GetClip(int _iIndex)
        {
            return m_arAudioClips[_iIndex];
        }
    }
}
