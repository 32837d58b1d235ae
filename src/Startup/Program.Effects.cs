using System;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Keywords;
using UnityEngine;
using WelroRix.Unity.EventManager;
using static ELLEDEX.Entities.EntityDataEnums;

namespace ELLEDEX.Startup
{
	public static partial class Program
	{
		/// <summary>
		/// Effect groups through the player's and the enemy's effect handlers: a burn ticking on
		/// the enemy and refreshed, a heal kept off enemies by its condition, swift speeding the
		/// player's walk, the enemy's push blocked while the player is immaterial, a burn held back
		/// while the enemy is impervious.
		/// </summary>
		static partial void RunEffectsAndKeywords()
		{
			Entity player = HeadlessWorld.GetPlayerEntity(0);
			Entity enemy = HeadlessWorld.GetFirstEntity(Affiliation.Enemy);
			if (player == null || enemy == null)
			{
				Console.WriteLine("effects: no player or enemy to affect");
				return;
			}

			UnityEventManager<EntityEffectGroupEvent> effectEvents = UnityEventManager<EntityEffectGroupEvent>.Instance;
			UnityEventManager<EntityEvent> entityEvents = UnityEventManager<EntityEvent>.Instance;
			Action<EntityEffectGroupAppliedEvent> onApplied = _event =>
				Console.WriteLine($"effect applied: {_event.m_effectGroupInstance.m_effectGroupSO.name} on {_event.m_effectGroupInstance.EntityTarget.name}");
			Action<EntityEffectGroupRemovedEvent> onRemoved = _event =>
				Console.WriteLine($"effect ended: {_event.m_effectGroupInstance.m_effectGroupSO.name} on {_event.m_effectGroupInstance.EntityTarget.name} after {_event.m_effectGroupInstance.fTimeSinceApplied:0.0} s");
			Action<EntityHitpointModifiedEvent> onHealed = _event =>
			{
				if (_event.m_fActualModifyAmount > 0f)
				{
					Console.WriteLine($"healed: {_event.m_entitySender.name} +{_event.m_fActualModifyAmount}, health {_event.m_entitySender.DataSheetInstance.fHealth}");
				}
			};
			Action<EntityEffectsBlockedEvent> onBlocked = _event =>
				Console.WriteLine($"effect blocked on {_event.m_IEffectHandler.tGetTransform().name}");
			EntityKeywordHandler.ActiveKeywordsChangedEvent onPlayerKeywords = (_keyword, _bApplied) => PrintKeyword(player, _keyword, _bApplied);
			EntityKeywordHandler.ActiveKeywordsChangedEvent onEnemyKeywords = (_keyword, _bApplied) => PrintKeyword(enemy, _keyword, _bApplied);
			effectEvents.AddListener(onApplied);
			effectEvents.AddListener(onRemoved);
			entityEvents.AddListener(onHealed);
			entityEvents.AddListener(onBlocked);
			player.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged += onPlayerKeywords;
			enemy.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged += onEnemyKeywords;

			EntityEffectHandler playerEffects = player.SubComponent<EntityEffectHandler>();
			EntityEffectHandler enemyEffects = enemy.SubComponent<EntityEffectHandler>();

			// The player's burn ticks on the enemy; applied again a second in, it is refreshed
			// to its full two seconds.
			EntityEffectGroup burn = HeadlessWorld.CreateDamageOverTimeEffectGroup("Burn", 10f, Damage.DamageType.Heat, 2f);
			enemyEffects.TryApplyEffectGroup(burn, player, player);
			EngineLoop.RunFrames(60);
			EntityEffectGroup refreshed = enemyEffects.TryApplyEffectGroup(burn, player, player);
			Console.WriteLine($"effect refreshed: {burn.name} on {enemy.name}, {refreshed.fCalculatedDuration - refreshed.fTimeSinceApplied:0.0} s left");
			EngineLoop.RunFrames(130);

			// The heal keeps off enemies, and heals the player.
			EntityEffectGroup heal = HeadlessWorld.PreventOnAffiliation(HeadlessWorld.CreateHealEffectGroup("Heal", 5f, 1f), Affiliation.Enemy);
			if (enemyEffects.TryApplyEffectGroup(heal, enemy, enemy) == null)
			{
				Console.WriteLine($"effect prevented: {heal.name} on {enemy.name} by its condition");
			}
			playerEffects.TryApplyEffectGroup(heal, player, player);
			EngineLoop.RunFrames(70);

			// Swift from a haste effect speeds the player's walk; once it expires the walk is back
			// to normal speed. The walks go left and right, back to the start.
			EntityEffectGroup haste = HeadlessWorld.CreateKeywordEffectGroup("Haste", 0.5f, HeadlessWorld.CreateAsset<SwiftKeyword_SO>("SwiftKeyword"));
			playerEffects.TryApplyEffectGroup(haste, player, player);
			WalkSideways(player, -1f, 30);
			WalkSideways(player, 1f, 45);
			Console.WriteLine($"{player.name} is back at {player.transform.position}");

			// Immaterial moves the player to the immaterial layer and blocks the enemy's push;
			// once it ends the player is solid again, pushed away and pulled back.
			EntityEffectGroup push = HeadlessWorld.CreatePushEffectGroup("Push", 6f);
			EntityEffectGroup phase = HeadlessWorld.CreateKeywordEffectGroup("Phase", 0.5f, HeadlessWorld.CreateAsset<ImmaterialKeyword>("ImmaterialKeyword"));
			playerEffects.TryApplyEffectGroup(phase, player, player);
			Console.WriteLine($"{player.name} is on layer {LayerMask.LayerToName(player.gameObject.layer)}");
			Push(player, push, enemy);
			Console.WriteLine($"{player.name} is on layer {LayerMask.LayerToName(player.gameObject.layer)}");
			Push(player, push, enemy);
			Push(player, HeadlessWorld.CreatePushEffectGroup("Pull", -6f), enemy);

			// While impervious the enemy takes no burn; the burn's ticks resume once it ends.
			EntityEffectGroup shield = HeadlessWorld.CreateKeywordEffectGroup("Shield", 1f, HeadlessWorld.CreateAsset<ImperviousKeyword>("ImperviousKeyword"));
			enemyEffects.TryApplyEffectGroup(shield, enemy, enemy);
			enemyEffects.TryApplyEffectGroup(burn, player, player);
			EngineLoop.RunFrames(130);

			effectEvents.RemoveListener(onApplied);
			effectEvents.RemoveListener(onRemoved);
			entityEvents.RemoveListener(onHealed);
			entityEvents.RemoveListener(onBlocked);
			player.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged -= onPlayerKeywords;
			enemy.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged -= onEnemyKeywords;
		}

		private static void PrintKeyword(Entity _entity, KeywordImplementationBase _keyword, bool _bApplied)
		{
			Console.WriteLine($"keyword {(_bApplied ? "gained" : "lost")}: {_keyword.KeywordBase.name} on {_entity.name}");
		}

		/// <summary>
		/// Walks the entity sideways with player 0's input for _iFrames, prints its speed at the
		/// end, then lets it stop.
		/// </summary>
		private static void WalkSideways(Entity _entity, float _fDirection, int _iFrames)
		{
			Walk(_fDirection, 0f, _iFrames);
			Console.WriteLine($"{_entity.name} walks at {_entity.GetComponent<Rigidbody>().velocity.magnitude:0.0} m/s");
			Walk(0f, 0f, 30);
		}

		/// <summary>
		/// Applies the push group of _owner to the entity and prints where it has come to rest a
		/// second later.
		/// </summary>
		private static void Push(Entity _entity, EntityEffectGroup _push, Entity _owner)
		{
			Vector3 v3Start = _entity.transform.position;
			_entity.SubComponent<EntityEffectHandler>().TryApplyEffectGroup(_push, _owner, _owner);
			EngineLoop.RunFrames(60);
			Vector3 v3End = _entity.transform.position;
			Console.WriteLine($"{_push.name}: {_entity.name} " + (v3End == v3Start ? $"stays at {v3End}" : $"moved from {v3Start} to {v3End}"));
		}
	}
}
