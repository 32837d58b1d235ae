using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using WelroRix.Singletons;

namespace ELLEDEX.Audio
{
    /// <summary>
    /// Owns the music and ambience groups and the mixer snapshots that triggers ask for. The
    /// snapshot added last is in force; removing it returns to the one before, or to the default.
    /// </summary>
    public class AudioManager : MonoBehaviourSingleton<AudioManager>
    {
        [SerializeField]
        private AudioConstants m_audioConstants;

        [SerializeField]
        private AudioMixerSnapshot m_defaultSnapshot;

        [SerializeField, Min(0f)]
        private float m_fSnapshotTransitionTime = 0.5f;

        private AudioGroupManager m_audioGroupManager;
        private readonly List<AudioMixerSnapshot> m_liActiveSnapshots = new List<AudioMixerSnapshot>();

        public AudioConstants AudioConstants => m_audioConstants;

        public AudioGroupManager AudioGroupManager
        {
            get
            {
                if (m_audioGroupManager == null)
                {
                    m_audioGroupManager = new AudioGroupManager(transform);
                }
                return m_audioGroupManager;
            }
        }

        private AudioMixerSnapshot ActiveSnapshot => m_liActiveSnapshots.Count > 0 ? m_liActiveSnapshots[m_liActiveSnapshots.Count - 1] : m_defaultSnapshot;

        public void AddActiveAudioSnapshot(AudioMixerSnapshot _snapshot)
        {
            if (_snapshot == null)
            {
                return;
            }

            m_liActiveSnapshots.Add(_snapshot);
            _snapshot.TransitionTo(m_fSnapshotTransitionTime);
        }

        public void RemoveActiveAudioSnapshot(AudioMixerSnapshot _snapshot)
        {
            int iIndex = m_liActiveSnapshots.LastIndexOf(_snapshot);
            if (iIndex < 0)
            {
                return;
            }

            bool bWasActive = iIndex == m_liActiveSnapshots.Count - 1;
            m_liActiveSnapshots.RemoveAt(iIndex);

            // Only removing the snapshot in force changes what is heard.
            if (bWasActive && ActiveSnapshot != null)
            {
                ActiveSnapshot.TransitionTo(m_fSnapshotTransitionTime);
            }
        }

        private void Update()
        {
            m_audioGroupManager?.Update(Time.unscaledDeltaTime);
        }
    }
}
