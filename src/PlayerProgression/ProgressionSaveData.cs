using ELLEDEX.Database;
using ELLEDEX.SaveLoad;
using System;
using System.Collections.Generic;
using WelroRix.Singletons;

namespace ELLEDEX.PlayerProgression
{
	/// <summary>
	/// The player's progression that lasts over all runs: the unlocked spells and progression
	/// milestones and the collections of artifacts, props, companions and bosses. Everything is
	/// kept by guid, read from the SaveLoadManager on first use and saved there on every change.
	/// </summary>
	public static class ProgressionSaveData
	{
		private const string c_strUnlockedSpellsKey = "UnlockedSpells";
		private const string c_strUnlockedMilestonesKey = "UnlockedProgressionMilestones";
		private const string c_strCollectedArtifactsKey = "CollectedArtifacts";
		private const string c_strCollectedPropEntitiesKey = "CollectedPropEntities";
		private const string c_strCollectedCompanionEntitiesKey = "CollectedCompanionEntities";
		private const string c_strCollectedBossEntitiesKey = "CollectedBossEntities";
		private const string c_strUnlockedCustomizationPiecesKey = "UnlockedCustomizationPieces";

		private static bool s_bLoaded = false;

		private static List<string> s_liUnlockedSpellsLoaded;
		private static HashSet<string> s_hashUnlockedMilestones;
		private static HashSet<string> s_hashCollectedArtifactsLoaded;
		private static HashSet<string> s_hashCollectedPropEntities;
		private static HashSet<string> s_hashCollectedCompanionEntities;
		private static HashSet<string> s_hashCollectedBossEntities;
		private static HashSet<string> s_hashUnlockedCustomizationPieces;

		/// <summary>
		/// Every item of the collections and every customization piece that is not given from the
		/// start, as told by SetCollectionItems and SetNonDefaultCustomizationPieces.
		/// </summary>
		private static readonly HashSet<string> s_hashAllCollectionItems = new HashSet<string>();
		private static readonly HashSet<string> s_hashNonDefaultCustomizationPieces = new HashSet<string>();

		public static event Action<ProgressionMilestoneBase_SO> OnProgressionMilestoneUnlocked;
		public static event Action<ProgressionMilestoneBase_SO> s_onProgressionMilestoneRemoved;

		/// <summary>
		/// Each of these is raised with the guid of the item that was newly collected.
		/// </summary>
		public static event Action<string> OnArtifactCollected;
		public static event Action<string> OnPropEntityCollected;
		public static event Action<string> OnCompanionEntityCollected;
		public static event Action<string> OnBossEntityCollected;

		/// <summary>
		/// Raised when the last missing item of all collections has been collected.
		/// </summary>
		public static event Action OnAllCollectionItemsUnlocked;

		/// <summary>
		/// Raised when the last missing customization piece that is not given from the start has
		/// been unlocked.
		/// </summary>
		public static event Action OnAllNonDefaultCustomizationPiecesUnlocked;

		/// <summary>
		/// The asset guids of the unlocked spells; the player controller adds to it and saves it.
		/// </summary>
		public static List<string> s_liUnlockedSpells
		{
			get
			{
				EnsureLoaded();
				return s_liUnlockedSpellsLoaded;
			}
			set
			{
				EnsureLoaded();
				s_liUnlockedSpellsLoaded = value;
			}
		}

		public static HashSet<string> s_hashCollectedArtifacts
		{
			get
			{
				EnsureLoaded();
				return s_hashCollectedArtifactsLoaded;
			}
		}

		/// <summary>
		/// Reads the progression from the SaveLoadManager again; unsaved changes are dropped.
		/// </summary>
		public static void LoadFromStorage()
		{
			SaveLoadManager saveLoadManager = MonoBehaviourSingleton<SaveLoadManager>.Instance;

			s_liUnlockedSpellsLoaded = saveLoadManager.LoadProgressionDataWithKey(c_strUnlockedSpellsKey, new List<string>());
			s_hashUnlockedMilestones = saveLoadManager.LoadProgressionDataWithKey(c_strUnlockedMilestonesKey, new HashSet<string>());
			s_hashCollectedArtifactsLoaded = saveLoadManager.LoadProgressionDataWithKey(c_strCollectedArtifactsKey, new HashSet<string>());
			s_hashCollectedPropEntities = saveLoadManager.LoadProgressionDataWithKey(c_strCollectedPropEntitiesKey, new HashSet<string>());
			s_hashCollectedCompanionEntities = saveLoadManager.LoadProgressionDataWithKey(c_strCollectedCompanionEntitiesKey, new HashSet<string>());
			s_hashCollectedBossEntities = saveLoadManager.LoadProgressionDataWithKey(c_strCollectedBossEntitiesKey, new HashSet<string>());
			s_hashUnlockedCustomizationPieces = saveLoadManager.LoadProgressionDataWithKey(c_strUnlockedCustomizationPiecesKey, new HashSet<string>());

			s_bLoaded = true;
		}

		private static void EnsureLoaded()
		{
			if (!s_bLoaded)
			{
				LoadFromStorage();
			}
		}

		private static void Save<T>(string _strKey, T _value)
		{
			MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData(_strKey, _value);
		}

		#region Progression Milestones

		public static bool bIsProgressionMilestoneUnlocked(ProgressionMilestoneBase_SO _milestone)
		{
			return _milestone != null && bIsProgressionMilestoneUnlocked(_milestone.strGuid);
		}

		public static bool bIsProgressionMilestoneUnlocked(ScriptableObjectDatabaseEntryReference<ProgressionMilestoneBase_SO> _milestoneReference)
		{
			return _milestoneReference != null && bIsProgressionMilestoneUnlocked(_milestoneReference.strGUID);
		}

		public static bool bIsProgressionMilestoneUnlocked(string _strMilestoneGuid)
		{
			EnsureLoaded();
			return !string.IsNullOrEmpty(_strMilestoneGuid) && s_hashUnlockedMilestones.Contains(_strMilestoneGuid);
		}

		/// <summary>
		/// Unlocks and saves the milestone, then unlocks what it holds and hands out its rewards.
		/// False when it was unlocked already or is null.
		/// </summary>
		public static bool bUnlockProgressionMilestone(ProgressionMilestoneBase_SO _milestone)
		{
			EnsureLoaded();
			if (_milestone == null || !s_hashUnlockedMilestones.Add(_milestone.strGuid))
			{
				return false;
			}

			Save(c_strUnlockedMilestonesKey, s_hashUnlockedMilestones);

			_milestone.OnUnlocked();
			OnProgressionMilestoneUnlocked?.Invoke(_milestone);
			return true;
		}

		/// <summary>
		/// Locks the milestone again and locks what it holds. False when it was not unlocked.
		/// </summary>
		public static bool bRemoveProgressionMilestone(ProgressionMilestoneBase_SO _milestone)
		{
			EnsureLoaded();
			if (_milestone == null || !s_hashUnlockedMilestones.Remove(_milestone.strGuid))
			{
				return false;
			}

			Save(c_strUnlockedMilestonesKey, s_hashUnlockedMilestones);

			_milestone.OnLocked();
			s_onProgressionMilestoneRemoved?.Invoke(_milestone);
			return true;
		}

		#endregion

		#region Collections

		public static bool bHasCollectedArtifact(string _strGuid)
		{
			return !string.IsNullOrEmpty(_strGuid) && s_hashCollectedArtifacts.Contains(_strGuid);
		}

		public static bool bHasCollectedPropEntity(string _strGuid)
		{
			EnsureLoaded();
			return !string.IsNullOrEmpty(_strGuid) && s_hashCollectedPropEntities.Contains(_strGuid);
		}

		public static bool bHasCollectedCompanionEntity(string _strGuid)
		{
			EnsureLoaded();
			return !string.IsNullOrEmpty(_strGuid) && s_hashCollectedCompanionEntities.Contains(_strGuid);
		}

		public static bool bHasCollectedBossEntity(string _strGuid)
		{
			EnsureLoaded();
			return !string.IsNullOrEmpty(_strGuid) && s_hashCollectedBossEntities.Contains(_strGuid);
		}

		public static void SaveCollectedArtifact(string _strGuid)
		{
			EnsureLoaded();
			SaveCollectedItem(_strGuid, s_hashCollectedArtifactsLoaded, c_strCollectedArtifactsKey, OnArtifactCollected);
		}

		public static void SaveCollectedPropEntity(string _strGuid)
		{
			EnsureLoaded();
			SaveCollectedItem(_strGuid, s_hashCollectedPropEntities, c_strCollectedPropEntitiesKey, OnPropEntityCollected);
		}

		public static void SaveCollectedCompaniedEntity(string _strGuid)
		{
			EnsureLoaded();
			SaveCollectedItem(_strGuid, s_hashCollectedCompanionEntities, c_strCollectedCompanionEntitiesKey, OnCompanionEntityCollected);
		}

		public static void SaveCollectedBossEntity(string _strGuid)
		{
			EnsureLoaded();
			SaveCollectedItem(_strGuid, s_hashCollectedBossEntities, c_strCollectedBossEntitiesKey, OnBossEntityCollected);
		}

		/// <summary>
		/// An item collected before is not saved or announced again.
		/// </summary>
		private static void SaveCollectedItem(string _strGuid, HashSet<string> _hashCollection, string _strKey, Action<string> _onCollected)
		{
			if (string.IsNullOrEmpty(_strGuid) || !_hashCollection.Add(_strGuid))
			{
				return;
			}

			Save(_strKey, _hashCollection);
			_onCollected?.Invoke(_strGuid);

			if (s_hashAllCollectionItems.Contains(_strGuid) && bCheckAllCollectionItemsUnlocked())
			{
				OnAllCollectionItemsUnlocked?.Invoke();
			}
		}

		/// <summary>
		/// Tells which items make up the collections, so it is known when all are collected.
		/// </summary>
		public static void SetCollectionItems(IEnumerable<string> _artifactGuids, IEnumerable<string> _propEntityGuids, IEnumerable<string> _companionEntityGuids, IEnumerable<string> _bossEntityGuids)
		{
			s_hashAllCollectionItems.Clear();
			s_hashAllCollectionItems.UnionWith(_artifactGuids);
			s_hashAllCollectionItems.UnionWith(_propEntityGuids);
			s_hashAllCollectionItems.UnionWith(_companionEntityGuids);
			s_hashAllCollectionItems.UnionWith(_bossEntityGuids);
		}

		/// <summary>
		/// True when the collections are known and every item of them has been collected.
		/// </summary>
		public static bool bCheckAllCollectionItemsUnlocked()
		{
			EnsureLoaded();
			if (s_hashAllCollectionItems.Count == 0)
			{
				return false;
			}

			foreach (string strGuid in s_hashAllCollectionItems)
			{
				if (!s_hashCollectedArtifactsLoaded.Contains(strGuid) && !s_hashCollectedPropEntities.Contains(strGuid)
					&& !s_hashCollectedCompanionEntities.Contains(strGuid) && !s_hashCollectedBossEntities.Contains(strGuid))
				{
					return false;
				}
			}

			return true;
		}

		#endregion

		#region Customization Pieces

		public static bool bHasUnlockedCustomizationPiece(string _strGuid)
		{
			EnsureLoaded();
			return !string.IsNullOrEmpty(_strGuid) && s_hashUnlockedCustomizationPieces.Contains(_strGuid);
		}

		/// <summary>
		/// Tells which customization pieces are not given from the start.
		/// </summary>
		public static void SetNonDefaultCustomizationPieces(IEnumerable<string> _pieceGuids)
		{
			s_hashNonDefaultCustomizationPieces.Clear();
			s_hashNonDefaultCustomizationPieces.UnionWith(_pieceGuids);
		}

		/// <summary>
		/// Unlocks and saves the piece; a piece unlocked before is not saved or announced again.
		/// </summary>
		public static void UnlockCustomizationPiece(string _strGuid)
		{
			EnsureLoaded();
			if (string.IsNullOrEmpty(_strGuid) || !s_hashUnlockedCustomizationPieces.Add(_strGuid))
			{
				return;
			}

			Save(c_strUnlockedCustomizationPiecesKey, s_hashUnlockedCustomizationPieces);

			if (s_hashNonDefaultCustomizationPieces.Contains(_strGuid) && s_hashUnlockedCustomizationPieces.IsSupersetOf(s_hashNonDefaultCustomizationPieces))
			{
				OnAllNonDefaultCustomizationPiecesUnlocked?.Invoke();
			}
		}

		#endregion

		/// <summary>
		/// Unlocks again what the unlocked milestones among these hold, e.g. after the save was
		/// loaded.
		/// </summary>
		public static void ApplyUnlockedProgressionMilestones(IList<ProgressionMilestoneBase_SO> _liMilestones)
		{
			for (int i = 0; i < _liMilestones.Count; i++)
			{
				if (bIsProgressionMilestoneUnlocked(_liMilestones[i]))
				{
					_liMilestones[i].ApplyUnlockables();
				}
			}
		}
	}
}
