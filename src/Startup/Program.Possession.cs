using System;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using UnityEngine;
using WelroRix.Unity.EventManager;
using Constants = ELLEDEX.GameConstants.GameConstants;

namespace ELLEDEX.Startup
{
	public static partial class Program
	{
		public const int c_iPossessionWalkFrames = 60;

		/// <summary>
		/// A familiar becomes player 0's companion; an entity strikes player 0 down and the spawner
		/// respawns the player, the companion going with the old body; the new body takes the
		/// entity over with a possession effect, walks it by input and returns when the effect
		/// ends, then strikes it down, and its data sheet destroys it.
		/// </summary>
		static partial void RunPossession()
		{
			UnityEventManager<PlayerEntityEvent>.Instance.AddListener<PlayerOverridePossessionEvent>(_event =>
				Console.WriteLine($"override possessed: {_event.m_entitySender.name} by player {_event.m_iRePlayer}"));
			UnityEventManager<PlayerEvent>.Instance.AddListener<PlayerDefeatedEvent>(_event => Console.WriteLine($"player {_event.m_iPlayerId} defeated"));
			HeadlessWorld.RespawnPlayersWhenAllDefeated();

			Entity player = HeadlessWorld.GetPlayerEntity(0);
			SingleEntitySpawner spawner = HeadlessWorld.CreateEntitySpawner(HeadlessWorld.CreatePossessableDataSheet("Thrall", 30f), player.transform.position + new Vector3(3f, 0f, 0f));
			SingleEntitySpawner familiarSpawner = HeadlessWorld.CreateEntitySpawner(HeadlessWorld.CreatePossessableDataSheet("Familiar", 20f), player.transform.position + new Vector3(-3f, 0f, 0f));
			EngineLoop.Step();
			Entity thrall = spawner.SpawnedEntity;

			// The familiar becomes player 0's companion through the companion group of the effect
			// constants.
			Entity familiar = familiarSpawner.SpawnedEntity;
			familiar.TryApplyEffectGroup(Constants.Instance.EffectConstants.CompanionEffectGroup, player, player);
			Console.WriteLine($"companion of player 0: {player.PlayerEntityController.CompanionEntity?.name}, {familiar.eGetAffiliation()} with {familiar.DataSheetInstance.fHealth} health");

			// The thrall strikes the player down; the spawner respawns player 0 after its delay,
			// and the companion goes with the old body.
			player.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("ThrallStrike", player.DataSheetInstance.fHealth), thrall, thrall);
			RunUntil(() => player == null);
			player = HeadlessWorld.GetPlayerEntity(0);
			Console.WriteLine($"player 0 controls {player.name} at {player.transform.position} with {player.DataSheetInstance.fHealth} health");

			// The new body casts a two second possession on the thrall, and walks it to the right
			// by input while the effect lasts.
			thrall.TryApplyEffectGroup(HeadlessWorld.CreatePossessionEffectGroup("Possession", 2f), player, player);
			Console.WriteLine($"player 0 controls {HeadlessWorld.GetPlayerEntity(0)?.name}");
			Walk(1f, 0f, c_iPossessionWalkFrames);
			Walk(0f, 0f, 1);
			Console.WriteLine($"after {c_iPossessionWalkFrames} frames of input {thrall.name} is at {thrall.transform.position}, {player.name} at {player.transform.position}");

			RunUntil(() => HeadlessWorld.GetPlayerEntity(0) == player);
			Console.WriteLine($"player 0 controls {HeadlessWorld.GetPlayerEntity(0)?.name}");

			// The player strikes the thrall down; destroyed, it goes back to the entity pool.
			thrall.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("PlayerStrike", thrall.DataSheetInstance.fHealth), player, player);
			RunUntil(() => !thrall.gameObject.activeInHierarchy);
		}
	}
}
