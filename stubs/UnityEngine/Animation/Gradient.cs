// Stand-in for the Unity engine: Gradient, colour and alpha keys evaluated as the engine does.
using System;

namespace UnityEngine
{
	public enum GradientMode
	{
		Blend = 0,
		Fixed = 1,
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	/// <summary>Starts white and opaque; colour and alpha are interpolated over their own keys.</summary>
	[Serializable]
	public class Gradient
	{
		[SerializeField] private GradientColorKey[] m_arColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		[SerializeField] private GradientAlphaKey[] m_arAlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientMode mode { get; set; }

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_arColorKeys.Clone(); }
			set
			{
				m_arColorKeys = (GradientColorKey[])value.Clone();
				Array.Sort(m_arColorKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_arAlphaKeys.Clone(); }
			set
			{
				m_arAlphaKeys = (GradientAlphaKey[])value.Clone();
				Array.Sort(m_arAlphaKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		public Color Evaluate(float time)
		{
			Color c = EvaluateColor(time);
			c.a = EvaluateAlpha(time);
			return c;
		}

		private Color EvaluateColor(float time)
		{
			GradientColorKey[] ar = m_arColorKeys;
			if (ar.Length == 0) { return Color.white; }
			if (time <= ar[0].time) { return ar[0].color; }
			for (int i = 1; i < ar.Length; i++)
			{
				if (time <= ar[i].time)
				{
					if (mode == GradientMode.Fixed) { return ar[i].color; }
					float dt = ar[i].time - ar[i - 1].time;
					float t = dt > 0f ? (time - ar[i - 1].time) / dt : 1f;
					return Color.LerpUnclamped(ar[i - 1].color, ar[i].color, t);
				}
			}
			return ar[ar.Length - 1].color;
		}

		private float EvaluateAlpha(float time)
		{
			GradientAlphaKey[] ar = m_arAlphaKeys;
			if (ar.Length == 0) { return 1f; }
			if (time <= ar[0].time) { return ar[0].alpha; }
			for (int i = 1; i < ar.Length; i++)
			{
				if (time <= ar[i].time)
				{
					if (mode == GradientMode.Fixed) { return ar[i].alpha; }
					float dt = ar[i].time - ar[i - 1].time;
					float t = dt > 0f ? (time - ar[i - 1].time) / dt : 1f;
					return ar[i - 1].alpha + (ar[i].alpha - ar[i - 1].alpha) * t;
				}
			}
			return ar[ar.Length - 1].alpha;
		}
	}
}
