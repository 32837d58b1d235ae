// Stand-in for the Unity engine: ParticleSystem as state - playing from Play until its duration and particle lifetime have passed (unless looping) or it is stopped; no particles are simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1,
	}

	public enum ParticleSystemStopAction
	{
		None = 0,
		Disable = 1,
		Destroy = 2,
		Callback = 3,
	}

	public class ParticleSystem : Component
	{
		/// <summary>A curve or constant; only the constant (or its upper bound) is used headless.</summary>
		[Serializable]
		public struct MinMaxCurve
		{
			public float constant;
			public float constantMax;

			public MinMaxCurve(float constant) { this.constant = constant; constantMax = constant; }

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		/// <summary>View onto the system's main settings, as the engine's modules are.</summary>
		public struct MainModule
		{
			private readonly ParticleSystem m_system;

			internal MainModule(ParticleSystem _system) { m_system = _system; }

			public float duration { get { return m_system.m_fDuration; } set { m_system.m_fDuration = value; } }
			public bool loop { get { return m_system.m_bLoop; } set { m_system.m_bLoop = value; } }
			public bool playOnAwake { get { return m_system.m_bPlayOnAwake; } set { m_system.m_bPlayOnAwake = value; } }
			public MinMaxCurve startLifetime { get { return m_system.m_startLifetime; } set { m_system.m_startLifetime = value; } }
			public float simulationSpeed { get { return m_system.m_fSimulationSpeed; } set { m_system.m_fSimulationSpeed = value; } }
			public bool useUnscaledTime { get { return m_system.m_bUseUnscaledTime; } set { m_system.m_bUseUnscaledTime = value; } }
			public ParticleSystemStopAction stopAction { get { return m_system.m_eStopAction; } set { m_system.m_eStopAction = value; } }
		}

		private static readonly List<ParticleSystem> s_liPlaying = new List<ParticleSystem>();

		[SerializeField] private float m_fDuration = 5f;
		[SerializeField] private bool m_bLoop = true;
		[SerializeField] private bool m_bPlayOnAwake = true;
		[SerializeField] private MinMaxCurve m_startLifetime = 5f;
		[SerializeField] private float m_fSimulationSpeed = 1f;
		[SerializeField] private bool m_bUseUnscaledTime;
		[SerializeField] private ParticleSystemStopAction m_eStopAction;

		private bool m_bPlaying;
		private bool m_bPaused;
		private bool m_bEmitting;
		private float m_fTime;
		private float m_fStopTime;
		private float m_fLastClock;
		private int m_iEmitted;

		public MainModule main { get { return new MainModule(this); } }

		public bool isPlaying { get { Advance(); return m_bPlaying && !m_bPaused; } }
		public bool isPaused { get { return m_bPaused; } }
		public bool isStopped { get { Advance(); return !m_bPlaying && !m_bPaused; } }
		public bool isEmitting { get { Advance(); return m_bPlaying && m_bEmitting && !m_bPaused; } }

		/// <summary>Seconds of simulation since the system was played.</summary>
		public float time { get { Advance(); return m_fTime; } }

		/// <summary>Particles sent out with Emit that are still alive.</summary>
		public int particleCount { get { Advance(); return m_bPlaying ? m_iEmitted : 0; } }

		private float MaxLifetime { get { return Math.Max(m_startLifetime.constant, m_startLifetime.constantMax); } }

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.Advance();
				if (!ps.m_bPlaying)
				{
					ps.m_fTime = 0f;
					ps.m_iEmitted = 0;
				}
				ps.m_bPlaying = true;
				ps.m_bPaused = false;
				ps.m_bEmitting = true;
				ps.m_fLastClock = ps.Clock();
				if (!s_liPlaying.Contains(ps)) { s_liPlaying.Add(ps); }
			}
		}

		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.Advance();
				if (!ps.m_bPlaying) { continue; }
				ps.m_bPaused = false;
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
				{
					ps.Finish();
				}
				else if (ps.m_bEmitting)
				{
					// Live particles play out their lifetime, then the system stops.
					ps.m_bEmitting = false;
					ps.m_fStopTime = ps.m_fTime;
				}
			}
		}

		public void Pause(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.Advance();
				if (ps.m_bPlaying) { ps.m_bPaused = true; }
			}
		}

		public void Clear(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) { ps.m_iEmitted = 0; }
		}

		public void Emit(int count)
		{
			Advance();
			if (!m_bPlaying)
			{
				// Emitting into a stopped system plays it without emission of its own, as the engine does.
				m_bPlaying = true;
				m_bEmitting = false;
				m_fTime = 0f;
				m_fStopTime = 0f;
				m_fLastClock = Clock();
				m_iEmitted = 0;
				if (!s_liPlaying.Contains(this)) { s_liPlaying.Add(this); }
			}
			m_iEmitted += count;
		}

		private IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			if (!withChildren || gameObject == null) { return new[] { this }; }
			return GetComponentsInChildren<ParticleSystem>(true);
		}

		private float Clock() { return m_bUseUnscaledTime ? Time.unscaledTime : Time.time; }

		/// <summary>Brings the simulated time up to the clock and stops the system once it has run out.</summary>
		private void Advance()
		{
			if (!m_bPlaying) { return; }
			float fNow = Clock();
			if (!m_bPaused) { m_fTime += (fNow - m_fLastClock) * m_fSimulationSpeed; }
			m_fLastClock = fNow;

			if (m_bEmitting && !m_bLoop && m_fTime >= m_fDuration)
			{
				m_bEmitting = false;
				m_fStopTime = m_fDuration;
			}
			if (!m_bEmitting && m_fTime >= m_fStopTime + MaxLifetime)
			{
				Finish();
			}
		}

		private void Finish()
		{
			m_bPlaying = false;
			m_bEmitting = false;
			m_iEmitted = 0;
			s_liPlaying.Remove(this);
			if (m_eStopAction == ParticleSystemStopAction.Callback && gameObject != null)
			{
				// The engine sends OnParticleSystemStopped to the scripts on the system's object.
				foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
				{
					EngineLoop.Call(mb, EngineLoop.FindMethod(mb.GetType(), "OnParticleSystemStopped"));
				}
			}
			else if (m_eStopAction == ParticleSystemStopAction.Disable && gameObject != null)
			{
				gameObject.SetActive(false);
			}
			else if (m_eStopAction == ParticleSystemStopAction.Destroy && gameObject != null)
			{
				Destroy(gameObject);
			}
		}

		/// <summary>Advances every playing system, so the ones that run out stop (and call back) in the frame they do; the frame loop calls this once per frame.</summary>
		internal static void UpdateAll()
		{
			ParticleSystem[] arPlaying = s_liPlaying.ToArray();
			for (int i = 0; i < arPlaying.Length; i++)
			{
				if (arPlaying[i] == null)
				{
					s_liPlaying.Remove(arPlaying[i]);
					continue;
				}
				arPlaying[i].Advance();
			}
		}
	}
}
