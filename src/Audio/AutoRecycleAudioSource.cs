using LB_ObjectPooling;
using LB_ObjectPooling.Unity;
using UnityEngine;

namespace ELLEDEX.Audio
{
    /// <summary>
    /// A pooled audio source that returns itself to its pool once it has played and fallen silent,
    /// or at once when StopPlaying is called. Looping sources play until stopped.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class AutoRecycleAudioSource : MonoBehaviour, IObjectPoolable
    {
        private AudioSource m_audioSource;
        private bool m_bWasPlaying;

        public AudioSource AudioSource
        {
            get
            {
                if (m_audioSource == null)
                {
                    m_audioSource = GetComponent<AudioSource>();
                }
                return m_audioSource;
            }
        }

        /// <summary>
        /// Stops the sound and returns the source to its pool; a source of no pool is destroyed.
        /// </summary>
        public void StopPlaying()
        {
            AudioSource.Stop();
            m_bWasPlaying = false;
            UnityObjectPooler.Recycle(this);
        }

        private void Update()
        {
            bool bPlaying = AudioSource.isPlaying;
            if (m_bWasPlaying && !bPlaying)
            {
                StopPlaying();
                return;
            }
            m_bWasPlaying = bPlaying;
        }

        public void OnBeforeSpawn()
        {
            m_bWasPlaying = false;
        }

        public void OnBeforeRecycle()
        {
            m_bWasPlaying = false;
            AudioSource.Stop();
        }

        public void OnPoolCulled()
        {
        }
    }
}
