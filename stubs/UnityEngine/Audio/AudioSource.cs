// Stand-in for the Unity engine: AudioClip and AudioSource as state - what plays and until when; no sound is made.
using UnityEngine.Audio;

namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
		Custom = 2,
	}

	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public int channels { get; private set; }

		/// <summary>Length in seconds, from the sample count and frequency.</summary>
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		/// <summary>A clip of lengthSamples samples per channel at frequency Hz (the stream flag is ignored headless).</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.samples = lengthSamples;
			clip.channels = channels;
			clip.frequency = frequency;
			return clip;
		}
	}

	/// <summary>
	/// Plays on unscaled time, as the engine's audio does (it is not slowed by Time.timeScale): a clip plays from Play
	/// until its length divided by the pitch has passed, unless it loops, and until Stop.
	/// </summary>
	public class AudioSource : Behaviour
	{
		private bool m_bPlaying;
		private bool m_bPaused;
		private float m_fStartTime;
		private float m_fPausedAt;
		private float m_fOneShotEndTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		private static float Now { get { return Time.unscaledTime; } }

		/// <summary>Seconds of the clip played so far, in clip time (pitch applied).</summary>
		private float Elapsed { get { return ((m_bPaused ? m_fPausedAt : Now) - m_fStartTime) * pitch; } }

		private bool ClipPlaying
		{
			get
			{
				if (!m_bPlaying || clip == null) { return false; }
				if (!loop && Elapsed >= clip.length) { m_bPlaying = false; }
				return m_bPlaying;
			}
		}

		public bool isPlaying { get { return (ClipPlaying && !m_bPaused) || Now < m_fOneShotEndTime; } }

		/// <summary>Playback position in seconds within the clip.</summary>
		public float time
		{
			get
			{
				if (!ClipPlaying) { return 0f; }
				float fElapsed = Mathf.Max(0f, Elapsed);
				return loop && clip.length > 0f ? fElapsed % clip.length : fElapsed;
			}
			set
			{
				float fNow = m_bPaused ? m_fPausedAt : Now;
				m_fStartTime = fNow - value / (pitch != 0f ? pitch : 1f);
			}
		}

		public void Play()
		{
			if (clip == null) { return; }
			m_bPlaying = true;
			m_bPaused = false;
			m_fStartTime = Now;
		}

		/// <summary>Plays after the delay; the source counts as playing from the call.</summary>
		public void PlayDelayed(float delay)
		{
			Play();
			m_fStartTime += delay;
		}

		public void Stop()
		{
			m_bPlaying = false;
			m_bPaused = false;
			m_fOneShotEndTime = 0f;
		}

		public void Pause()
		{
			if (!ClipPlaying || m_bPaused) { return; }
			m_bPaused = true;
			m_fPausedAt = Now;
		}

		public void UnPause()
		{
			if (!m_bPaused) { return; }
			m_fStartTime += Now - m_fPausedAt;
			m_bPaused = false;
		}

		/// <summary>Plays the clip over whatever plays; the source counts as playing until it has finished.</summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			if (clip == null) { return; }
			float fEnd = Now + clip.length / (pitch != 0f ? Mathf.Abs(pitch) : 1f);
			m_fOneShotEndTime = Mathf.Max(m_fOneShotEndTime, fEnd);
		}
	}
}
