using System;
using System.Linq;
using ELLEDEX.Artifacts;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using UnityEngine;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.Startup
{
	public static partial class Program
	{
		public const string c_strDropSeed = "DROP";

		/// <summary>
		/// An enemy with a drop table beside the player is struck down and drops coins and an
		/// artifact for an ability the player has unlocked; the player walks over the drops and
		/// back to where it stood.
		/// </summary>
		static partial void RunDropsAndArtifacts()
		{
			Entity player = HeadlessWorld.GetPlayerEntity(0);
			PlayerEntityController controller = EntityPossessionManager.Instance.GetPlayerController(0);
			Vector3 v3Start = player.transform.position;

			HeadlessWorld.SetUpRandomSeed(c_strDropSeed);
			AbilityBase ability = HeadlessWorld.CreateAbility("Bolt");
			ArtifactData artifact = HeadlessWorld.CreateArtifact("FarBoltArtifact", ability, 25f);
			// Containers only hand out artifacts of abilities the player has unlocked.
			PlayerEntityController.UnlockAbility(ability);

			// One pool each: 16 currency, an artifact from the container, 7 experience at 50 %.
			DropTable dropTable = HeadlessWorld.CreateDropTable("LooterDrops",
				new[] { HeadlessWorld.CreateCurrencyEntry(16) },
				new[] { HeadlessWorld.CreateArtifactEntry(HeadlessWorld.CreateArtifactContainer("LooterArtifacts", artifact)) },
				new[] { HeadlessWorld.CreateExperienceEntry(7, 50f) });
			SingleEntitySpawner spawner = HeadlessWorld.CreateEntitySpawner(HeadlessWorld.CreateLooterDataSheet("Looter", dropTable), v3Start + new Vector3(3f, 0f, 0f));
			HeadlessWorld.SeedSpawner(spawner);

			UnityEventManager<DropEvent> dropEvents = UnityEventManager<DropEvent>.Instance;
			UnityEventManager<PlayerEvent> playerEvents = UnityEventManager<PlayerEvent>.Instance;
			Action<DropDataCreatedEvent> onDropped = _event => Console.WriteLine("dropped: " + string.Join(", ", _event.m_liDropData.Select(_data =>
				$"{_data.m_iDropAmount} {_data.Drop.eDropType}" + (_data.m_liDropBases.FirstOrDefault() is ArtifactDrop artifactDrop ? $" ({strArtifactName(artifactDrop.SelectedArtifactData)})" : ""))));
			Action<DropPickUpEvent> onPickedUp = _event => Console.WriteLine($"picked up: {_event.m_eDropType} worth {_event.m_iResourceValue}");
			Action<PlayerResourceModifiedEvent> onResource = _event => Console.WriteLine($"resources: {_event.m_eResourceType} {_event.m_iNewValue} ({_event.m_iAmountChanged:+0;-0})");
			Action<PlayerArtifactsChangedEvent> onArtifact = _event => Console.WriteLine($"artifact gained: {strArtifactName(_event.m_IArtifactChanged)} by player {_event.m_iPlayerId} ({_event.m_eSource}), holds {_event.m_iAmount}");
			dropEvents.AddListener(onDropped);
			dropEvents.AddListener(onPickedUp);
			playerEvents.AddListener(onResource);
			playerEvents.AddListener(onArtifact);

			EngineLoop.RunFrames(2);
			spawner.SpawnedEntity.TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 20f), player, player);
			EngineLoop.RunFrames(60);

			// Walks right over the drops for a second, then back to the start.
			Walk(1f, 0f, 60);
			Walk(-1f, 0f, 180, () => player.transform.position.x <= v3Start.x + 0.5f);
			Walk(0f, 0f, 30);

			dropEvents.RemoveListener(onDropped);
			dropEvents.RemoveListener(onPickedUp);
			playerEvents.RemoveListener(onResource);
			playerEvents.RemoveListener(onArtifact);

			Console.WriteLine($"player 0 at {player.transform.position} has {controller.PlayerResources.iCurrency} currency, {controller.PlayerResources.iExperience} experience,"
				+ $" artifacts: {string.Join(", ", controller.PlayerArtifactData.m_liActiveArtifacts.Select(strArtifactName))}");

			// The entity's artifact sub component changes an ability's data whenever the ability
			// is chosen.
			AbilityUsageData usageData = new AbilityUsageData();
			usageData.SetAbilityGetter(ability, player.SubComponent<EntityArtifacts>());
			Console.WriteLine($"{ability.name} aims {ability.TargetingData.m_fMaxAimRange} m, for {player.name} {usageData.TargetingData.m_fMaxAimRange} m");
		}

		private static string strArtifactName(IAbilityArtifact _artifact)
		{
			return _artifact is UnityEngine.Object uObject ? uObject.name : "none";
		}
	}
}
