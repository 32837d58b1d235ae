// Stand-in for the Unity engine: AsyncOperation, a scene load or unload that completes over frames.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal Action m_onActivate;
		internal int m_iFramesLeft = 2;

		public bool isDone { get; private set; }

		public float progress { get; private set; }

		public bool allowSceneActivation { get; set; } = true;

		public int priority { get; set; }

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (isDone)
				{
					value(this);
				}
				else
				{
					m_completed += value;
				}
			}
			remove => m_completed -= value;
		}

		private Action<AsyncOperation> m_completed;

		/// <summary>One frame's progress; false once done. Loads wait at 0.9 while activation is not allowed.</summary>
		internal bool Advance()
		{
			if (isDone)
			{
				return false;
			}
			if (m_iFramesLeft > 0)
			{
				m_iFramesLeft--;
				progress = 0.9f * (2 - m_iFramesLeft) / 2f;
				return true;
			}
			if (!allowSceneActivation)
			{
				return true;
			}
			m_onActivate?.Invoke();
			progress = 1f;
			isDone = true;
			m_completed?.Invoke(this);
			return false;
		}
	}
}
