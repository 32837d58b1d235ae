using System;
using UnityEngine;

namespace ELLEDEX.TaskSystem
{
	/// <summary>
	/// A task the players work on, e.g. defeating a number of enemies in a certain way. Starting
	/// it resets the count and lets the task listen for what it counts; the task raises
	/// OnTaskUpdated on every step, OnTaskCompleted once the required amount is reached and
	/// OnTaskFailed when it can no longer be done. Dispose stops the listening.
	/// </summary>
	public abstract class TaskBase_SO : ScriptableObject, IDisposable
	{
		public delegate void TaskEvent(TaskBase_SO _task);

		[SerializeField, Min(1)]
		protected int m_iRequiredAmount = 1;

		protected int m_iCurrentAmount = 0;

		private bool m_bRunning = false;

		/// <summary>
		/// Delegates rather than events, so the tasks that derive from this raise them themselves.
		/// </summary>
		public TaskEvent OnTaskUpdated;
		public TaskEvent OnTaskCompleted;
		public TaskEvent OnTaskFailed;

		public int iRequiredAmount => m_iRequiredAmount;

		public int iCurrentAmount => m_iCurrentAmount;

		public bool bRunning => m_bRunning;

		/// <summary>
		/// Resets the count and starts listening; a running task is restarted.
		/// </summary>
		public void StartTask()
		{
			if (m_bRunning)
			{
				Dispose();
			}

			m_iCurrentAmount = 0;
			m_bRunning = true;
			StartInternal();
		}

		public bool bIsCompleted()
		{
			return m_iCurrentAmount >= m_iRequiredAmount;
		}

		/// <summary>
		/// Stops the task; the tasks that derive from this remove their listeners after calling
		/// the base.
		/// </summary>
		public virtual void Dispose()
		{
			m_bRunning = false;
		}

		protected abstract void StartInternal();
	}
}
