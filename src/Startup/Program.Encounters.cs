using System;
using ELLEDEX.DataConditions;
using ELLEDEX.Encounter;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GenericGameEvents;
using ELLEDEX.Interactables;
using ELLEDEX.Interactables.DataConditions;
using UnityEngine;
using WelroRix.Unity.EventManager;
using EncounterObject = ELLEDEX.Encounter.Encounter;

namespace ELLEDEX.Startup
{
	public static partial class Program
	{
		/// <summary>
		/// Player 0 walks to a lever and pulls it with the interact input, which pays currency and
		/// opens a gate linked to it; pulls it back, closing the gate; strikes a crystal that
		/// starts on damage; then walks into a combat encounter's trigger, which spawns two
		/// enemies, and defeats them, completing it.
		/// </summary>
		static partial void RunInteractablesAndEncounters()
		{
			Entity player = HeadlessWorld.GetPlayerEntity(0);
			if (player == null)
			{
				Console.WriteLine("interactables: player 0 controls nothing");
				return;
			}

			UnityEventManager<PlayerEvent> playerEvents = UnityEventManager<PlayerEvent>.Instance;
			playerEvents.AddListener<PlayerInteractableChangedEvent>(_event =>
			{
				if (_event.m_IActiveInteractable is Component interactable)
				{
					Console.WriteLine($"in range: player {_event.m_iPlayerId} of {interactable.name}");
				}
			});
			playerEvents.AddListener<PlayerResourceModifiedEvent>(_event =>
				Console.WriteLine($"event run: {_event.m_eResourceType} {_event.m_iAmountChanged:+0;-0}, now {_event.m_iNewValue}"));
			UnityEventManager<EncounterEvent> encounterEvents = UnityEventManager<EncounterEvent>.Instance;
			encounterEvents.AddListener<EncounterStartedEvent>(_event => Console.WriteLine($"encounter started: {_event.m_encounter.name}"));
			encounterEvents.AddListener<EncounterCompletedEvent>(_event => Console.WriteLine($"encounter completed: {_event.m_encounter.name}"));

			// A lever to the player's left; a gate linked to it hides its barrier while open.
			Vector3 v3Start = player.transform.position;
			GameObject goBarrier = new GameObject("GateBarrier");
			Interactable lever = HeadlessWorld.CreateInteractable("Lever", v3Start + new Vector3(-3f, 0f, 0f), Interactable.InteractionType.DirectOnly, true,
				HeadlessWorld.CreateModifyResourceEvent(100));
			Interactable gate = HeadlessWorld.CreateRemoteInteractable("Gate", v3Start + new Vector3(-3f, 0f, 4f), CheckType.AND, new[] { lever },
				new GenericGameEventBase[] { HeadlessWorld.CreateSetActiveEvent(goBarrier, false) }, HeadlessWorld.CreateSetActiveEvent(goBarrier, true));
			lever.OnInteractableStateChanged += (_entity, _bActive) =>
				Console.WriteLine($"interacted: {lever.name} " + (_bActive ? "activated" : "deactivated") + (_entity != null ? $" by {_entity.name}" : ""));
			gate.OnInteractableStateChanged += (_entity, _bActive) => Console.WriteLine($"linked: {gate.name} " + (_bActive ? "activated" : "deactivated"));
			EngineLoop.Step();

			WalkUntil(-1f, 0f, () => EntityInteractionComponent.Player1Interactable == (IInteractable)lever);
			PressInteract();
			Console.WriteLine($"barrier shown: {goBarrier.activeSelf}");
			PressInteract();
			Console.WriteLine($"barrier shown: {goBarrier.activeSelf}");

			// A crystal that starts once damage is applied to it; the player strikes it.
			Interactable crystal = HeadlessWorld.CreateInteractable("Crystal", player.transform.position + new Vector3(0f, 0f, -3f), Interactable.InteractionType.EffectBased, false,
				HeadlessWorld.CreateModifyResourceEvent(10));
			HeadlessWorld.AddEffectHandler(crystal, new AffectedByDamageCondition());
			crystal.OnInteractableStateChanged += (_entity, _bActive) =>
				Console.WriteLine($"struck: {crystal.name} " + (_bActive ? "activated" : "deactivated") + (_entity != null ? $" by {_entity.name}" : ""));
			EngineLoop.Step();
			crystal.InteractableEffectHandler.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("CrystalStrike", 10f), player, player);
			EngineLoop.Step();

			// A combat encounter to the right: its trigger around the player's way, its enemies
			// ahead of it.
			EntityDataSheet enemyDataSheet = HeadlessWorld.CreateDataSheet("EncounterEnemy", EntityDataEnums.Affiliation.Enemy, 20f, true);
			EncounterObject encounter = HeadlessWorld.CreateCombatEncounter("Encounter", player.transform.position + new Vector3(5f, 0f, 0f), new Vector3(2f, 2f, 4f),
				enemyDataSheet, 50, new[] { new Vector3(-1f, 0f, 5f), new Vector3(1f, 0f, 5f) }, out SingleEntitySpawner[] arSpawners);
			EngineLoop.Step();

			WalkUntil(1f, 0f, () => encounter.eEncounterState != EncounterObject.EncounterState.Inactive);
			EngineLoop.RunFrames(2);

			// The player strikes each enemy with a damage effect group, as an attack applies it.
			ELLEDEX.Entities.Effects.EffectGroup.EntityEffectGroup strike = HeadlessWorld.CreateDamageEffectGroup("Strike", 50f);
			foreach (SingleEntitySpawner spawner in arSpawners)
			{
				if (spawner.SpawnedEntity != null)
				{
					spawner.SpawnedEntity.TryApplyEffectGroup(strike, player, player);
				}
				EngineLoop.RunFrames(2);
			}
			EngineLoop.RunFrames(10);
			Console.WriteLine($"encounter state: {encounter.eEncounterState}");
		}
	}
}
