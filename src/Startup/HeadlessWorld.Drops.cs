using System.Collections.Generic;
using ELLEDEX.Artifacts;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities;
using ELLEDEX.EntityAbilities;
using ELLEDEX.GameConstants;
using UnityEngine;
using static ELLEDEX.Entities.EntityDataEnums;
using Constants = ELLEDEX.GameConstants.GameConstants;

namespace ELLEDEX.Startup
{
	/// <summary>
	/// Drops and artifacts: the drop constants' coin sizes and drop objects, drop tables, and
	/// artifacts modifying an ability.
	/// </summary>
	public static partial class HeadlessWorld
	{
		#region Drops

		/// <summary>
		/// The seed manager of the core scene set to the seed a player would type: spawners seeded
		/// from it give their entities seeds, and their drops roll the same every run.
		/// </summary>
		public static RandomSeedManager SetUpRandomSeed(string _strSeed)
		{
			RandomSeedManager.Instance.SetCurrentSeed(_strSeed);
			return RandomSeedManager.Instance;
		}

		/// <summary>
		/// Fills the drop constants: coins and experience orbs worth 1, 5, 10 and 50, health
		/// drops healing 10, shield drops worth a shield point, a drop object prefab for each
		/// kind, and the launch of dropped objects (1-1.5 m/s sideways, 3-4 m/s up).
		/// </summary>
		private static void FillDropConstants(DropConstants _dropConstants)
		{
			Set(_dropConstants, "m_fMinHorizontalForce", 1f);
			Set(_dropConstants, "m_fMaxHorizontalForce", 1.5f);
			Set(_dropConstants, "m_fMinVerticalForce", 3f);
			Set(_dropConstants, "m_fMaxVerticalForce", 4f);

			foreach ((string strSize, int iAmount) in new[] { ("small", 1), ("medium", 5), ("large", 10), ("huge", 50) })
			{
				SetDropInformation(_dropConstants, "m_" + strSize + "Currency", DropEntry.DropType.Currency, iAmount);
				SetDropInformation(_dropConstants, "m_" + strSize + "Experience", DropEntry.DropType.Experience, iAmount);
			}
			SetDropInformation(_dropConstants, "m_genericArtifact", DropEntry.DropType.Artifact, 1);
			SetDropInformation(_dropConstants, "m_uniqueArtifact", DropEntry.DropType.Artifact, 1);
			SetDropInformation(_dropConstants, "m_health", DropEntry.DropType.Health, 10);
			SetDropInformation(_dropConstants, "m_shieldHealth", DropEntry.DropType.ShieldHealth, 1);
			SetDropInformation(_dropConstants, "m_consumable", DropEntry.DropType.Consumable, 1);
			SetDropInformation(_dropConstants, "m_spell", DropEntry.DropType.Spell, 1);

			// The spell drop unlocks its spell through an unlock object showing it, on a 1 m
			// trigger a player touches before the drop is handed over.
			GameObject goUnlock = CreateChild("UnlockAbility", _dropConstants.Spell.DropObject.transform);
			SphereCollider unlockTrigger = goUnlock.AddComponent<SphereCollider>();
			unlockTrigger.isTrigger = true;
			unlockTrigger.radius = 1f;
			Add<UnlockAbilityObject>(goUnlock);
			Wire(goUnlock);
		}

		private static void SetDropInformation(DropConstants _dropConstants, string _strField, DropEntry.DropType _eDropType, int _iAmount)
		{
			DropConstants.DropInformation information = Get<DropConstants.DropInformation>(_dropConstants, _strField);
			Set(information, "m_eDropType", _eDropType);
			Set(information, "m_iAmount", _iAmount);
			Set(information, "p_dropObject", CreateDropObjectPrefab(_strField.Substring(2) + "Drop"));
		}

		/// <summary>
		/// A drop object prefab: a small falling sphere, a 2 m trigger that starts its flight to a
		/// player and a half metre trigger that hands it over, and visuals with a sprite.
		/// </summary>
		public static DropObject CreateDropObjectPrefab(string _strName)
		{
			GameObject go = CreatePrefab(_strName);
			Rigidbody rigidbody = go.AddComponent<Rigidbody>();
			SphereCollider physicsCollider = go.AddComponent<SphereCollider>();
			physicsCollider.radius = 0.2f;

			SphereCollider startLerpTrigger = CreateChild("StartLerpTrigger", go.transform).AddComponent<SphereCollider>();
			startLerpTrigger.isTrigger = true;
			startLerpTrigger.radius = 2f;
			SphereCollider pickUpTrigger = CreateChild("PickUpTrigger", go.transform).AddComponent<SphereCollider>();
			pickUpTrigger.isTrigger = true;
			pickUpTrigger.radius = 0.5f;
			GameObject goVisuals = CreateChild("Visuals", go.transform);
			goVisuals.AddComponent<SpriteRenderer>();

			DropObject dropObject = Add<DropObject>(go);
			Set(dropObject, "m_rigidBody", rigidbody);
			Set(dropObject, "m_physicsCollider", physicsCollider);
			Set(dropObject, "m_startLerpTrigger", startLerpTrigger);
			Set(dropObject, "m_pickUpTrigger", pickUpTrigger);
			Set(dropObject, "m_goVisuals", goVisuals);
			Set(dropObject, "m_fLerpDuration", 0.5f);
			Set(dropObject, "m_lerpCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
			return dropObject;
		}

		/// <summary>
		/// A drop table of pools; each pool drops one of its entries, picked by the seed.
		/// </summary>
		public static DropTable CreateDropTable(string _strName, params DropEntry[][] _arPools)
		{
			DropTable dropTable = CreateAsset<DropTable>(_strName);
			foreach (DropEntry[] arEntries in _arPools)
			{
				DropEntryPool pool = new DropEntryPool();
				Set(pool, "m_liDropEntries", new List<DropEntry>(arEntries));
				dropTable.liDropPools.Add(pool);
			}
			return dropTable;
		}

		/// <summary>
		/// An entry that always drops, or with _fChance percent when a chance is given.
		/// </summary>
		public static DropEntry CreateDropEntry(DropBase _dropBase, float _fChance = -1f)
		{
			if (_fChance >= 0f)
			{
				Set(_dropBase, "m_bHasDropChance", true);
				Set(_dropBase, "m_fDropChancePercentage", _fChance);
			}
			return new DropEntry(_dropBase, _dropBase.eDropType);
		}

		public static DropEntry CreateCurrencyEntry(int _iAmount, float _fChance = -1f)
		{
			return CreateDropEntry(new CurrencyResourceDrop(_iAmount), _fChance);
		}

		public static DropEntry CreateExperienceEntry(int _iAmount, float _fChance = -1f)
		{
			return CreateDropEntry(new ExperienceResourceDrop(_iAmount), _fChance);
		}

		public static DropEntry CreateArtifactEntry(ArtifactContainer _container, float _fChance = -1f)
		{
			return CreateDropEntry(new ArtifactDrop(_container), _fChance);
		}

		/// <summary>
		/// Seeds a spawner before it spawns, as the level seeds its spawners: its entity gets a
		/// seed of its own drawn from the spawners' seed, which the entity's drops roll with.
		/// </summary>
		public static void SeedSpawner(SingleEntitySpawner _spawner)
		{
			_spawner.SetSeedData(RandomSeedManager.Instance.RequestRandomInstance(RandomSeedManager.c_strSingleEntitySpawnerSeedType), true);
		}

		/// <summary>
		/// An enemy that leaves the world when defeated and drops what the table gives.
		/// </summary>
		public static EntityDataSheet CreateLooterDataSheet(string _strName, DropTable _dropTable)
		{
			EntityDataSheet dataSheet = CreateDataSheet(_strName, Affiliation.Enemy, 20f, true);
			return Set(dataSheet, "m_dropTable", _dropTable);
		}

		#endregion

		#region Artifacts

		/// <summary>
		/// An ability an artifact can modify, with an inline sphere area of the default half
		/// metre; its aimed range is the default 15 m.
		/// </summary>
		public static AbilityBase CreateAbility(string _strName)
		{
			return CreateAbilityAsset<AbilityBase>(_strName, 0.5f);
		}

		/// <summary>
		/// A unique artifact that sets the maximum aim range of _ability.
		/// </summary>
		public static ArtifactData CreateArtifact(string _strName, AbilityBase _ability, float _fMaxAimRange)
		{
			ArtifactData artifact = CreateAsset<ArtifactData>(_strName);
			artifact.strGuid = strAssetGuid(_strName);
			Set(artifact, "m_eType", ArtifactData.ArtifactType.Unique);
			Set(artifact, "m_modifyAbility", _ability);
			ArtifactTargetingData targetingData = Get<ArtifactTargetingData>(artifact, "m_artifactTargetingData");
			Set(targetingData, "m_bModifyMaxAimRange", true);
			Set(targetingData, "m_fMaxAimRange", _fMaxAimRange);
			return artifact;
		}

		/// <summary>
		/// An artifact lying in the active scene, handed to the first player that touches its
		/// half metre trigger.
		/// </summary>
		public static ArtifactObject CreateArtifactObject(ArtifactData _artifact, Vector3 _v3Position)
		{
			GameObject go = CreateSceneObject("ArtifactObject_" + _artifact.name, _v3Position);
			SphereCollider trigger = go.AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = 0.5f;
			ArtifactObject artifactObject = Add<ArtifactObject>(go);
			Set(artifactObject, "m_artifactData", _artifact);
			go.SetActive(true);
			return artifactObject;
		}

		/// <summary>
		/// A container a drop or shop picks one of its artifacts from.
		/// </summary>
		public static ArtifactContainer CreateArtifactContainer(string _strName, params IAbilityArtifact[] _arArtifacts)
		{
			ArtifactContainer container = CreateAsset<ArtifactContainer>(_strName);
			return Set(container, "m_arArtifacts", _arArtifacts);
		}

		#endregion
	}
}
