// Stand-in for the Rewired plug-in: ReInput, the input manager that holds the players and ticks their input.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// The players (two by default; player 0 has the keyboard and the mouse) and the action names. Input ticks once
	/// per frame: the values set on players since the last tick show and their input event delegates fire. A hidden
	/// object made on first use ticks from its Update; the engine stand-in has no script order, so a frame runner
	/// that wants the delegates to fire before the game's Update calls ReInput.Tick() before each frame (the hidden
	/// object then skips its tick in that frame).
	/// </summary>
	public static class ReInput
	{
		private static readonly Dictionary<int, string> s_dictActionNames = new Dictionary<int, string>();
		private static readonly Dictionary<string, int> s_dictActionIds = new Dictionary<string, int>();
		private static readonly Dictionary<int, string> s_dictActionCategories = new Dictionary<int, string>();
		private static PlayerHelper s_players;
		private static InputTicker s_ticker;
		private static bool s_bTickedOutsideTicker;

		public static bool isReady => true;

		public static PlayerHelper players
		{
			get
			{
				EnsureTicking();
				return s_players ??= new PlayerHelper(2);
			}
		}

		/// <summary>Names an action, so that players and delegates can use the name for the id. With a map category the
		/// action counts only while the player's maps of that category are enabled (see Player.ControllerHelper.MapHelper).</summary>
		public static void DefineAction(int _iActionId, string _strName, string _strCategory = null)
		{
			s_dictActionNames[_iActionId] = _strName;
			s_dictActionIds[_strName] = _iActionId;
			s_dictActionCategories[_iActionId] = _strCategory;
		}

		/// <summary>Replaces the players with _iCount new ones (ids 0 to _iCount - 1).</summary>
		public static void SetPlayerCount(int _iCount)
		{
			s_players = new PlayerHelper(_iCount);
		}

		/// <summary>One input tick: every player takes in the values set since the last tick and fires its delegates.</summary>
		public static void Tick()
		{
			s_bTickedOutsideTicker = true;
			TickPlayers();
		}

		private static void TickPlayers()
		{
			foreach (Player player in players.AllPlayers)
			{
				player.Tick(Time.unscaledTime);
			}
		}

		/// <summary>Drops the players and action names (for a fresh start, e.g. between tests).</summary>
		public static void Reset()
		{
			s_players = null;
			s_dictActionNames.Clear();
			s_dictActionIds.Clear();
			s_dictActionCategories.Clear();
			s_bTickedOutsideTicker = false;
		}

		internal static int GetActionId(string _strName)
		{
			if (_strName == null || !s_dictActionIds.TryGetValue(_strName, out int iId))
			{
				throw new ArgumentException($"No Rewired action is named '{_strName}'; name it with ReInput.DefineAction first.");
			}
			return iId;
		}

		internal static string GetActionCategory(int _iActionId)
		{
			return s_dictActionCategories.TryGetValue(_iActionId, out string strCategory) ? strCategory : null;
		}

		internal static string GetActionName(int _iActionId)
		{
			return s_dictActionNames.TryGetValue(_iActionId, out string strName) ? strName : null;
		}

		internal static void EnsureTicking()
		{
			if (s_ticker == null)
			{
				GameObject go = new GameObject("Rewired Input Manager");
				go.hideFlags = HideFlags.HideAndDontSave;
				UnityEngine.Object.DontDestroyOnLoad(go);
				s_ticker = go.AddComponent<InputTicker>();
			}
		}

		/// <summary>The hidden object's tick: skipped once after each ReInput.Tick() made by the program.</summary>
		internal static void TickFromTicker()
		{
			if (s_bTickedOutsideTicker)
			{
				s_bTickedOutsideTicker = false;
				return;
			}
			TickPlayers();
		}

		public sealed class PlayerHelper
		{
			private readonly List<Player> m_liPlayers = new List<Player>();

			internal PlayerHelper(int _iCount)
			{
				for (int i = 0; i < _iCount; i++)
				{
					m_liPlayers.Add(new Player(i, "Player" + i));
				}
				if (_iCount > 0)
				{
					m_liPlayers[0].controllers.AddController(new Keyboard());
					m_liPlayers[0].controllers.AddController(new Mouse());
				}
			}

			public int playerCount => m_liPlayers.Count;

			public IList<Player> AllPlayers => m_liPlayers.AsReadOnly();

			/// <summary>The player of the id, or null (with an error logged) when there is none.</summary>
			public Player GetPlayer(int _iId)
			{
				if (_iId < 0 || _iId >= m_liPlayers.Count)
				{
					Debug.LogError($"Rewired: no player with id {_iId}.");
					return null;
				}
				return m_liPlayers[_iId];
			}

			public Player GetPlayer(string _strName)
			{
				Player player = m_liPlayers.Find(_p => _p.name == _strName);
				if (player == null)
				{
					Debug.LogError($"Rewired: no player named '{_strName}'.");
				}
				return player;
			}
		}
	}

	/// <summary>The hidden object that ticks input each frame.</summary>
	internal sealed class InputTicker : MonoBehaviour
	{
		private void Update()
		{
			ReInput.TickFromTicker();
		}
	}
}
