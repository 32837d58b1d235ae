using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ELLEDEX.AbilityArea;
using ELLEDEX.Artifacts;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.GameConstants;
using ELLEDEX.Startup;
using UnityEngine;
using WelroRix.Unity.EventManager;
using Xunit;

namespace Game.Tests
{
	public class DropsTests : GameTestBase
	{
		/// <summary>
		/// An enemy with a drop table, struck down through the damage effect path, drops each
		/// pool's entry through its drop component and the drop manager: the coins 16 splits
		/// into and the container's artifact, launched as drop objects.
		/// </summary>
		[Fact]
		public void DefeatedEntityDropsWhatItsTableGives()
		{
			Entity player = CreateWorld();
			ArtifactData artifact = CreateUnlockedArtifact();
			List<(DropEntry.DropType, int, IAbilityArtifact)> liDropped = ListenToDrops();

			SingleEntitySpawner looter = SpawnLooter(HeadlessWorld.CreateDropTable("Drops",
				new[] { HeadlessWorld.CreateCurrencyEntry(16) },
				new[] { HeadlessWorld.CreateArtifactEntry(HeadlessWorld.CreateArtifactContainer("Container", artifact)) }));
			looter.SpawnedEntity.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 20f), player, player);
			EngineLoop.RunFrames(2);

			Assert.True(looter.bEntityDefeated);
			Assert.Equal(new[] { (DropEntry.DropType.Currency, 3, (IAbilityArtifact)null), (DropEntry.DropType.Artifact, 1, artifact) }, liDropped);
			Assert.Equal(4, Object.FindObjectsOfType<DropObject>().Length);
		}

		/// <summary>
		/// Coins dropped beside the player fly to it once landed and add their worth to the
		/// player's currency: 67 comes as coins of 50, 10, 5, 1 and 1.
		/// </summary>
		[Fact]
		public void PickedUpCoinsAddTheirWorthToCurrency()
		{
			Entity player = CreateWorld();
			List<int> liPickedUp = new List<int>();
			UnityEventManager<DropEvent>.Instance.AddListener<DropPickUpEvent>(_event => liPickedUp.Add(_event.m_iResourceValue));
			int iCurrency = PlayerEntityController.StaticPlayerResources.iCurrency;

			DropManager.Instance.SpawnSingleDrop(HeadlessWorld.CreateCurrencyEntry(67), player.transform.position + Vector3.right);
			EngineLoop.RunFrames(180);

			Assert.Equal(new[] { 1, 1, 5, 10, 50 }, liPickedUp.OrderBy(_i => _i));
			Assert.Equal(iCurrency + 67, PlayerEntityController.StaticPlayerResources.iCurrency);
			Assert.Empty(Object.FindObjectsOfType<DropObject>());
		}

		/// <summary>
		/// A picked up artifact reaches the player's artifact data, and through the entity's
		/// artifact sub component it changes the data of the ability it modifies when chosen.
		/// </summary>
		[Fact]
		public void PickedUpArtifactReachesPlayerAndModifiesItsAbility()
		{
			Entity player = CreateWorld();
			ArtifactData artifact = CreateUnlockedArtifact();
			PlayerEntityController controller = EntityPossessionManager.Instance.GetPlayerController(0);

			DropManager.Instance.SpawnSingleDrop(HeadlessWorld.CreateArtifactEntry(HeadlessWorld.CreateArtifactContainer("Container", artifact)), player.transform.position + Vector3.right);
			EngineLoop.RunFrames(180);

			Assert.True(controller.PlayerArtifactData.bHasArtifact(artifact));
			AbilityUsageData usageData = new AbilityUsageData();
			usageData.SetAbilityGetter(artifact.ModifyAbility, player.SubComponent<EntityArtifacts>());
			Assert.Equal(15f, artifact.ModifyAbility.TargetingData.m_fMaxAimRange);
			Assert.Equal(25f, usageData.TargetingData.m_fMaxAimRange);
		}

		/// <summary>
		/// An artifact lying in the level goes to the player that walks into it, and is gone.
		/// </summary>
		[Fact]
		public void ArtifactObjectGoesToPlayerWalkingIntoIt()
		{
			Entity player = CreateWorld();
			ArtifactData artifact = HeadlessWorld.CreateArtifact("Artifact", HeadlessWorld.CreateAbility("Bolt"), 25f);
			ArtifactObject artifactObject = HeadlessWorld.CreateArtifactObject(artifact, player.transform.position + new Vector3(2f, 0.5f, 0f));

			Walk("MoveHorizontal", 1f, 50);
			RunInputFrames(10);

			Assert.True(EntityPossessionManager.Instance.GetPlayerController(0).PlayerArtifactData.bHasArtifact(artifact));
			Assert.True(artifactObject == null);
		}

		/// <summary>
		/// An entry without a chance always drops, whatever its percentage; one with a chance
		/// drops when the roll is under it, so 0 % never and 100 % always.
		/// </summary>
		[Theory]
		[InlineData(false, 0f, true)]
		[InlineData(true, 0f, false)]
		[InlineData(true, 100f, true)]
		public void DropChanceDecidesWhetherAnEntryDrops(bool _bHasChance, float _fChance, bool _bDrops)
		{
			CreateWorld();
			DropEntry entry = HeadlessWorld.CreateCurrencyEntry(5);
			SetField(entry.DropBase, "m_bHasDropChance", _bHasChance);
			SetField(entry.DropBase, "m_fDropChancePercentage", _fChance);

			RuntimeDropDataCollection drops = DropManager.Instance.DetermineDrops(HeadlessWorld.CreateDropTable("Drops", new[] { entry }), new RandomSeedData(7));

			Assert.Equal(_bDrops, drops != null && drops.m_liDropData.Single().Drop == entry);
		}

		/// <summary>
		/// A pool drops one of its entries, picked by the seed, so the same seed picks the same
		/// entry again.
		/// </summary>
		[Fact]
		public void PoolDropsOneEntryPickedBySeed()
		{
			CreateWorld();
			DropTable dropTable = HeadlessWorld.CreateDropTable("Drops", Enumerable.Range(1, 5).Select(_i => HeadlessWorld.CreateCurrencyEntry(_i)).ToArray());

			List<DropEntry> liPicks = new List<DropEntry>();
			for (int iSeed = 0; iSeed < 8; iSeed++)
			{
				RuntimeDropDataCollection drops = DropManager.Instance.DetermineDrops(dropTable, new RandomSeedData(iSeed));
				liPicks.Add(drops.m_liDropData.Single().Drop);
				Assert.Same(liPicks[iSeed], DropManager.Instance.DetermineDrops(dropTable, new RandomSeedData(iSeed)).m_liDropData.Single().Drop);
			}
			Assert.True(liPicks.Distinct().Count() > 1);
		}

		/// <summary>
		/// A container drops only artifacts of abilities the player has unlocked, and each only
		/// once: a dropped artifact is blocked from later drops.
		/// </summary>
		[Fact]
		public void ArtifactDropsOnlyUnlockedArtifactsOnce()
		{
			CreateWorld();
			ArtifactData artifact = HeadlessWorld.CreateArtifact("Artifact", HeadlessWorld.CreateAbility("Locked"), 25f);
			ArtifactDrop drop = new ArtifactDrop(HeadlessWorld.CreateArtifactContainer("Container", artifact));
			int Roll() => drop.iGetDropAmountAndDropObjects(new List<DropBase>(), new List<DropObject>(), new RandomSeedData(1));

			Assert.Equal(0, Roll());
			PlayerEntityController.UnlockAbility(artifact.ModifyAbility);
			Assert.Equal(1, Roll());
			Assert.Same(artifact, drop.SelectedArtifactData);
			Assert.Equal(0, Roll());
		}

		/// <summary>
		/// An entity that leaves by despawning or falling into a kill zone drops nothing.
		/// </summary>
		[Theory]
		[InlineData(EntityDestroyData.DestroyReason.Despawn)]
		[InlineData(EntityDestroyData.DestroyReason.KillZone)]
		public void EntityLeavingWithoutDefeatDropsNothing(EntityDestroyData.DestroyReason _eReason)
		{
			CreateWorld();
			List<(DropEntry.DropType, int, IAbilityArtifact)> liDropped = ListenToDrops();
			SingleEntitySpawner looter = SpawnLooter(HeadlessWorld.CreateDropTable("Drops", new[] { HeadlessWorld.CreateCurrencyEntry(16) }));

			looter.SpawnedEntity.DestroyEntity(new EntityDestroyData(_eReason), false);
			EngineLoop.RunFrames(2);

			Assert.True(looter.bEntityDestroyed);
			Assert.Empty(liDropped);
			Assert.Empty(Object.FindObjectsOfType<DropObject>());
		}

		/// <summary>
		/// The start's world (its drop constants, and the artifact sub component on the player)
		/// with a fixed seed.
		/// </summary>
		private static Entity CreateWorld()
		{
			Entity player = StartWorld();
			HeadlessWorld.SetUpRandomSeed("DROP");
			return player;
		}

		private static ArtifactData CreateUnlockedArtifact()
		{
			ArtifactData artifact = HeadlessWorld.CreateArtifact("Artifact", HeadlessWorld.CreateAbility("Bolt"), 25f);
			PlayerEntityController.UnlockAbility(artifact.ModifyAbility);
			return artifact;
		}

		/// <summary>
		/// An enemy with the drop table, three metres right of the player.
		/// </summary>
		private static SingleEntitySpawner SpawnLooter(DropTable _dropTable)
		{
			return Spawn(HeadlessWorld.CreateLooterDataSheet("Looter", _dropTable), new Vector3(3f, 0f, 0f));
		}

		/// <summary>
		/// Each dropped entry as type, object count and artifact, copied as the drops are made.
		/// </summary>
		private static List<(DropEntry.DropType, int, IAbilityArtifact)> ListenToDrops()
		{
			List<(DropEntry.DropType, int, IAbilityArtifact)> liDropped = new List<(DropEntry.DropType, int, IAbilityArtifact)>();
			UnityEventManager<DropEvent>.Instance.AddListener<DropDataCreatedEvent>(_event => liDropped.AddRange(_event.m_liDropData.Select(_data =>
				(_data.Drop.eDropType, _data.m_iDropAmount, (_data.m_liDropBases.FirstOrDefault() as ArtifactDrop)?.SelectedArtifactData))));
			return liDropped;
		}

		/// <summary>
		/// An artifact with an area preset for the ability's minimum power level gives the
		/// player's use of the ability the preset's area; the ability asset keeps its own.
		/// </summary>
		[Fact]
		public void ArtifactAreaPresetReplacesTheAbilityArea()
		{
			Entity player = CreateWorld();
			ArtifactData artifact = CreateUnlockedArtifact();
			AbilityAreaPreset preset = ScriptableObject.CreateInstance<AbilityAreaPreset>();
			SetField(preset, "m_areaData", new AbilityAreaData { eAreaType = AbilityAreaData.AreaType.Box, AreaShape = new BoxAbilityArea(), eDuration = AbilityAreaData.Duration.Lingering, fLingerDuration = 3f });
			SetField(artifact, "m_minArtifactAreaPreset", preset);
			EntityPossessionManager.Instance.GetPlayerController(0).AddArtifact(artifact, ArtifactChangeSource.Pickup);

			AbilityUsageData usageData = new AbilityUsageData();
			usageData.SetAbilityGetter(artifact.ModifyAbility, player.SubComponent<EntityArtifacts>());

			Assert.Equal(AbilityAreaData.AreaType.Box, usageData.AreaData.eAreaType);
			Assert.Equal(AbilityAreaData.Duration.Lingering, usageData.AreaData.eDuration);
			Assert.Equal(3f, usageData.AreaData.fLingerDuration);
			Assert.Equal(AbilityAreaData.AreaType.Sphere, artifact.ModifyAbility.AreaData.eAreaType);
		}

		/// <summary>
		/// A consumable entry with no consumable and an empty pool drops nothing, and spawning it
		/// raises no exception.
		/// </summary>
		[Fact]
		public void ConsumableEntryWithNothingToGiveDropsNothing()
		{
			Entity player = CreateWorld();
			DropEntry entry = new DropEntry(new ConsumableDrop(), DropEntry.DropType.Consumable);

			DropManager.Instance.DetermineAndSpawnDrops(new List<DropEntry> { entry }, player.transform.position + Vector3.right);
			EngineLoop.RunFrames(2);

			Assert.Empty(m_liLoggedExceptions);
			Assert.Empty(Object.FindObjectsOfType<DropObject>());
		}

		/// <summary>
		/// Counting a player's artifacts for an ability with the imprinted artifact included
		/// leaves the held artifacts as they are: counted without it afterwards, only the one
		/// normal artifact is left.
		/// </summary>
		[Fact]
		public void CountingWithImprintedArtifactLeavesHeldArtifactsUnchanged()
		{
			CreateWorld();
			ArtifactData artifact = CreateUnlockedArtifact();
			ArtifactData imprinted = HeadlessWorld.CreateArtifact("Imprinted", artifact.ModifyAbility, 30f);
			PlayerEntityController controller = EntityPossessionManager.Instance.GetPlayerController(0);
			controller.AddArtifact(artifact, ArtifactChangeSource.Pickup);
			controller.PlayerArtifactData.ImprintArtifact(imprinted, 0);

			Assert.Equal(2, controller.PlayerArtifactData.iGetArtifactAmountForAbility(artifact.ModifyAbility, true));
			Assert.Equal(1, controller.PlayerArtifactData.iGetArtifactAmountForAbility(artifact.ModifyAbility, false));
		}

		/// <summary>
		/// A spawner that pins its entity to its own pose hooks into the collision manager's
		/// fixed update when it wakes, and leaves it again when it is destroyed in play.
		/// </summary>
		[Fact]
		public void DestroyedPinningSpawnerLeavesTheFixedUpdate()
		{
			CreateWorld();
			GameObject go = HeadlessWorld.CreateSceneObject("PinningSpawner", new Vector3(3f, 0f, 0f));
			SingleEntitySpawner spawner = HeadlessWorld.Add<SingleEntitySpawner>(go);
			SetField(spawner, "m_dataSheet", HeadlessWorld.CreateLooterDataSheet("Looter", HeadlessWorld.CreateDropTable("Drops", new[] { HeadlessWorld.CreateCurrencyEntry(1) })));
			SetField(spawner, "m_bCopySpawnerPositionAndRotation", true);
			go.SetActive(true);
			EngineLoop.RunFrames(2);
			Assert.NotNull(spawner.SpawnedEntity);
			Assert.Contains(spawner, FixedUpdateListeners());

			Object.Destroy(go);
			EngineLoop.RunFrames(2);

			Assert.DoesNotContain(spawner, FixedUpdateListeners());
		}

		/// <summary>
		/// The objects whose handlers the collision manager's static fixed update event calls.
		/// </summary>
		private static IEnumerable<object> FixedUpdateListeners()
		{
			System.Action onFixedUpdate = (System.Action)typeof(EntityCollisionManager).GetField("OnFixedUpdate", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			return onFixedUpdate == null ? Enumerable.Empty<object>() : onFixedUpdate.GetInvocationList().Select(_handler => _handler.Target).ToList();
		}
	}
}
