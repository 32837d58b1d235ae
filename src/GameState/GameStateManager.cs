using ELLEDEX.Entities.PossessionSystem;
using System;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.GameState
{
	/// <summary>
	/// Holds the state the game is in (menu, hub, dungeon and the transitions between them), the
	/// player count and the pause flag, and tells listeners when the state changes.
	/// </summary>
	public static class GameStateManager
	{
		public enum GameState
		{
			None,
			MainMenu,
			/// <summary>
			/// Leaving the game for the main menu; entities are torn down without their defeat effects.
			/// </summary>
			BackToMenu,
			InHub,
			EnterVestibule,
			StartHubToDungeonTransition,
			/// <summary>
			/// The dungeon world is being generated and its scenes are not loaded yet.
			/// </summary>
			PreWorldLoaded,
			StartLevel,
			/// <summary>
			/// Playing a level of the dungeon.
			/// </summary>
			Dungeon,
			/// <summary>
			/// Moving on from one dungeon level to the next.
			/// </summary>
			TransitionToLevel,
			StartDungeonToHubTransition,
		}

		public delegate void GameStateChangedEvent(GameState _eGameState);

		/// <summary>
		/// Raised after the state has changed, with the new state.
		/// </summary>
		public static event GameStateChangedEvent OnGameStateChanged;

		/// <summary>
		/// Set by any UI that is open, e.g. menus and shops.
		/// </summary>
		public static bool s_bAnyUIActive = false;

		private static GameState s_eGameState = GameState.None;
		private static int s_iTotalPlayerCount = 1;
		private static bool s_bGamePaused = false;

		public static GameState eGameState => s_eGameState;

		public static bool bInHub => s_eGameState == GameState.InHub || s_eGameState == GameState.EnterVestibule;

		public static bool bInDungeon => s_eGameState == GameState.StartLevel || s_eGameState == GameState.Dungeon || s_eGameState == GameState.TransitionToLevel;

		public static bool bBackToMenuState => s_eGameState == GameState.BackToMenu;

		public static bool bGamePaused => s_bGamePaused;

		/// <summary>
		/// 1 in single player, 2 while a coop player takes part.
		/// </summary>
		public static int iTotalPlayerCount => s_iTotalPlayerCount;

		public static bool bPlayingCoop => s_iTotalPlayerCount > 1;

		/// <summary>
		/// Changes the state and raises OnGameStateChanged; setting the current state again does
		/// nothing. Entering BackToMenu also sends the BackToMainMenuEvent to the players.
		/// </summary>
		public static void SetGameState(GameState _eGameState)
		{
			if (s_eGameState == _eGameState)
			{
				return;
			}

			s_eGameState = _eGameState;

			OnGameStateChanged?.Invoke(s_eGameState);

			if (s_eGameState == GameState.BackToMenu)
			{
				MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance?.TriggerEvent(new BackToMainMenuEvent());
			}
		}

		public static void SetGamePaused(bool _bPaused)
		{
			s_bGamePaused = _bPaused;
		}

		public static void OnCoopPlayerJoined()
		{
			s_iTotalPlayerCount = 2;
		}

		public static void OnCoopPlayerLeft()
		{
			s_iTotalPlayerCount = 1;
		}
	}
}
