using System;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.EntityAbilities.Spells;
using UnityEngine;
using static ELLEDEX.Entities.EntityDataEnums;

namespace ELLEDEX.Startup
{
	public static partial class Program
	{
		/// <summary>
		/// Player 0 casts a projectile spell from its first spell slot at the enemy in front of
		/// it, presses again while the ability cooldown runs and then holds the button until the
		/// cooldown is over; the enemy then uses an area ability around itself.
		/// </summary>
		static partial void RunAbilities()
		{
			Entity player = HeadlessWorld.GetPlayerEntity(0);
			Entity enemy = HeadlessWorld.GetFirstEntity(Affiliation.Enemy);
			if (player == null || enemy == null)
			{
				Console.WriteLine("abilities: no player or enemy");
				return;
			}

			HeadlessWorld.AddAbilities(1f);
			SpellAbility bolt = HeadlessWorld.CreateProjectileSpell("PlayerBolt", 5f, 1.5f, 0.25f);
			HeadlessWorld.EquipPlayerSpell(0, bolt, SpellSelectionPreset.SpellSlot.Slot1);

			int iCasts = 0;
			void OnActivated(AbilityUsageData _abilityUsageData)
			{
				iCasts++;
				Console.WriteLine($"cast: {_abilityUsageData.OwnerEntity.name} uses {_abilityUsageData.Ability.name} at {Time.time:0.00} s");
			}
			void OnHitByProjectile(Projectile _projectile)
			{
				Console.WriteLine($"hit: a projectile hits {enemy.name}");
			}
			EntityAbilityHandler playerAbilities = player.SubComponent<EntityAbilityHandler>();
			EntityAbilityHandler enemyAbilities = enemy.SubComponent<EntityAbilityHandler>();
			playerAbilities.OnActivatedAbility += OnActivated;
			enemyAbilities.OnActivatedAbility += OnActivated;
			enemy.OnEntityHitByProjectile += OnHitByProjectile;

			// A press of the first spell button, then half a second.
			PressButton("Spell1");
			RunInputFrames(30);

			// Pressed again while the cooldown runs: no cast sequence starts.
			int iCastsBefore = iCasts;
			PressButton("Spell1");
			Console.WriteLine($"spell 1 pressed again at {Time.time:0.00} s: {(iCasts == iCastsBefore ? "no cast, on cooldown" : "cast")}");
			RunInputFrames(10);

			// Held: the waiting cast starts once the cooldown is over and repeats after each
			// recovery while the button is down.
			PressButton("Spell1", 40);
			RunInputFrames(60);
			Console.WriteLine($"{player.name} cast {iCasts} times; {enemy.name} has {enemy.DataSheetInstance.fHealth} health");

			// The enemy uses an ability through its ability handler: the area around it hurts
			// the player beside it, not the enemy itself.
			AbilityBase nova = HeadlessWorld.CreateAreaAbility<AbilityBase>("EnemyNova", AbilityBase.AbilityType.EntityAbility, 5f, 2.5f, 0.25f);
			bool bStarted = HeadlessWorld.UseAbility(enemy, nova);
			RunInputFrames(30);
			Console.WriteLine($"{enemy.name} {(bStarted ? "used" : "could not use")} {nova.name}; {player.name} has {player.DataSheetInstance.fHealth} health");

			playerAbilities.OnActivatedAbility -= OnActivated;
			enemyAbilities.OnActivatedAbility -= OnActivated;
			enemy.OnEntityHitByProjectile -= OnHitByProjectile;
		}
	}
}
