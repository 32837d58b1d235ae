// Stand-in for the Unity engine: the audio mixer (exposed parameters, groups, snapshots) as state.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> m_dictParameters = new Dictionary<string, float>();
		private readonly List<AudioMixerSnapshot> m_liSnapshots = new List<AudioMixerSnapshot>();

		/// <summary>The snapshot last transitioned to.</summary>
		public AudioMixerSnapshot activeSnapshot { get; internal set; }

		/// <summary>Sets an exposed parameter; every name counts as exposed headless.</summary>
		public bool SetFloat(string name, float value)
		{
			m_dictParameters[name] = value;
			return true;
		}

		/// <summary>False when the parameter was never set.</summary>
		public bool GetFloat(string name, out float value) { return m_dictParameters.TryGetValue(name, out value); }

		public bool ClearFloat(string name) { return m_dictParameters.Remove(name); }

		/// <summary>The snapshot of that name on this mixer, made on first use.</summary>
		public AudioMixerSnapshot FindSnapshot(string name)
		{
			foreach (AudioMixerSnapshot snapshot in m_liSnapshots)
			{
				if (snapshot.name == name) { return snapshot; }
			}
			AudioMixerSnapshot made = new AudioMixerSnapshot(this);
			made.name = name;
			m_liSnapshots.Add(made);
			return made;
		}

		/// <summary>Blends to the snapshots by weight; the heaviest one becomes the active snapshot.</summary>
		public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
		{
			AudioMixerSnapshot heaviest = null;
			float fMax = float.NegativeInfinity;
			for (int i = 0; i < snapshots.Length && i < weights.Length; i++)
			{
				if (weights[i] > fMax)
				{
					fMax = weights[i];
					heaviest = snapshots[i];
				}
			}
			if (heaviest != null) { activeSnapshot = heaviest; }
		}
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixerGroup(AudioMixer mixer) { audioMixer = mixer; }

		public AudioMixer audioMixer { get; private set; }
	}

	public class AudioMixerSnapshot : Object
	{
		public AudioMixerSnapshot(AudioMixer mixer) { audioMixer = mixer; }

		public AudioMixer audioMixer { get; private set; }

		/// <summary>Makes this the mixer's active snapshot (at once; the blend time is not simulated).</summary>
		public void TransitionTo(float timeToReach)
		{
			if (audioMixer != null) { audioMixer.activeSnapshot = this; }
		}
	}
}
