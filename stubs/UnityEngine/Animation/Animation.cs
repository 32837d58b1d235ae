// Stand-in for the Unity engine: the legacy Animation component and AnimationClip, as state (which clip plays, until when).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		/// <summary>Length in seconds; the engine reads it from the asset, headless it is set by whoever makes the clip.</summary>
		public float length { get; set; }
	}

	public class Animation : Behaviour
	{
		private readonly Dictionary<string, AnimationClip> m_dictClips = new Dictionary<string, AnimationClip>();
		private AnimationClip m_playingClip;
		private float m_fPlayStartTime;

		/// <summary>The default clip, played by Play().</summary>
		public AnimationClip clip { get; set; }

		/// <summary>True from Play until the played clip's length has passed, or until Stop.</summary>
		public bool isPlaying
		{
			get { return m_playingClip != null && Time.time - m_fPlayStartTime < m_playingClip.length; }
		}

		public bool Play()
		{
			if (clip == null) { return false; }
			m_playingClip = clip;
			m_fPlayStartTime = Time.time;
			return true;
		}

		public bool Play(string animation)
		{
			AnimationClip named;
			if (!m_dictClips.TryGetValue(animation, out named)) { return false; }
			m_playingClip = named;
			m_fPlayStartTime = Time.time;
			return true;
		}

		public void Stop() { m_playingClip = null; }

		public void AddClip(AnimationClip clip, string newName) { m_dictClips[newName] = clip; }

		public void RemoveClip(AnimationClip clip)
		{
			List<string> liNames = new List<string>();
			foreach (KeyValuePair<string, AnimationClip> pair in m_dictClips)
			{
				if (pair.Value == clip) { liNames.Add(pair.Key); }
			}
			foreach (string strName in liNames) { m_dictClips.Remove(strName); }
			if (m_playingClip == clip) { m_playingClip = null; }
		}

		public void RemoveClip(string clipName)
		{
			AnimationClip named;
			if (m_dictClips.TryGetValue(clipName, out named)) { RemoveClip(named); }
		}
	}
}
