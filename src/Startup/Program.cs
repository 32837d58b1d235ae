using System;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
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
			Player rePlayer = ReInput.players.GetPlayer(0);
			for (int i = 0; i < c_iFrames; i++)
			{
				rePlayer.SetAxis("MoveVertical", i < c_iWalkFrames ? 1f : 0f);
				ReInput.Tick();
				EngineLoop.Step();
			}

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

		/// <summary>
		/// One short line per game event.
		/// </summary>
		public static void ListenToGameEvents()
		{
			GameStateManager.OnGameStateChanged += _eState => Console.WriteLine($"game state: {_eState}");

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

			UnityEventManager<PlayerEntityEvent>.Instance.AddListener<PlayerPossessionEvent>(_event =>
				Console.WriteLine($"possessed: {_event.m_entitySender.name} by player {_event.m_iRePlayer}"));
		}
	}
}
