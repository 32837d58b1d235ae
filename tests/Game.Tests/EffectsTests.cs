using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.EntityMovement;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Keywords;
using ELLEDEX.Startup;
using ELLEDEX.World;
using UnityEngine;
using WelroRix.Unity.EventManager;
using Xunit;
using static ELLEDEX.Entities.EntityDataEnums;

namespace Game.Tests
{
	/// <summary>
	/// Effect groups and the keywords they grant, applied through the entities' effect handlers in
	/// the start's world: the player at the origin, the enemy five metres in front of it.
	/// </summary>
	public class EffectsTests : GameTestBase
	{
		private readonly Entity m_player;
		private readonly Entity m_enemy;
		private readonly List<EntityTakeDamageEvent> m_liDamage = new List<EntityTakeDamageEvent>();

		public EffectsTests()
		{
			m_player = StartWorld(out SingleEntitySpawner enemySpawner);
			m_enemy = enemySpawner.SpawnedEntity;
			UnityEventManager<EntityEvent>.Instance.AddListener<EntityTakeDamageEvent>(m_liDamage.Add);
		}

		/// <summary>
		/// A burn deals its damage over its duration, a share every half second tick, and leaves
		/// the target when the duration is over, recorded in the removal timeline.
		/// </summary>
		[Fact]
		public void BurnTicksItsDamageOverItsDurationThenExpires()
		{
			EntityEffectGroup burn = HeadlessWorld.CreateDamageOverTimeEffectGroup("Burn", 10f, Damage.DamageType.Heat, 2f);
			EntityEffectHandler effects = m_enemy.SubComponent<EntityEffectHandler>();

			effects.TryApplyEffectGroup(burn, m_player, m_player);
			EngineLoop.RunFrames(100);
			Assert.True(effects.bHasEffectGroup(burn));

			EngineLoop.RunFrames(30);
			Assert.False(effects.bHasEffectGroup(burn));
			Assert.True(effects.bHasEffectGroupInTimeline(burn));
			Assert.Equal(new[] { 2.5f, 2.5f, 2.5f, 2.5f }, m_liDamage.Select(_damage => _damage.m_fTotalActualDamage));
			Assert.All(m_liDamage, _damage => Assert.Equal(Damage.DamageType.Heat, _damage.m_eDamageType));
			Assert.Equal(40f, m_enemy.DataSheetInstance.fHealth);
			Assert.Empty(m_liLoggedExceptions);
		}

		/// <summary>
		/// Applied again by the same owner, the group is refreshed only with a duration longer than
		/// what is left; applied by another owner, a second instance stacks.
		/// </summary>
		[Fact]
		public void ReappliedGroupRefreshesForSameOwnerAndStacksForAnother()
		{
			EntityEffectGroup burn = HeadlessWorld.CreateDamageOverTimeEffectGroup("Burn", 10f, Damage.DamageType.Heat, 2f);
			EntityEffectHandler effects = m_enemy.SubComponent<EntityEffectHandler>();
			EntityEffectGroup instance = effects.TryApplyEffectGroup(burn, m_player, m_player);
			EngineLoop.RunFrames(60);

			Assert.Same(instance, effects.TryApplyEffectGroup(burn, m_player, m_player, _fDurationOverride: 0.5f));
			Assert.InRange(instance.fTimeSinceApplied, 0.9f, 1.1f);

			Assert.Same(instance, effects.TryApplyEffectGroup(burn, m_player, m_player));
			Assert.Equal(0f, instance.fTimeSinceApplied);

			EntityEffectGroup stacked = effects.TryApplyEffectGroup(burn, m_enemy, m_enemy);
			Assert.NotSame(instance, stacked);
			Assert.Equal(2, effects.liActiveEffectGroupInstances.Count(_group => _group.m_effectGroupSO == burn));
		}

		/// <summary>
		/// Immaterial granted by an effect group puts the player on the immaterial layer and keeps
		/// pushes off it; when the group ends the keyword goes, the player is grounded and pushable.
		/// </summary>
		[Fact]
		public void ImmaterialFromEffectGroupChangesLayerAndBlocksPushUntilGroupEnds()
		{
			EntityEffectHandler effects = m_player.SubComponent<EntityEffectHandler>();
			EntityEffectGroup phase = HeadlessWorld.CreateKeywordEffectGroup("Phase", 0.5f, HeadlessWorld.CreateAsset<ImmaterialKeyword>("ImmaterialKeyword"));
			EntityEffectGroup push = HeadlessWorld.CreatePushEffectGroup("Push", 6f);

			effects.TryApplyEffectGroup(phase, m_player, m_player);
			effects.TryApplyEffectGroup(push, m_enemy, m_enemy);
			EngineLoop.RunFrames(10);
			Assert.True(m_player.bHasKeyword<ImmaterialKeyword>());
			Assert.Equal(HeadlessWorld.c_iImmaterialLayer, m_player.gameObject.layer);
			Assert.Equal(0f, m_player.transform.position.z, 3);

			EngineLoop.RunFrames(30);
			Assert.False(effects.bHasEffectGroup(phase));
			Assert.False(m_player.bHasKeyword<ImmaterialKeyword>());
			Assert.False(m_player.bIsImmaterial);
			Assert.Equal(HeadlessWorld.c_iGroundedLayer, m_player.gameObject.layer);

			effects.TryApplyEffectGroup(push, m_enemy, m_enemy);
			EngineLoop.RunFrames(60);
			Assert.True(m_player.transform.position.z < -0.5f);
			Assert.Empty(m_liLoggedExceptions);
		}

		/// <summary>
		/// A push drives the target away from the group's owner until its movement stops it; the
		/// inverted push pulls it back as far.
		/// </summary>
		[Fact]
		public void PushDrivesTargetAwayFromOwnerAndPullBringsItBack()
		{
			EntityEffectHandler effects = m_player.SubComponent<EntityEffectHandler>();

			effects.TryApplyEffectGroup(HeadlessWorld.CreatePushEffectGroup("Push", 6f), m_enemy, m_enemy);
			EngineLoop.RunFrames(60);
			Vector3 v3Pushed = m_player.transform.position;
			Assert.InRange(v3Pushed.z, -1.2f, -0.5f);
			Assert.Equal(0f, v3Pushed.x, 3);

			effects.TryApplyEffectGroup(HeadlessWorld.CreatePushEffectGroup("Pull", -6f), m_enemy, m_enemy);
			EngineLoop.RunFrames(60);
			Assert.Equal(0f, m_player.transform.position.z, 1);
		}

		/// <summary>
		/// Swift from two haste groups speeds the player's walk by the swift modifier while either
		/// lasts; the walk is back to its pattern's speed once both have ended.
		/// </summary>
		[Fact]
		public void SwiftSpeedsWalkWhileAnyGroupGrantsIt()
		{
			EntityEffectHandler effects = m_player.SubComponent<EntityEffectHandler>();
			SwiftKeyword_SO swift = HeadlessWorld.CreateAsset<SwiftKeyword_SO>("SwiftKeyword");
			effects.TryApplyEffectGroup(HeadlessWorld.CreateKeywordEffectGroup("Haste", 0.5f, swift), m_player, m_player);
			effects.TryApplyEffectGroup(HeadlessWorld.CreateKeywordEffectGroup("LongHaste", 1f, swift), m_player, m_player);

			Assert.Equal(7.5f, fWalkSpeed(45), 2);
			Assert.True(m_player.bHasKeyword<SwiftKeyword_SO>());
			Assert.Equal(5f, fWalkSpeed(30), 2);
			Assert.False(m_player.bHasKeyword<SwiftKeyword_SO>());
		}

		/// <summary>
		/// An impervious enemy blocks the burn's damage and the blocker's message event is sent;
		/// once impervious ends the burn's ticks resume for the rest of its duration.
		/// </summary>
		[Fact]
		public void ImperviousBlocksBurnWithMessageAndBurnResumesWhenItEnds()
		{
			List<EntityEffectsBlockedEvent> liBlocked = new List<EntityEffectsBlockedEvent>();
			UnityEventManager<EntityEvent>.Instance.AddListener<EntityEffectsBlockedEvent>(liBlocked.Add);
			EntityEffectHandler effects = m_enemy.SubComponent<EntityEffectHandler>();

			effects.TryApplyEffectGroup(HeadlessWorld.CreateKeywordEffectGroup("Shield", 1f, HeadlessWorld.CreateAsset<ImperviousKeyword>("ImperviousKeyword")), m_enemy, m_enemy);
			effects.TryApplyEffectGroup(HeadlessWorld.CreateDamageOverTimeEffectGroup("Burn", 10f, Damage.DamageType.Heat, 2f), m_player, m_player);
			EntityEffectsBlockedEvent blocked = Assert.Single(liBlocked);
			Assert.Same(effects, blocked.m_IEffectHandler);
			Assert.NotNull(blocked.messageData);

			EngineLoop.RunFrames(55);
			Assert.Empty(m_liDamage);

			EngineLoop.RunFrames(75);
			Assert.Equal(2, m_liDamage.Count);
			Assert.Equal(45f, m_enemy.DataSheetInstance.fHealth);
			Assert.Empty(m_liLoggedExceptions);
		}

		/// <summary>
		/// A heal whose prevent condition names enemies is refused on the enemy and heals the
		/// player on every tick.
		/// </summary>
		[Fact]
		public void HealPreventedOnEnemyByConditionHealsPlayer()
		{
			EntityEffectGroup heal = HeadlessWorld.PreventOnAffiliation(HeadlessWorld.CreateHealEffectGroup("Heal", 5f, 1f), Affiliation.Enemy);
			m_player.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Hit", 20f), m_enemy, m_enemy);

			Assert.Null(m_enemy.SubComponent<EntityEffectHandler>().TryApplyEffectGroup(heal, m_enemy, m_enemy));
			Assert.False(m_enemy.SubComponent<EntityEffectHandler>().bHasEffectGroup(heal));

			Assert.NotNull(m_player.SubComponent<EntityEffectHandler>().TryApplyEffectGroup(heal, m_player, m_player));
			EngineLoop.RunFrames(70);
			Assert.Equal(90f, m_player.DataSheetInstance.fHealth);
			Assert.Empty(m_liLoggedExceptions);
		}

		/// <summary>
		/// A timeless enemy cancels the game's slow motion, but when the game is paused (time
		/// scale 0) it stays at its normal time scale of 1 rather than an endless one.
		/// </summary>
		[Fact]
		public void TimelessEnemyKeepsNormalTimeScaleWhenGameIsPaused()
		{
			EntityEffectHandler effects = m_enemy.SubComponent<EntityEffectHandler>();
			effects.TryApplyEffectGroup(HeadlessWorld.CreateKeywordEffectGroup("Timeless", 0.5f, HeadlessWorld.CreateAsset<TimelessKeyword>("TimelessKeyword")), m_enemy, m_enemy);
			EngineLoop.RunFrames(1);
			Assert.True(m_enemy.bHasKeyword<TimelessKeyword>());

			GameTime.SetGameTimeScale(0.5f, 0f);
			Assert.Equal(2f, m_enemy.fTimeScale);
			GameTime.SetGameTimeScale(0f, 0f);
			Assert.Equal(1f, m_enemy.fTimeScale);

			GameTime.SetGameTimeScale(1f, 0f);
			EngineLoop.RunFrames(40);
			Assert.False(m_enemy.bHasKeyword<TimelessKeyword>());
			Assert.Empty(m_liLoggedExceptions);
		}

		/// <summary>
		/// Timeless lets only damage and special effects through: a push does not move the
		/// timeless player, and pushes it again once timeless has ended.
		/// </summary>
		[Fact]
		public void TimelessBlocksPushUntilItEnds()
		{
			EntityEffectHandler effects = m_player.SubComponent<EntityEffectHandler>();
			EntityEffectGroup push = HeadlessWorld.CreatePushEffectGroup("Push", 6f);
			effects.TryApplyEffectGroup(HeadlessWorld.CreateKeywordEffectGroup("Timeless", 0.5f, HeadlessWorld.CreateAsset<TimelessKeyword>("TimelessKeyword")), m_player, m_player);

			effects.TryApplyEffectGroup(push, m_enemy, m_enemy);
			EngineLoop.RunFrames(10);
			Assert.True(m_player.bHasKeyword<TimelessKeyword>());
			Assert.Equal(0f, m_player.transform.position.z, 3);

			EngineLoop.RunFrames(30);
			Assert.False(m_player.bHasKeyword<TimelessKeyword>());
			effects.TryApplyEffectGroup(push, m_enemy, m_enemy);
			EngineLoop.RunFrames(60);
			Assert.True(m_player.transform.position.z < -0.5f);
			Assert.Empty(m_liLoggedExceptions);
		}

		/// <summary>
		/// A transmute group listing the same material twice turns the enemy into that material.
		/// </summary>
		[Fact]
		public void TransmuteListingSameMaterialTwiceAppliesIt()
		{
			EntityMaterialData stone = HeadlessWorld.CreateAsset<EntityMaterialData>("Stone");
			EntityEffectGroup toStone = HeadlessWorld.CreateKeywordEffectGroup("ToStone", 1f, HeadlessWorld.CreateAsset<TransmuteKeyword>("TransmuteKeyword"));
			List<KeywordParameter> liParameters = ((KeywordEffectGroupEntry)toStone.liEffects[0]).Effect.liApplyKeywords[0].m_liParameters;
			liParameters.Add(new KeywordParameter(stone));
			liParameters.Add(new KeywordParameter(stone));

			m_enemy.SubComponent<EntityEffectHandler>().TryApplyEffectGroup(toStone, m_enemy, m_enemy);
			EngineLoop.RunFrames(1);
			Assert.Same(stone, m_enemy.DataSheetInstance.MaterialData);
			Assert.Empty(m_liLoggedExceptions);
		}

		/// <summary>
		/// A heat resistance listing the same parameter twice, granted while a ward blocks it,
		/// halves the burn's heat damage once when the ward ends, not twice.
		/// </summary>
		[Fact]
		public void BlockedResistanceListingSameParameterTwiceAppliesOnceWhenUnblocked()
		{
			EntityEffectHandler effects = m_enemy.SubComponent<EntityEffectHandler>();
			HeatResistantKeyword heatResistant = HeadlessWorld.CreateAsset<HeatResistantKeyword>("HeatResistantKeyword");
			SetField(heatResistant, "m_fDamageMultiplier", 0.5f);
			SetField(heatResistant, "m_eDamageType", Damage.DamageType.Heat);
			EntityEffectGroup ward = HeadlessWorld.CreateKeywordEffectGroup("Ward", 0.5f);
			((KeywordEffectGroupEntry)ward.liEffects[0]).Effect.liBlockKeywords.Add(heatResistant);
			EntityEffectGroup resistance = HeadlessWorld.CreateKeywordEffectGroup("Resistance", 5f, heatResistant);
			List<KeywordParameter> liParameters = ((KeywordEffectGroupEntry)resistance.liEffects[0]).Effect.liApplyKeywords[0].m_liParameters;
			liParameters.Add(new KeywordParameter(Damage.DamageType.Heat));
			liParameters.Add(new KeywordParameter(Damage.DamageType.Heat));

			effects.TryApplyEffectGroup(ward, m_enemy, m_enemy);
			EngineLoop.RunFrames(1);
			effects.TryApplyEffectGroup(resistance, m_enemy, m_enemy);
			EngineLoop.RunFrames(40);
			Assert.False(effects.bHasEffectGroup(ward));
			Assert.True(m_enemy.bHasKeyword<HeatResistantKeyword>());

			effects.TryApplyEffectGroup(HeadlessWorld.CreateDamageOverTimeEffectGroup("Burn", 10f, Damage.DamageType.Heat, 2f), m_player, m_player);
			EngineLoop.RunFrames(40);
			Assert.Equal(1.25f, m_liDamage[0].m_fTotalActualDamage, 3);
			Assert.Empty(m_liLoggedExceptions);
		}

		/// <summary>
		/// Walks player 0 sideways by input for _iFrames and returns its speed.
		/// </summary>
		private float fWalkSpeed(int _iFrames)
		{
			Walk("MoveHorizontal", 1f, _iFrames);
			return m_player.GetComponent<Rigidbody>().velocity.magnitude;
		}

		/// <summary>
		/// With a burn from each of two owners on the enemy, the group is still found on it after
		/// the shorter burn has ended.
		/// </summary>
		[Fact]
		public void GroupIsStillFoundWhileAnotherOwnersInstanceLasts()
		{
			EntityEffectGroup burn = HeadlessWorld.CreateDamageOverTimeEffectGroup("Burn", 10f, Damage.DamageType.Heat, 2f);
			EntityEffectHandler effects = m_enemy.SubComponent<EntityEffectHandler>();
			effects.TryApplyEffectGroup(burn, m_player, m_player, _fDurationOverride: 0.5f);
			effects.TryApplyEffectGroup(burn, m_enemy, m_enemy);
			EngineLoop.RunFrames(60);

			Assert.Single(effects.liActiveEffectGroupInstances, _group => _group.m_effectGroupSO == burn);
			Assert.True(effects.bHasEffectGroup(burn));
		}

		/// <summary>
		/// A movement pattern override of lower priority waits behind the active one, and takes
		/// over once that one is removed.
		/// </summary>
		[Fact]
		public void LowerPriorityMovementPatternOverrideWaitsBehindActiveOne()
		{
			EntityMovementPattern immobilized = HeadlessWorld.CreateMovementPattern("Immobilized");
			EntityMovementPattern hastened = HeadlessWorld.CreateMovementPattern("Hastened");

			m_player.AddMovementPatternOverride(immobilized, 10);
			m_player.AddMovementPatternOverride(hastened, 2);
			Assert.Same(immobilized, m_player.DataSheetInstance.MovementPattern);

			m_player.RemoveMovementPatternOverride(immobilized, 10);
			Assert.Same(hastened, m_player.DataSheetInstance.MovementPattern);
		}

		/// <summary>
		/// A second group granting a keyword the enemy already has, with another parameter,
		/// applies its own parameter: the enemy takes the second transmute's material.
		/// </summary>
		[Fact]
		public void SecondTransmuteGroupAppliesItsOwnMaterial()
		{
			EntityEffectHandler effects = m_enemy.SubComponent<EntityEffectHandler>();
			TransmuteKeyword transmute = HeadlessWorld.CreateAsset<TransmuteKeyword>("TransmuteKeyword");
			EntityMaterialData stone = HeadlessWorld.CreateAsset<EntityMaterialData>("Stone");
			EntityMaterialData metal = HeadlessWorld.CreateAsset<EntityMaterialData>("Metal");
			EntityEffectGroup toStone = HeadlessWorld.CreateKeywordEffectGroup("ToStone", 1f, transmute);
			((KeywordEffectGroupEntry)toStone.liEffects[0]).Effect.liApplyKeywords[0].m_liParameters.Add(new KeywordParameter(stone));
			EntityEffectGroup toMetal = HeadlessWorld.CreateKeywordEffectGroup("ToMetal", 1f, transmute);
			((KeywordEffectGroupEntry)toMetal.liEffects[0]).Effect.liApplyKeywords[0].m_liParameters.Add(new KeywordParameter(metal));

			effects.TryApplyEffectGroup(toStone, m_enemy, m_enemy);
			EngineLoop.RunFrames(1);
			Assert.Same(stone, m_enemy.DataSheetInstance.MaterialData);

			effects.TryApplyEffectGroup(toMetal, m_enemy, m_enemy);
			EngineLoop.RunFrames(1);
			Assert.Same(metal, m_enemy.DataSheetInstance.MaterialData);
			Assert.Empty(m_liLoggedExceptions);
		}

		/// <summary>
		/// A temporary movement modifier that lifts friction, asked for while an earlier one without
		/// it is still running, gives friction and deceleration back once the speed has recovered.
		/// </summary>
		[Fact]
		public void TemporaryModifierAskedForMidwayRestoresFrictionWhenOver()
		{
			EntityCharacterController controller = m_player.SubComponent<EntityCharacterController>();

			controller.SetTemporaryMovementModifier(1f, false);
			EngineLoop.RunFrames(10);
			controller.SetTemporaryMovementModifier(1f, true);
			Assert.True(controller.bDisableFriction);

			EngineLoop.RunFrames(120);
			Assert.False(controller.bDisableFriction);
			Assert.False(controller.bDisableDeceleration);
		}

		/// <summary>
		/// A look without a visual, as a mimic of such a data sheet gives, takes the enemy's visual
		/// away; going back to its own look gives it a live visual again.
		/// </summary>
		[Fact]
		public void VisualOverrideWithoutVisualThenRevertLeavesLiveVisual()
		{
			EntityVisualComponent visualComponent = m_enemy.SubComponent<EntityVisualComponent>();

			m_enemy.OverrideVisual(null, false);
			EngineLoop.RunFrames(2);
			Assert.Null(visualComponent.Visuals);

			m_enemy.OverrideVisual(m_enemy.DataSheet.VisualDataSO, true);
			EngineLoop.RunFrames(2);
			Assert.True(visualComponent.Visuals.gameObject.activeInHierarchy);
			Assert.Empty(m_liLoggedExceptions);
		}
	}
}
