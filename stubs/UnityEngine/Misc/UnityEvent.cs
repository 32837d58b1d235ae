// Stand-in for the Unity engine: UnityEvent and UnityAction, invoking their listeners for real.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class UnityEvent
	{
		private readonly List<UnityAction> m_liListeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_liListeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_liListeners.Remove(call); }
		public void RemoveAllListeners() { m_liListeners.Clear(); }

		/// <summary>Calls the listeners in the order they were added.</summary>
		public void Invoke()
		{
			foreach (UnityAction call in m_liListeners.ToArray()) { call(); }
		}
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> m_liListeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { m_liListeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_liListeners.Remove(call); }
		public void RemoveAllListeners() { m_liListeners.Clear(); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in m_liListeners.ToArray()) { call(arg0); }
		}
	}
}
