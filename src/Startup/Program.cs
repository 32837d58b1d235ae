using System;
using ELLEDEX.Entities;
using ELLEDEX.GameState;
using Rewired;
using UnityEngine;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.Startup
{
	/// <summary>
	/// Starts the game headless: builds the level around the core scene, runs frames, walks the
	/// player into the enemy through the input, and prints what the game's events report.
	/// </summary>
	public static partial class Program
	{
		public const int c_iWalkFrames = 60;
		public const int c_iFrames = 180;
		public const int c_iMaxWalkFrames = 240;
		public const int c_iMaxWaitFrames = 600;

		public static int Main(string[] _arArgs)
		{
			// Each start begins a new game: it saves into a folder of its own.
			Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Game-" + Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(Application.persistentDataPath);
			ListenToGameEvents();

			HeadlessWorld.CreateWorld();
			EngineLoop.RunFrames(2);

			Entity player = HeadlessWorld.GetPlayerEntity(0);
			if (player == null)
			{
				Console.WriteLine("player 0 controls nothing");
				return 1;
			}
			Console.WriteLine($"player 0 controls {player.name} at {player.transform.position}");

			// Walks forward, towards the enemy, for a second, then stands.
			Walk(0f, 1f, c_iWalkFrames);
			Walk(0f, 0f, c_iFrames - c_iWalkFrames);

			Console.WriteLine($"after {c_iFrames} frames {player.name} is at {player.transform.position} with {player.DataSheetInstance.fHealth} health");

			RunAbilities();
			RunEffectsAndKeywords();
			RunAI();
			RunPossession();
			RunDropsAndArtifacts();
			RunShop();
			RunInteractablesAndEncounters();
			return 0;
		}

		// Each system's part of the start, in Program.<System>.cs.
		static partial void RunAbilities();
		static partial void RunEffectsAndKeywords();
		static partial void RunAI();
		static partial void RunPossession();
		static partial void RunDropsAndArtifacts();
		static partial void RunShop();
		static partial void RunInteractablesAndEncounters();

		#region Input

		/// <summary>
		/// Runs _iFrames frames with player 0's input ticked before each, or fewer once _bDone
		/// holds.
		/// </summary>
		public static void RunInputFrames(int _iFrames, Func<bool> _bDone = null)
		{
			for (int i = 0; i < _iFrames && (_bDone == null || !_bDone()); i++)
			{
				ReInput.Tick();
				EngineLoop.Step();
			}
		}

		/// <summary>
		/// Runs input frames until the condition holds, at most c_iMaxWaitFrames.
		/// </summary>
		public static void RunUntil(Func<bool> _bDone)
		{
			RunInputFrames(c_iMaxWaitFrames, _bDone);
		}

		/// <summary>
		/// Holds player 0's move axes for _iFrames input frames, or fewer once _bDone holds; the
		/// axes stay where they are set.
		/// </summary>
		public static void Walk(float _fMoveHorizontal, float _fMoveVertical, int _iFrames, Func<bool> _bDone = null)
		{
			Player rePlayer = ReInput.players.GetPlayer(0);
			rePlayer.SetAxis("MoveHorizontal", _fMoveHorizontal);
			rePlayer.SetAxis("MoveVertical", _fMoveVertical);
			RunInputFrames(_iFrames, _bDone);
		}

		/// <summary>
		/// Walks until the condition holds (at most c_iMaxWalkFrames frames), then stands for a
		/// frame.
		/// </summary>
		public static void WalkUntil(float _fMoveHorizontal, float _fMoveVertical, Func<bool> _bDone)
		{
			Walk(_fMoveHorizontal, _fMoveVertical, c_iMaxWalkFrames, _bDone);
			Walk(0f, 0f, 1);
		}

		/// <summary>
		/// Holds player 0's button for _iFrames input frames, then releases it.
		/// </summary>
		public static void PressButton(string _strAction, int _iFrames = 1)
		{
			Player rePlayer = ReInput.players.GetPlayer(0);
			rePlayer.SetButton(_strAction, true);
			RunInputFrames(_iFrames);
			rePlayer.SetButton(_strAction, false);
		}

		/// <summary>
		/// Presses the interact button for one frame and lets a frame pass released.
		/// </summary>
		public static void PressInteract()
		{
			PressButton("Interact");
			RunInputFrames(1);
		}

		#endregion

		/// <summary>
		/// One short line per game event.
		/// </summary>
		public static void ListenToGameEvents()
		{
			GameStateManager.OnGameStateChanged += _eState => Console.WriteLine($"game state: {_eState}");
			UnityEventManager<PlayerEntityEvent>.Instance.AddListener<PlayerPossessionEvent>(_event =>
				Console.WriteLine($"possessed: {_event.m_entitySender.name} by player {_event.m_iRePlayer}"));
			// The core scene's entity event manager becomes the channel's instance as the world is
			// built; the entity events are listened to there.
			UnityEventManager<EntityEvent>.AddInstanceCreatedListener(ListenToEntityEvents);
		}

		private static void ListenToEntityEvents()
		{
			UnityEventManager<EntityEvent> entityEvents = UnityEventManager<EntityEvent>.Instance;
			entityEvents.AddListener<EntitySpawnedEvent>(_event =>
			{
				// The before-spawn event derives from the spawn event; only the spawn is printed.
				if (!(_event is BeforeEntitySpawnedEvent))
				{
					Console.WriteLine($"spawned: {_event.m_entitySender.name}" + (_event.m_iRewiredPlayer >= 0 ? $" for player {_event.m_iRewiredPlayer}" : ""));
				}
			});
			entityEvents.AddListener<EntityTakeDamageEvent>(_event =>
				Console.WriteLine($"damaged: {_event.m_entitySender.name} took {_event.m_fTotalActualDamage} {_event.m_eDamageType}, health {_event.m_entitySender.DataSheetInstance.fHealth}"));
			entityEvents.AddListener<EntityDefeatedEvent>(_event => Console.WriteLine($"defeated: {_event.m_entitySender.name}"));
			entityEvents.AddListener<EntityDestroyedEvent>(_event => Console.WriteLine($"destroyed: {_event.m_entitySender.name}"));
		}
	}
}
