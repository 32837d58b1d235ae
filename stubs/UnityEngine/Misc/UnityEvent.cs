// Stand-in for the Unity engine: UnityEvent and UnityAction, invoking their listeners for real; and the editor's
// UnityEventTools, which binds the persistent (inspector) calls that Instantiate carries over to the copy.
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
		[SerializeField] private List<PersistentCall> m_liPersistentCalls = new List<PersistentCall>();

		public void AddListener(UnityAction call) { m_liListeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_liListeners.Remove(call); }
		public void RemoveAllListeners() { m_liListeners.Clear(); }

		internal void AddPersistentCall(Object _target, string _strMethod) { m_liPersistentCalls.Add(new PersistentCall { m_target = _target, m_strMethod = _strMethod }); }

		/// <summary>Calls the persistent calls, then the listeners in the order they were added.</summary>
		public void Invoke()
		{
			foreach (PersistentCall call in m_liPersistentCalls)
			{
				call.m_target.GetType().GetMethod(call.m_strMethod, Type.EmptyTypes).Invoke(call.m_target, null);
			}
			foreach (UnityAction call in m_liListeners.ToArray()) { call(); }
		}

		/// <summary>A call set in the inspector: a method without arguments on an object, serialized with it.</summary>
		[Serializable]
		private class PersistentCall
		{
			[SerializeField] internal Object m_target;
			[SerializeField] internal string m_strMethod;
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

namespace UnityEditor.Events
{
	public static class UnityEventTools
	{
		/// <summary>Binds a method of an object to the event as the inspector does, so it is serialized with the event.</summary>
		public static void AddPersistentListener(UnityEngine.Events.UnityEvent _event, UnityEngine.Events.UnityAction _call)
		{
			_event.AddPersistentCall((UnityEngine.Object)_call.Target, _call.Method.Name);
		}
	}
}
