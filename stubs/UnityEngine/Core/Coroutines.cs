// Stand-in for the Unity engine: the coroutine handle and the yield instructions a coroutine can wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_fSeconds;

		public WaitForSeconds(float _fSeconds) => m_fSeconds = _fSeconds;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>A yield instruction polled each frame until keepWaiting turns false.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current => null;

		public bool MoveNext() => keepWaiting;

		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private float m_fWaitUntil = -1f;

		public WaitForSecondsRealtime(float _fTime) => waitTime = _fTime;

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (m_fWaitUntil < 0f)
				{
					m_fWaitUntil = Time.realtimeSinceStartup + waitTime;
				}
				if (Time.realtimeSinceStartup < m_fWaitUntil)
				{
					return true;
				}
				m_fWaitUntil = -1f;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> m_predicate;

		public WaitUntil(Func<bool> _predicate) => m_predicate = _predicate;

		public override bool keepWaiting => !m_predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> m_predicate;

		public WaitWhile(Func<bool> _predicate) => m_predicate = _predicate;

		public override bool keepWaiting => m_predicate();
	}

	/// <summary>A running coroutine: a stack of enumerators (nested ones on top) and what it waits on.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait
		{
			NextFrame,
			Seconds,
			EndOfFrame,
			FixedUpdate,
			Coroutine,
			Operation,
		}

		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_routine;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal Wait m_eWait;
		internal float m_fResumeTime;
		internal int m_iYieldFrame;
		internal long m_lYieldFixedStep;
		internal Coroutine m_awaited;
		internal AsyncOperation m_awaitedOperation;
		internal bool m_bDone;

		internal Coroutine(MonoBehaviour _owner, IEnumerator _routine)
		{
			m_owner = _owner;
			m_routine = _routine;
			m_stack.Push(_routine);
		}
	}
}
