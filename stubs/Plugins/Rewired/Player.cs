// Stand-in for the Rewired plug-in: a player, its action values set by the program, its input event delegates and its enabled maps.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class Player
	{
		private sealed class Registration
		{
			internal Action<InputActionEventData> m_callback;
			internal UpdateLoopType m_eUpdateLoop;
			internal InputActionEventType m_eEventType;
			internal int m_iActionId;
		}

		private readonly Dictionary<int, ActionState> m_dictActions = new Dictionary<int, ActionState>();
		private readonly List<Registration> m_liRegistrations = new List<Registration>();

		internal Player(int _iId, string _strName)
		{
			id = _iId;
			name = _strName;
			controllers = new ControllerHelper();
		}

		public int id { get; }

		public string name { get; }

		public ControllerHelper controllers { get; }

		// ------------------------------------------------------------ values set by the program

		/// <summary>Holds the action's button down or up; the change shows from the next input tick.</summary>
		public void SetButton(int _iActionId, bool _bPressed)
		{
			GetState(_iActionId).m_fSetValue = _bPressed ? 1f : 0f;
		}

		public void SetButton(string _strActionName, bool _bPressed)
		{
			SetButton(ReInput.GetActionId(_strActionName), _bPressed);
		}

		/// <summary>Holds the action's axis at the value (-1 to 1); a value other than zero also counts as pressed.</summary>
		public void SetAxis(int _iActionId, float _fValue)
		{
			GetState(_iActionId).m_fSetValue = Mathf.Clamp(_fValue, -1f, 1f);
		}

		public void SetAxis(string _strActionName, float _fValue)
		{
			SetAxis(ReInput.GetActionId(_strActionName), _fValue);
		}

		// ------------------------------------------------------------ polling

		public bool GetButton(int _iActionId) => GetState(_iActionId).bButton;

		public bool GetButton(string _strActionName) => GetButton(ReInput.GetActionId(_strActionName));

		public bool GetButtonDown(int _iActionId) => GetState(_iActionId).bButtonDown;

		public bool GetButtonDown(string _strActionName) => GetButtonDown(ReInput.GetActionId(_strActionName));

		public bool GetButtonUp(int _iActionId) => GetState(_iActionId).bButtonUp;

		public bool GetButtonUp(string _strActionName) => GetButtonUp(ReInput.GetActionId(_strActionName));

		public float GetAxis(int _iActionId) => GetState(_iActionId).m_fValue;

		public float GetAxis(string _strActionName) => GetAxis(ReInput.GetActionId(_strActionName));

		public float GetAxisDelta(int _iActionId) => GetState(_iActionId).fDelta;

		public float GetAxisDelta(string _strActionName) => GetAxisDelta(ReInput.GetActionId(_strActionName));

		/// <summary>The player's controller with the latest button press, or null when none was pressed.</summary>
		public Controller GetLastActiveController()
		{
			Controller last = null;
			foreach (Controller controller in controllers.Controllers)
			{
				if (controller.lastActiveTime >= 0f && (last == null || controller.lastActiveTime >= last.lastActiveTime))
				{
					last = controller;
				}
			}
			return last;
		}

		// ------------------------------------------------------------ input event delegates

		public void AddInputEventDelegate(Action<InputActionEventData> _callback, UpdateLoopType _eUpdateLoop, InputActionEventType _eEventType, int _iActionId)
		{
			ReInput.EnsureTicking();
			m_liRegistrations.Add(new Registration { m_callback = _callback, m_eUpdateLoop = _eUpdateLoop, m_eEventType = _eEventType, m_iActionId = _iActionId });
		}

		public void AddInputEventDelegate(Action<InputActionEventData> _callback, UpdateLoopType _eUpdateLoop, InputActionEventType _eEventType, string _strActionName)
		{
			AddInputEventDelegate(_callback, _eUpdateLoop, _eEventType, ReInput.GetActionId(_strActionName));
		}

		/// <summary>Removes the registrations made with the same callback, loop, event type and action.</summary>
		public void RemoveInputEventDelegate(Action<InputActionEventData> _callback, UpdateLoopType _eUpdateLoop, InputActionEventType _eEventType, int _iActionId)
		{
			m_liRegistrations.RemoveAll(_r => _r.m_callback == _callback && _r.m_eUpdateLoop == _eUpdateLoop && _r.m_eEventType == _eEventType && _r.m_iActionId == _iActionId);
		}

		public void RemoveInputEventDelegate(Action<InputActionEventData> _callback, UpdateLoopType _eUpdateLoop, InputActionEventType _eEventType, string _strActionName)
		{
			RemoveInputEventDelegate(_callback, _eUpdateLoop, _eEventType, ReInput.GetActionId(_strActionName));
		}

		/// <summary>Removes every registration of the callback.</summary>
		public void RemoveInputEventDelegate(Action<InputActionEventData> _callback)
		{
			m_liRegistrations.RemoveAll(_r => _r.m_callback == _callback);
		}

		public void ClearInputEventDelegates()
		{
			m_liRegistrations.Clear();
		}

		// ------------------------------------------------------------ ticking

		internal ActionState GetState(int _iActionId)
		{
			if (!m_dictActions.TryGetValue(_iActionId, out ActionState state))
			{
				state = new ActionState();
				m_dictActions.Add(_iActionId, state);
			}
			return state;
		}

		/// <summary>Takes in the values set since the last tick, then calls the delegates whose event happened.</summary>
		internal void Tick(float _fTime)
		{
			foreach (Controller controller in controllers.Controllers)
			{
				controller.Tick();
			}
			foreach (KeyValuePair<int, ActionState> kvp in m_dictActions)
			{
				kvp.Value.Tick(_fTime, controllers.maps.bIsActionEnabled(kvp.Key));
			}
			foreach (Registration registration in m_liRegistrations.ToArray())
			{
				if (!m_liRegistrations.Contains(registration))
				{
					// Removed by an earlier callback of this tick.
					continue;
				}
				ActionState state = GetState(registration.m_iActionId);
				if (state.bHasEvent(registration.m_eEventType))
				{
					registration.m_callback(new InputActionEventData(this, registration.m_iActionId, registration.m_eUpdateLoop, registration.m_eEventType));
				}
			}
		}

		/// <summary>The controllers assigned to the player.</summary>
		public sealed class ControllerHelper
		{
			private readonly List<Controller> m_liControllers = new List<Controller>();

			internal ControllerHelper()
			{
			}

			public IEnumerable<Controller> Controllers => m_liControllers;

			public MapHelper maps { get; } = new MapHelper();

			public bool hasMouse => m_liControllers.Exists(_c => _c.type == ControllerType.Mouse);

			public bool hasKeyboard => m_liControllers.Exists(_c => _c.type == ControllerType.Keyboard);

			public int joystickCount => m_liControllers.FindAll(_c => _c.type == ControllerType.Joystick).Count;

			public IList<Joystick> Joysticks => m_liControllers.FindAll(_c => _c is Joystick).ConvertAll(_c => (Joystick)_c);

			public void AddController(Controller _controller)
			{
				if (!m_liControllers.Contains(_controller))
				{
					m_liControllers.Add(_controller);
				}
			}

			public void RemoveController(Controller _controller)
			{
				m_liControllers.Remove(_controller);
			}

			/// <summary>Which of the player's controller maps are enabled, by map category; all are at first. An action reads
			/// as released while its category's maps are disabled.</summary>
			public sealed class MapHelper
			{
				private readonly Dictionary<string, bool> m_dictCategoryStates = new Dictionary<string, bool>();
				private bool m_bAllEnabled = true;

				internal MapHelper()
				{
				}

				public void SetAllMapsEnabled(bool _bState)
				{
					m_bAllEnabled = _bState;
					m_dictCategoryStates.Clear();
				}

				public void SetMapsEnabled(bool _bState, string _strCategoryName)
				{
					m_dictCategoryStates[_strCategoryName] = _bState;
				}

				/// <summary>An action defined without a category is in the maps of every category: it counts while any is enabled.</summary>
				internal bool bIsActionEnabled(int _iActionId)
				{
					string strCategory = ReInput.GetActionCategory(_iActionId);
					if (strCategory == null)
					{
						return m_bAllEnabled || m_dictCategoryStates.ContainsValue(true);
					}
					return m_dictCategoryStates.TryGetValue(strCategory, out bool bState) ? bState : m_bAllEnabled;
				}
			}
		}
	}

	/// <summary>One action of one player: the value set by the program and what the input ticks saw of it.</summary>
	internal sealed class ActionState
	{
		/// <summary>Longest hold, in seconds, whose release is a short press.</summary>
		internal const float c_fShortPressTime = 0.25f;
		/// <summary>Longest time, in seconds, between the starts of two presses that make a double press.</summary>
		internal const float c_fDoublePressTime = 0.3f;

		internal float m_fSetValue;
		internal float m_fValue;
		internal float m_fPreviousValue;
		private float m_fPressStartTime = float.NegativeInfinity;
		private float m_fPreviousPressStartTime = float.NegativeInfinity;
		private float m_fHeldTime;
		private float m_fPressGap = float.PositiveInfinity;

		internal bool bButton => m_fValue != 0f;
		internal bool bButtonDown => m_fValue != 0f && m_fPreviousValue == 0f;
		internal bool bButtonUp => m_fValue == 0f && m_fPreviousValue != 0f;
		internal bool bShortPressUp => bButtonUp && m_fHeldTime <= c_fShortPressTime;
		internal bool bDoublePressUp => bButtonUp && m_fPressGap <= c_fDoublePressTime;
		internal float fDelta => m_fValue - m_fPreviousValue;

		internal void Tick(float _fTime, bool _bEnabled)
		{
			m_fPreviousValue = m_fValue;
			m_fValue = _bEnabled ? m_fSetValue : 0f;
			if (bButtonDown)
			{
				m_fPreviousPressStartTime = m_fPressStartTime;
				m_fPressStartTime = _fTime;
			}
			if (bButtonUp)
			{
				m_fHeldTime = _fTime - m_fPressStartTime;
				m_fPressGap = m_fPressStartTime - m_fPreviousPressStartTime;
			}
		}

		internal bool bHasEvent(InputActionEventType _eEventType)
		{
			switch (_eEventType)
			{
				case InputActionEventType.ButtonPressed:
				case InputActionEventType.AxisActive:
					return bButton;
				case InputActionEventType.ButtonJustPressed:
					return bButtonDown;
				case InputActionEventType.ButtonJustReleased:
					return bButtonUp;
				case InputActionEventType.AxisActiveOrJustInactive:
					return bButton || bButtonUp;
				default:
					return true;
			}
		}
	}

	/// <summary>What an input event delegate receives: the player and action, and the action's state this tick.</summary>
	public readonly struct InputActionEventData
	{
		internal InputActionEventData(Player _player, int _iActionId, UpdateLoopType _eUpdateLoop, InputActionEventType _eEventType)
		{
			player = _player;
			actionId = _iActionId;
			updateLoop = _eUpdateLoop;
			eventType = _eEventType;
		}

		public Player player { get; }

		public int playerId => player.id;

		public int actionId { get; }

		public string actionName => ReInput.GetActionName(actionId);

		public UpdateLoopType updateLoop { get; }

		public InputActionEventType eventType { get; }

		public bool GetButton() => player.GetState(actionId).bButton;

		public bool GetButtonDown() => player.GetState(actionId).bButtonDown;

		public bool GetButtonUp() => player.GetState(actionId).bButtonUp;

		/// <summary>True on the tick the button comes up after a hold of at most 0.25 s.</summary>
		public bool GetButtonShortPressUp() => player.GetState(actionId).bShortPressUp;

		/// <summary>True on the tick the button comes up from a press begun within 0.3 s of the one before.</summary>
		public bool GetButtonDoublePressUp() => player.GetState(actionId).bDoublePressUp;

		public float GetAxis() => player.GetState(actionId).m_fValue;

		public float GetAxisDelta() => player.GetState(actionId).fDelta;
	}
}
