namespace ELLEDEX.Entities
{
    using ELLEDEX.Entities.DataConditions;
    using WelroRix.Unity.OdinInspector;
    using WelroRix.Singletons;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Sirenix.OdinInspector;
    using ELLEDEX.Artifacts;
    using ELLEDEX.SaveLoad;
    using System;
    using Environment;
    using UnityEngine.ResourceManagement.AsyncOperations;
    using UnityEngine.AddressableAssets;
    using ELLEDEX.StatTrackingSystem;
    using ELLEDEX.SceneManagement;
    using UnityEngine.Serialization;

    /// <summary>
    /// Slot that holds a child entity attached to a parent. The copy constructor copies the data
    /// sheet, the flag and new condition lists, but not the live instance or the occupied state, so
    /// a copy always starts empty.
    /// </summary>
    [Serializable]
    public class NestedEntitySlot
    {
        [SerializeField]
        private EntityDataSheet m_dataSheet;        
        public EntityDataSheet DataSheet => m_dataSheet;

        [SerializeField, Tooltip("If true, entities will be nested dynamically. For example by an entities ability, or an effect.")]
        private bool m_bDynamicallyNestedEntity;
        public bool bDynamicallyNestedEntity => m_bDynamicallyNestedEntity;

        /// <summary>
        /// Runtime-only instance. It is not serialized, so it is null after load until the slot is
        /// filled again.
        /// </summary>
        [NonSerialized, DebugWatch]
        public Entity m_entityInstance;
        public bool bOccupied;
        public ELLEDEX.Entities.DataConditions.EntityDataConditionList m_detachConditionList = new EntityDataConditionList(true);
        public ELLEDEX.Entities.DataConditions.EntityDataConditionList m_reattachConditionList = new EntityDataConditionList(true);

        /// <summary>
        /// A slot counts as valid only with a data sheet that is not a static entity type.
        /// </summary>
        private bool bValidDataSheet => m_dataSheet != null && m_dataSheet.eEntityType != EntityDataEnums.EntityType.StaticEntity;

        public NestedEntitySlot()
        {

        }
        public NestedEntitySlot(NestedEntitySlot _copy)
        {
            m_dataSheet = _copy.DataSheet;
            // Builds new lists so that edits to the copy's conditions do not alter the source
            // slot.
            m_detachConditionList = new EntityDataConditionList(_copy.m_detachConditionList);
            m_reattachConditionList = new EntityDataConditionList(_copy.m_reattachConditionList);
            m_bDynamicallyNestedEntity = _copy.m_bDynamicallyNestedEntity;
        }
    }

    /// <summary>
    /// Used to store and manage data related to dungeon runs, including dungeon state, player progress, and modifier
    /// settings.
    /// </summary>
    /// <remarks>DungeonRunSaveData encapsulates information about the current dungeon run, such as the player's
    /// health and shield values, active modifiers, and the environment state. It is responsible for saving and loading
    /// run progress, tracking blocked artifacts, and providing utility methods for initializing and managing dungeon run
    /// state. This class is central to supporting dungeon progression, modifier mechanics, and save/load functionality
    /// within the game.</remarks>
    [Serializable]
    public class DungeonRunSaveData : ICustomSerializationCallbackReceiver, IDisposable
    {
        #region Class Variables

        [SerializeField]
        private int m_iDungeonSeed;

        /// <summary>
        /// The property name differs from the field, but both hold the same serialized seed.
        /// Dispose sets it to -1.
        /// </summary>
        public int iDungeonParentSeed
        {
            get => m_iDungeonSeed;
            set => m_iDungeonSeed = value;
        }

        [SerializeField]
        private string m_strSeedVisual;
        public string strSeedVisual
        {
            get => m_strSeedVisual;
            set => m_strSeedVisual = value;
        }

        [SerializeField]
        private string m_strDungeonFloorGUID;
        public string strDungeonFloorGUID
        {
            get => m_strDungeonFloorGUID;
            set => m_strDungeonFloorGUID = value;
        }

        [SerializeField]
        private List<string> m_liBlockedBossGUIDs = new List<string>();

        [SerializeField]
        private List<string> m_liBlockedArtifactGUIDS;

        [SerializeField]
        private float m_fPlayerHealth;
        [SerializeField]
        private float m_fPlayerShield;
        [SerializeField]
        private StatTrackingData m_statTrackingCopy;

        [SerializeField]
        private DaytimeManager.Daytime m_eDaytime;
        public DaytimeManager.Daytime eDaytime => m_eDaytime;

        [SerializeField]
        private bool m_bDungeonModifierActive;
        public bool bDungeonModifierActive => m_bDungeonModifierActive;

        [SerializeField]
        private bool m_bVarietyModifierActive;
        public bool bVarietyModifierActive => m_bVarietyModifierActive;

        [SerializeField]
        private bool m_bVolumeModifierActive;
        public bool bVolumeModifierActive => m_bVolumeModifierActive;

        /// <summary>
        /// Keeps values saved under the older field name when loading.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_bBossModifierActive")]
        private bool m_bChampionModifierActive;
        public bool bChampionModifierActive => m_bChampionModifierActive;

        [SerializeField]
        private bool m_bFinalModifierActive;
        public bool bFinalModifierActive => m_bFinalModifierActive;


        [SerializeField]
        private bool m_bSuccessiveFloor;
        public bool bSuccessiveFloor => m_bSuccessiveFloor;

        [SerializeField]
        private long m_lTimeSpentInDungeonInTicks;
        /// <summary>
        /// The time is stored as ticks because TimeSpan is not serialized; 1 tick is 100 ns, so
        /// 10,000,000 ticks are 1 second.
        /// </summary>
        public TimeSpan ElapsedDungeonTimeSpan => new TimeSpan(m_lTimeSpentInDungeonInTicks);

        [NonSerialized]
        public AssetReferenceSceneAsset m_floorCoreSceneAsset;

        public StatTrackingData StatTrackingCopy => m_statTrackingCopy;

        private PossessionSystem.PlayerEntityController m_playerEntityController;
        private Action m_onDungeonRunSaveDataLoadedCallback;

        #endregion // Class Variables

        /// <summary>
        /// Creates new instance of the <see cref="DungeonRunSaveData"/>.
        /// </summary>
        public DungeonRunSaveData()
        {
            // The constructor needs the possession manager singleton to exist, because it reads
            // player controller 0 from it.
            if (m_playerEntityController == null)
            {
                m_playerEntityController = MonoBehaviourSingleton<PossessionSystem.EntityPossessionManager>.Instance.GetPlayerController(0);
            }

            // Subscribes to a static event. Dispose must run to unsubscribe, or the event keeps
            // this object alive and saves it again.
            SaveLoadManager.OnBeforeSaveProgressionToStorage += OnSaveGameState;
        }

        #region Interface Implementations

        public void OnAfterCustomDeserialize()
        {
            m_statTrackingCopy?.OnAfterCustomDeserialize();
        }

        public void OnBeforeCustomSerialize()
        {
            m_statTrackingCopy?.OnBeforeCustomSerialize();
        }

        #endregion // Interface Implementations

        private void OnSaveGameState()
        {
            MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData<DungeonRunSaveData>("DungeonRunSaveData", this);
        }

        /// <summary>
        /// Saves the current modifier settings for the dungeon run.
        /// </summary>
        /// <param name="_bModifierActive"></param>
        /// <param name="_bVarietyActive"></param>
        /// <param name="_bVolumeActive"></param>
        /// <param name="_bChampionActive"></param>
        /// <param name="_bFinalActive"></param>
        public void SaveDungeonModifier(bool _bModifierActive, bool _bVarietyActive, bool _bVolumeActive, bool _bChampionActive, bool _bFinalActive)
        {
            m_bDungeonModifierActive = _bModifierActive;
            m_bVarietyModifierActive = _bVarietyActive;
            m_bVolumeModifierActive = _bVolumeActive;
            m_bChampionModifierActive = _bChampionActive;
            m_bFinalModifierActive = _bFinalActive;
        }

        /// <summary>
        /// The order matters here. Health and shield are restored before blocked artifacts load,
        /// and the callback fires only at the end of artifact loading. It fires even when no
        /// artifacts are stored.
        /// </summary>
        public void OnDungeonRunSaveDataLoaded(Action _callback)
        {
            if (m_playerEntityController == null)
            {
                m_playerEntityController = MonoBehaviourSingleton<PossessionSystem.EntityPossessionManager>.Instance.GetPlayerController(0);
            }

            m_onDungeonRunSaveDataLoadedCallback = _callback;
            UpdateEntityHealthAndShield();
            LoadBlockedArtifacts();
        }

        private void LoadBlockedArtifacts()
        {
            if (m_liBlockedArtifactGUIDS != null)
            {
                for (int i = 0; i < m_liBlockedArtifactGUIDS.Count; ++i)
                {
                    string strGUID = m_liBlockedArtifactGUIDS[i];
                    if (string.IsNullOrEmpty(strGUID))
                        continue;

                    var handle = Addressables.LoadAssetAsync<ScriptableObject>(strGUID);
                    // Blocks the thread until each artifact loads, so a long list stalls the
                    // frame.
                    handle.WaitForCompletion();

                    var loadedArtifact = handle.Result as IAbilityArtifact;
                    if (loadedArtifact == null)
                    {
                        // The handle is released on both paths, so each loaded asset is freed once
                        // its artifact has been registered.
                        Addressables.Release(handle);
                        continue;
                    }

                    ArtifactSpawner.AddBlockedArtifact(loadedArtifact);

                    Addressables.Release(handle);
                }
            }

            // Notify the caller.
            m_onDungeonRunSaveDataLoadedCallback?.Invoke();
            // The callback is cleared so that it runs once per load request.
            m_onDungeonRunSaveDataLoadedCallback = null;
        }

        /// <summary>
        /// Updates entity players health, given reduction in health from previous floor. (If we are dungeon continuing).
        /// </summary>
        private void UpdateEntityHealthAndShield()
        {
            // Update player health to match copied health value
            if (!m_bSuccessiveFloor)
                return;

            // Health is applied as a difference, not set directly. For example, a saved health of
            // 60 against a current health of 100 gives ModifyHealth(-40). Shield works the same
            // way.
            var fCurrentHealth = m_playerEntityController.CurrentPossessedEntity.DataSheetInstance.fHealth;
            var fCurrentShield = m_playerEntityController.CurrentPossessedEntity.SubComponent<SubComponents.EntityHealth>().fCurrentShieldHealth;
            var fHealthReduction = m_fPlayerHealth - fCurrentHealth;
            var fShieldReduction = m_fPlayerShield - fCurrentShield;

            m_playerEntityController.CurrentPossessedEntity.ModifyHealth(fHealthReduction);
            m_playerEntityController.CurrentPossessedEntity.ModifyShield(fShieldReduction);
        }

        /// <summary>
        /// Marks whether the dungeon run save data belongs to a successive dungeon floor. On load, player health and
        /// shield are then restored from the copied values.
        /// </summary>
        public void SetSuccessiveFloor(bool _bValue)
        {
            m_bSuccessiveFloor = _bValue;
        }

        /// <summary>
        /// Copies all blocked GUID strings of artifacts and stores them away.
        /// These artifacts are all of the previously spawned artifacts so that the player 
        /// cannot repeatedly find the same artifacts on each floor.
        /// </summary>
        public void CopyBlockedArtifacts()
        {
            // Copy List Data
            if (m_liBlockedArtifactGUIDS == null)
            {
                m_liBlockedArtifactGUIDS = new List<string>();
            }

            // Merges into the existing list without duplicates, so artifacts blocked on earlier
            // floors stay blocked.
            foreach (var artifact in ArtifactSpawner.s_liSpawnedArtifacts)
            {
                if (!m_liBlockedArtifactGUIDS.Contains(artifact.strGuid))
                {
                    m_liBlockedArtifactGUIDS.Add(artifact.strGuid);
                }
            }
        }

        /// <summary>
        /// Copies blocked boss GUID strings so that blocked bosses maintain progress between dungeon floors.
        /// </summary>
        public void CopyBlockedBosses(List<string> _liBlockedBosses)
        {
            // NOTE-- This list is a combined list of bosses defeated and bosses reserved (spawned).
            m_liBlockedBossGUIDs = new List<string>(_liBlockedBosses);
        }

        /// <summary>
        /// Copies all required data into data saves before a floor switch occurs.
        /// </summary>
        public void CreateDataCopies()
        {
            CopyCharacterStats();
            CopyRuntimeStats();
        }

        private void CopyCharacterStats()
        {
            m_fPlayerHealth = m_playerEntityController.CurrentPossessedEntity.DataSheetInstance.fHealth;
            m_fPlayerShield = m_playerEntityController.CurrentPossessedEntity.SubComponent<SubComponents.EntityHealth>().fCurrentShieldHealth;
        }

        private void CopyRuntimeStats()
        {
            m_statTrackingCopy = new StatTrackingData(StatTracker.Instance.RuntimeStats);
        }

        /// <summary>
        /// Saves away the elapsed {TimeSpan} of time spent in the dungeon so far.
        /// </summary>
        public void SaveElapsedTimeSpan(TimeSpan _elapsedTime)
        {
            m_lTimeSpentInDungeonInTicks = _elapsedTime.Ticks;
        }

        /// <summary>
        /// Sets the seed to -1 and clears the floor GUID so the data reads as no active run. The
        /// modifier flags and saved stats are left unchanged.
        /// </summary>
        public void Dispose()
        {
            SaveLoadManager.OnBeforeSaveProgressionToStorage -= OnSaveGameState;
            m_playerEntityController = null;
            m_iDungeonSeed = -1;
            m_strDungeonFloorGUID = string.Empty;
        }

        /// <summary>
        /// Modifies the active daytime, of the dungeon runs current floor.
        /// </summary>
        public void UpdateDaytime(DaytimeManager.Daytime s_eActiveDaytime)
        {
            m_eDaytime = s_eActiveDaytime;
        }

        // >-------------------------------------------------------------------------------------< //
        // GETTERS
        // >-------------------------------------------------------------------------------------< //

        public List<string> GetBlockedBosses()
        {
            // Returns the stored list itself, so callers that change it change the saved data.
            return m_liBlockedBossGUIDs;
        }
    }
}
