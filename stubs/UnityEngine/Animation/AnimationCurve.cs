// Stand-in for the Unity engine: AnimationCurve and Keyframe, evaluated as the engine does (cubic Hermite between keys).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		[SerializeField] private float m_Time;
		[SerializeField] private float m_Value;
		[SerializeField] private float m_InTangent;
		[SerializeField] private float m_OutTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = inTangent;
			m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	/// <summary>Keys sorted by time; outside the keys the curve holds the first or last value.</summary>
	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] private Keyframe[] m_arKeys;

		public AnimationCurve() { m_arKeys = new Keyframe[0]; }

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_arKeys.Clone(); }
			set
			{
				m_arKeys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
				Array.Sort(m_arKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return m_arKeys.Length; } }

		public Keyframe this[int index] { get { return m_arKeys[index]; } }

		/// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		/// <summary>
		/// Value at the time: the neighbouring keys joined by a cubic Hermite spline with their tangents
		/// (slope per unit of time); an infinite tangent on either side holds the left key's value (a step).
		/// </summary>
		public float Evaluate(float time)
		{
			int iCount = m_arKeys.Length;
			if (iCount == 0) { return 0f; }
			if (time <= m_arKeys[0].time) { return m_arKeys[0].value; }
			if (time >= m_arKeys[iCount - 1].time) { return m_arKeys[iCount - 1].value; }

			int i = 1;
			while (m_arKeys[i].time < time) { i++; }
			Keyframe k0 = m_arKeys[i - 1];
			Keyframe k1 = m_arKeys[i];

			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) { return k0.value; }

			float dt = k1.time - k0.time;
			if (dt <= 0f) { return k1.value; }
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}
	}
}
