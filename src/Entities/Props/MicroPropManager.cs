/*
 * A static registry of enabled MicroProps. The host's UpdateProps, FixedUpdateProps and
 * LateUpdateProps calls drive every registered prop in registration order, and the two actions
 * report additions and removals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace ELLEDEX.Entities.Props
{
	public static class MicroPropManager
	{
		static List<MicroProp> s_liMicroProps = new List<MicroProp>();

		public static Action<MicroProp>	s_onMicroPropRegistered;
		public static Action<MicroProp>	s_onMicroPropUnregistered;

		internal static void		UpdateProps(float _fDeltaTime)
		{
			for (int i = 0; i < s_liMicroProps.Count; i++)
				s_liMicroProps[i].OnUpdate(_fDeltaTime);
		}

		internal static void		FixedUpdateProps()
		{
			for (int i = 0; i < s_liMicroProps.Count; i++)
				s_liMicroProps[i].OnFixedUpdate();
		}

		internal static void		LateUpdateProps()
		{
			for (int i = 0; i < s_liMicroProps.Count; i++)
				s_liMicroProps[i].OnLateUpdate();
		}

		internal static void		RegisterMicroProp(MicroProp _prop)
		{
			// No duplicate check; one entry per prop relies on OnEnable and OnDisable alternating.
			s_liMicroProps.Add(_prop);
			s_onMicroPropRegistered?.Invoke(_prop);
		}

		internal static void		UnregisterMicroProp(MicroProp _prop)
		{
			// List.Remove drops only the first matching entry, and the unregistered action is
			// raised even when the prop was not found.
			s_liMicroProps.Remove(_prop);
			s_onMicroPropUnregistered?.Invoke(_prop);
		}
	}
}
