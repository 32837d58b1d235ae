// Stand-in for the Addressables package of the Unity engine: operation handles; every load completes at once.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public enum AsyncOperationStatus
	{
		None = 0,
		Succeeded = 1,
		Failed = 2,
	}

	/// <summary>The shared state behind the handles of one operation.</summary>
	internal class OperationState
	{
		internal object m_result;
		internal AsyncOperationStatus m_eStatus;
		internal Exception m_exception;
		internal bool m_bReleased;

		internal OperationState(object _result, Exception _exception)
		{
			m_result = _result;
			m_exception = _exception;
			m_eStatus = _exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
		}
	}

	public struct AsyncOperationHandle<TObject>
	{
		internal readonly OperationState m_op;

		internal AsyncOperationHandle(OperationState _op) { m_op = _op; }

		public bool IsValid() { return m_op != null && !m_op.m_bReleased; }

		public AsyncOperationStatus Status { get { return IsValid() ? m_op.m_eStatus : AsyncOperationStatus.None; } }
		public bool IsDone { get { return IsValid(); } }
		/// <summary>
		/// Fixed at 1 for any valid handle in this stub, as loads finish at once; Addressables
		/// reports progress while loading.
		/// </summary>
		public float PercentComplete { get { return IsValid() ? 1f : 0f; } }
		public Exception OperationException { get { return IsValid() ? m_op.m_exception : null; } }
		public TObject Result { get { return IsValid() && m_op.m_result is TObject result ? result : default(TObject); } }

		/// <summary>The operation is done already, so a handler runs as soon as it is added.</summary>
		public event Action<AsyncOperationHandle<TObject>> Completed
		{
			add { if (value != null && IsValid()) { value(this); } }
			// In this stub the empty remove does nothing, since handlers are never stored;
			// Addressables takes the handler off the operation's Completed event.
			remove { }
		}

		public TObject WaitForCompletion() { return Result; }

		public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) { return new AsyncOperationHandle(handle.m_op); }
	}

	public struct AsyncOperationHandle
	{
		internal readonly OperationState m_op;

		internal AsyncOperationHandle(OperationState _op) { m_op = _op; }

		public bool IsValid() { return m_op != null && !m_op.m_bReleased; }

		public AsyncOperationStatus Status { get { return IsValid() ? m_op.m_eStatus : AsyncOperationStatus.None; } }
		public bool IsDone { get { return IsValid(); } }
		public float PercentComplete { get { return IsValid() ? 1f : 0f; } }
		public Exception OperationException { get { return IsValid() ? m_op.m_exception : null; } }
		public object Result { get { return IsValid() ? m_op.m_result : null; } }

		public event Action<AsyncOperationHandle> Completed
		{
			add { if (value != null && IsValid()) { value(this); } }
			remove { }
		}

		public object WaitForCompletion() { return Result; }

		public AsyncOperationHandle<T> Convert<T>() { return new AsyncOperationHandle<T>(m_op); }
	}
}
