// Stand-in for the Rewired plug-in: the input devices assigned to a player, whose buttons the program presses.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class Controller
	{
		private readonly HashSet<int> m_hashPressed = new HashSet<int>();
		private readonly HashSet<int> m_hashPressedPrevious = new HashSet<int>();
		private readonly HashSet<int> m_hashPressedTicked = new HashSet<int>();

		public Controller(ControllerType _eType, int _iId, string _strName)
		{
			type = _eType;
			id = _iId;
			name = _strName;
			lastActiveTime = -1f;
		}

		public ControllerType type { get; }

		public int id { get; }

		public string name { get; }

		/// <summary>Unscaled time of the last button press, -1 before any.</summary>
		public float lastActiveTime { get; private set; }

		/// <summary>Presses or releases a button; the change shows from the next input tick.</summary>
		public void SetButton(int _iButton, bool _bPressed)
		{
			if (_bPressed)
			{
				m_hashPressed.Add(_iButton);
				lastActiveTime = Time.unscaledTime;
			}
			else
			{
				m_hashPressed.Remove(_iButton);
			}
		}

		public bool GetAnyButton()
		{
			return m_hashPressedTicked.Count > 0;
		}

		public bool GetAnyButtonDown()
		{
			foreach (int iButton in m_hashPressedTicked)
			{
				if (!m_hashPressedPrevious.Contains(iButton))
				{
					return true;
				}
			}
			return false;
		}

		public bool GetAnyButtonUp()
		{
			foreach (int iButton in m_hashPressedPrevious)
			{
				if (!m_hashPressedTicked.Contains(iButton))
				{
					return true;
				}
			}
			return false;
		}

		internal void Tick()
		{
			m_hashPressedPrevious.Clear();
			m_hashPressedPrevious.UnionWith(m_hashPressedTicked);
			m_hashPressedTicked.Clear();
			m_hashPressedTicked.UnionWith(m_hashPressed);
		}
	}

	public sealed class Keyboard : Controller
	{
		public Keyboard() : base(ControllerType.Keyboard, 0, "Keyboard")
		{
		}
	}

	public sealed class Mouse : Controller
	{
		public Mouse() : base(ControllerType.Mouse, 0, "Mouse")
		{
		}
	}

	public sealed class Joystick : Controller
	{
		public Joystick(int _iId, string _strName) : base(ControllerType.Joystick, _iId, _strName)
		{
		}
	}
}
