/*
 * Drives one local player's possession of entities and loads and saves that player's progression
 * state. The constructor loads resources, unlocked spells, stat modifications, artifacts and the
 * companion data sheet from progression save data. Player 0 reads the save; other ids copy or
 * create fresh data, so player 0's controller must be built first. It then builds the spell
 * handler, two cursor controllers and the input handler, and subscribes to global events. The
 * possession manager calls OnUpdate and OnFixedUpdate each frame; DoPossessEntity and
 * OnUnpossessedEntity attach and detach input, spells and cursor. Override possession drives a
 * second entity while remembering the original, and static state (resources, unlocked abilities,
 * spell data per id) is shared by every instance.
 */
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Audio;
using ELLEDEX.DropFramework;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Spells;
using ELLEDEX.Entities.Controls;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityStatSystem;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;
using ELLEDEX.InputUtils;
using ELLEDEX.Keywords;
using ELLEDEX.LineOfSight;
using ELLEDEX.PlayerProgression;
using ELLEDEX.SaveLoad;
using ELLEDEX.World;
using ELLEDEX.World.Story;
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

using Debug = UnityEngine.Debug;
using ELLEDEX.Artifacts;

namespace ELLEDEX.Entities.PossessionSystem
{
    [Serializable]
    public class PlayerEntityController : EntityController
    {
        /// <summary>
        /// Static switches shared by every controller: this one gates the whole defeat drop in
        /// OnAllPlayersDefeated, while the currency flag below only gates the currency entry inside
        /// DropPlayerResourcesOnDefeat.
        /// </summary>
        public static bool s_bDropCollectiblesUponDefeat = true;
        public static bool s_bDropCurrencyUponDefeat = true;

        /// <summary>
        /// Set at the end of the first DoPossessEntity; until then OnToggleWand ignores wand
        /// events, so no swift state is touched before a character controller has been cached.
        /// </summary>
        private bool m_bFirstPossessionDone = false;
        private PlayerEntityInputHandler m_inputHandler;
        /// <summary>
        /// Cached only when possessing without override, so during override possession it still
        /// points at the originally possessed entity's character controller;
        /// SetWandStowedSwiftState goes through it.
        /// </summary>
        private EntityCharacterController m_playerCharacterController;
        /// <summary>
        /// True while this controller has added the swift state; UpdateWandStowedSwiftStateBlocker
        /// reads it to decide whether to remove or add, and OnUnpossessedEntity clears it.
        /// </summary>
        private bool m_bOutOfCombatSwiftStateActive = false;
        /// <summary>
        /// Cached result of bBlockOutOfCombatSwiftState; while true, SetWandStowedSwiftState turns
        /// an enable request into a removal.
        /// </summary>
        private bool m_bBlockWandStowedSwift = false;

        /// <summary>
        /// The entity possessed before OverridePossessEntity; it is non-null only during override
        /// possession and is cleared by TryPossessOriginalEntity before that entity is possessed
        /// again.
        /// </summary>
        internal Entity OriginalPossessedEntity { get; private set; }

        /// <summary>
        /// Identifier of the rewired player instance.
        /// </summary>
        private Player m_rePlayer;

        /// <summary>
        /// Default cursor controller for the current player.
        /// </summary>
        private PlayerCursorController m_cursorControllerDefault;

        /// <summary>
        /// Contains all spell data of the current player, like presets, spells and more.
        /// Will be Instantiated from the default player spell data.
        /// </summary>
        [DebugWatch] private PlayerSpellData m_playerSpellData;

        /// <summary>
        /// Special cursor controller, that will be active, when the player is possessing an entity "incognito",
        /// has "requested" it;
        /// spells will then be owned by the original possessed entity,
        /// but all movement commands will be executed for the override possessed entity.
        /// </summary>
        private PlayerCursorController m_cursorControllerOverridePossession;

        /// <summary>
        /// Separate cursor instance, that will be active, when the player is possessing an entity "incognito",
        /// has "requested" it.
        /// </summary>
        private EntityCursor m_cursorOverridePossession;

        /// <summary>
        /// Handles all spell logic.
        /// </summary>
        [DebugWatch] private PlayerSpellHandler m_spellHandler;

        /// <summary>
        /// List of all unlocked spells.
        /// </summary>
        [DebugWatch] private static List<IAbilityGetter> s_liUnlockedAbilities;

        /// <summary>
        /// Player 0 loads this from the "PlayerArtifactData" save key; any other id starts with an
        /// empty instance, see LoadArtifacts.
        /// </summary>
        [DebugWatch] private PlayerArtifactData m_artifactData;

        /// <summary>
        /// Shared map from player id to spell data; player 0's entry is the template that
        /// LoadSpellData clones for any other id, so it must exist before a second controller is
        /// built.
        /// </summary>
        private static Dictionary<int, PlayerSpellData> s_dictPlayerSpellDatas;

        /// <summary>
        /// Forwards to the progression save list, so every Add or RemoveAt here changes the list
        /// later written under "UnlockedSpells".
        /// </summary>
        [DebugWatch] private static List<string> s_liUnlockedAbilityKeys
        {
            get { return ProgressionSaveData.s_liUnlockedSpells; }
            set { ProgressionSaveData.s_liUnlockedSpells = value; }
        }

        /// <summary>
        /// Raised by the static UnlockAbility after the ability is recorded; each live controller
        /// subscribes in its constructor so its own spell data and spell handler learn of the
        /// unlock.
        /// </summary>
        public static event Action<IAbilityGetter, bool> AbilityUnlockedEvent;
        /// <summary>
        /// Static event raised together with the event-manager trigger in
        /// UpdateAndInvokeResourceModifiedEvent on every resource change.
        /// </summary>
        public static event Action<PlayerResourceModifiedEvent> OnPlayerResourceModified;

        /// <summary>
        /// Raised at the end of OnBeforeDestroyPossessedEntityInternal with this player's id, after
        /// companion, artifacts and tier map have been reset.
        /// </summary>
        public event EntityDestroyedEvent OnEntityDestroyed;

        /// <summary>
        /// Data container class for all artifacts that the player managed to collect.
        /// </summary>
        public PlayerArtifactData PlayerArtifactData => m_artifactData;

        /// <summary>
        /// Instanced PlayerResources, loaded from save game data.
        /// </summary>
        public PlayerResources PlayerResources => s_playerResources;

        /// <summary>
        /// One event object reused for every change: its fields are overwritten before each raise,
        /// so a listener holding the reference sees the latest values. LoadResources creates it for
        /// player 0 only.
        /// </summary>
        private static PlayerResourceModifiedEvent s_resourceModifiedEvent;

        /// <summary>
        /// Static access to the same instance as PlayerResources, for callers without a controller
        /// such as the static ModifyResource.
        /// </summary>
        public static PlayerResources StaticPlayerResources => s_playerResources;

        /// <summary>
        /// Created only by player 0's LoadResources; every controller's PlayerResources property
        /// returns this one shared instance.
        /// </summary>
        private static PlayerResources s_playerResources;

        public Player rePlayer => m_rePlayer;

        /// <summary>
        /// Contains all spell data of the current player, like presets, spells and more.
        /// Will be Instantiated from the default player spell data.
        /// </summary>
        [DebugWatch] public PlayerSpellData PlayerSpellData => m_playerSpellData;

        /// <summary>
        /// Instance view of the static unlocked list, so all controllers see the same list.
        /// </summary>
        public List<IAbilityGetter> liUnlockedAbilities => s_liUnlockedAbilities;

        public PlayerEntityInputHandler InputHandler => m_inputHandler;

        /// <summary>
        /// The entity input drives; unlike the base class's possessed entity it is kept when the
        /// unpossess reason is EntityInanimate, and during override possession it is the override
        /// target.
        /// </summary>
        public Entity CurrentControlledEntity { get; private set; }

        /// <summary>
        /// False until stored stat modifications have been applied on a possession;
        /// OnBeforeDestroyPossessedEntityInternal resets it so the next possessed entity gets them
        /// again along with a health reset.
        /// </summary>
        private bool m_bAppliedLoadedStatMods;

        #region Companion

        /// <summary>
        /// The live companion entity; set only through SetEntityCompanion and cleared by
        /// ClearEntityCompanion.
        /// </summary>
        public Entity CompanionEntity { get; private set; }

        /// <summary>
        /// Can be set while CompanionEntity is still null: LoadCompanion fills it from save data
        /// before any companion entity exists.
        /// </summary>
        public EntityDataSheet CompanionDataSheet { get; private set; }

        /// <summary>
        /// Handle from LoadCompanion; ReleaseCompanionHandle frees it only once no companion data
        /// sheet remains.
        /// </summary>
        private AsyncOperationHandle<EntityDataSheet> m_companionHandle;

        public static event PlayerCompanionChangedEvent OnPlayerCompanionChanged;

        #endregion

        #region Power Settings (Hyper / Super / Berserk Modes)

        /// <summary>
        /// Modifications taken off by BlockActiveStatMods, kept so UnblockActiveStatMods can apply
        /// the same list again.
        /// </summary>
        private EntityStatModificationList m_blockedStatModifications;

        #endregion

        #region Public Functions

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_rePlayer">Identifier of the rewired player instance.</param>
        /// <param name="_playerEntityControls">Registered player inputs.</param>
        /// <param name="_defaultSpellPresetData">
        /// SO reference, that holds all default spell data for the player with all presets.
        /// </param>
        /// <param name="_cursorControllerPrefab">Default entity cursor prefab.</param>
        public PlayerEntityController(
            Player _rePlayer,
            PlayerEntityControls _playerEntityControls,
            PlayerSpellData _defaultSpellPresetData,
            PlayerCursorController _cursorControllerPrefab)
        {
            // Set first because every Load step below branches on this player's id.
            m_rePlayer = _rePlayer;

            // Order matters: LoadSpells fills the unlocked abilities list that spell data loading
            // reads. An exception in any step is logged and construction goes on, leaving later
            // steps unrun and their fields at defaults.
            try
            {
                LoadResources();
                LoadSpells(_defaultSpellPresetData);
                LoadModifications();
                LoadArtifacts();
                LoadCompanion();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // Created outside the try block, so the handler exists even when loading threw.
            m_spellHandler = new PlayerSpellHandler(this, MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants);

            // The default cursor controller wraps the base class's entity cursor; the override
            // controller gets its own cursor instance from the entity manager and starts with
            // targeting visuals hidden.
            CreateCursorController(ref m_cursorControllerDefault, _cursorControllerPrefab, m_entityCursor);

            m_cursorOverridePossession = MonoBehaviourSingleton<EntityManager>.Instance.GetCursorInstance();
            CreateCursorController(ref m_cursorControllerOverridePossession, _cursorControllerPrefab, m_cursorOverridePossession);
            m_cursorControllerOverridePossession.SetTargetingVisualStateExternal(false);

            // Makes the default controller current and shows its targeting visuals.
            SetActiveCursorController(m_cursorControllerDefault);

            m_inputHandler = new PlayerEntityInputHandler(_rePlayer, _playerEntityControls, this);

            // Every controller subscribes to the shared static unlock event; Dispose removes it
            // again.
            AbilityUnlockedEvent += OnAbilityUnlocked;

            // Only player 0 writes progression on save, matching that only player 0 loads
            // resources, artifacts and spell data from storage.
            if (m_rePlayer.id == 0)
            {
                SaveLoadManager.OnBeforeSaveProgressionToStorage += OnSaveGameState;
            }

            GameStateManager.OnGameStateChanged += OnGameStateChanged;

            // A switch to the Gameplay rule set interrupts running abilities, see
            // OnActiveControlsRuleSetChanged.
            MonoBehaviourSingleton<RewiredControllerManager>.Instance.AddActiveRuleSetChangedListener(m_rePlayer.id, OnActiveControlsRuleSetChanged);

            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.AddListener<PlayerToggleWandEvent>(OnToggleWand);

            StoryStateHandler.OnStoryStateChanged += OnStoryStateChanged;
        }

        /// <summary>
        /// Reverses the constructor: releases the companion handle, removes every listener,
        /// disposes input and spell handlers and drops the player reference. After this the
        /// controller must not receive OnUpdate, since those fields are null.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            ReleaseCompanionHandle();

            MonoBehaviourSingleton<RewiredControllerManager>.Instance.RemoveActiveRuleSetChangedListener(m_rePlayer.id, OnActiveControlsRuleSetChanged);
            // The null-conditional skips the call when the event manager singleton no longer
            // exists.
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance?.RemoveListener<PlayerToggleWandEvent>(OnToggleWand);

            StoryStateHandler.OnStoryStateChanged -= OnStoryStateChanged;

            // Player 1's spell data is a clone made with Instantiate in LoadSpellData, so only
            // that id destroys it together with its two cursor controller objects.
            if (m_rePlayer.id == 1)
            {
                UnityEngine.Object.Destroy(m_playerSpellData);
                m_playerSpellData = null;

                if (m_cursorControllerDefault != null)
                {
                    UnityEngine.Object.Destroy(m_cursorControllerDefault.gameObject);
                }

                if (m_cursorControllerOverridePossession != null)
                {
                    UnityEngine.Object.Destroy(m_cursorControllerOverridePossession.gameObject);
                }
            }

            // Removing a handler that was never added leaves a C# event unchanged, so no id check
            // is needed here even though only player 0 subscribed.
            SaveLoadManager.OnBeforeSaveProgressionToStorage -= OnSaveGameState;

            GameStateManager.OnGameStateChanged -= OnGameStateChanged;

            AbilityUnlockedEvent -= OnAbilityUnlocked;

            // Input and spell handlers are disposed and nulled last, after all listeners that
            // could call into them are gone.
            m_inputHandler.OnDispose();
            m_inputHandler = null;

            m_rePlayer = null;

            m_spellHandler.Dispose();
            m_spellHandler = null;
        }

        public PlayerSpellHandler SpellHandler => m_spellHandler;

        public PlayerCursorController CursorController { get; private set; }

        public bool bOverridePossessingEntity { get; private set; }

        /// <summary>
        /// Note: This function will also enables all the children of the player's entity/entities, which is good in most cases.
        /// </summary>
        /// <param name="_bEnable">True, to enable - False, to disable.</param>
        public void SetEntityVisualState(bool _bEnable)
        {
            CurrentControlledEntity.EnableRenderers(_bEnable);
            CompanionEntity?.EnableRenderers(_bEnable);

            if (bOverridePossessingEntity)
            {
                OriginalPossessedEntity?.EnableRenderers(_bEnable);
                m_cursorControllerOverridePossession?.SetTargetingVisualStateExternal(_bEnable);
            }
            else
            {
                m_cursorControllerDefault.SetTargetingVisualStateExternal(_bEnable);
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Registers the modification asset with stat data and applies each of its modifications to
        /// this controller. With _bSaveToStorage the whole stat data is written under
        /// "ActiveStatModifications".
        /// </summary>
        internal void AddModificationList_SO(EntityStatMod_SO _statModSO, bool _bSaveToStorage)
        {
            EntityStatData.AddModificationListSO(_statModSO);

            for (int i = 0; i < _statModSO.StatModificationList.Count; i++)
            {
                ApplyModification(_statModSO.StatModificationList[i]);
            }

            if (_bSaveToStorage)
            {
                MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData("ActiveStatModifications", EntityStatData);
            }
        }

        /// <summary>
        /// Applies every active modification held in stat data; DoPossessEntity calls it once per
        /// load or destroy cycle, guarded by m_bAppliedLoadedStatMods.
        /// </summary>
        private void ApplyStatMods()
        {
            for (int i = 0; i < m_entityStatData.ActiveStatModifications.Count; i++)
            {
                ApplyModification(m_entityStatData.ActiveStatModifications[i]);
            }
        }

        /// <summary>
        /// Mirror of AddModificationList_SO: unregisters the asset, reverts each of its
        /// modifications and optionally saves the resulting stat data.
        /// </summary>
        internal void RemoveModificationList_SO(EntityStatMod_SO _statModSO, bool _bSaveToStorage)
        {
            EntityStatData.RemoveModificationListSO(_statModSO);

            for (int i = 0; i < _statModSO.StatModificationList.Count; i++)
            {
                RevertModification(_statModSO.StatModificationList[i]);
            }

            if (_bSaveToStorage)
            {
                MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData("ActiveStatModifications", EntityStatData);
            }
        }

        /// <summary>
        /// Stores what the base class removed, so UnblockActiveStatMods can apply exactly those
        /// modifications again.
        /// </summary>
        public void BlockActiveStatMods()
        {
            m_blockedStatModifications = BlockActiveModifications(EntityStatData);
        }

        public void UnblockActiveStatMods()
        {
            ApplyModificationList(m_blockedStatModifications);
        }

        /// <summary>
        /// Instantiates the prefab, moves it into the scene holding the possession manager so it
        /// shares that scene's lifetime, and binds it to this controller and the given cursor. The
        /// ref parameter lets one method fill either cursor field.
        /// </summary>
        private void CreateCursorController(ref PlayerCursorController r_cursorController,
                                            PlayerCursorController _prefab,
                                            EntityCursor _cursor)
        {
            r_cursorController = UnityEngine.Object.Instantiate(_prefab);
            SceneManager.MoveGameObjectToScene(r_cursorController.gameObject, MonoBehaviourSingleton<EntityPossessionManager>.Instance.gameObject.scene);

            r_cursorController.Initialize(this, _cursor);
        }

        /// <summary>
        /// Hides the previous controller's targeting visuals before switching and shows the new
        /// one's; null is accepted on either side.
        /// </summary>
        private void SetActiveCursorController(PlayerCursorController _activeCursorController)
        {
            if (CursorController != null)
            {
                CursorController.SetTargetingVisualStateExternal(false);
            }

            CursorController = _activeCursorController;

            if (CursorController != null)
            {
                CursorController.SetTargetingVisualStateExternal(true);
            }
        }

        /// <summary>
        /// Called from PossessionManager, every Update().
        /// </summary>
        /// <param name="_fDeltaTime">Unscaled DeltaTime.</param>
        internal override void OnUpdate(float _fDeltaTime)
        {
            // Order per frame: input first, then the spell handler, then the active cursor
            // controller.
            m_inputHandler.OnUpdate(_fDeltaTime);
            m_spellHandler.OnUpdate(_fDeltaTime);

            CursorController.OnUpdate(_fDeltaTime);

            if (bOverridePossessingEntity)
            {
                // Make sure the default cursor controller is always in a valid state,
                // so it can be switched to back eventually
                m_cursorControllerDefault.TargetingTrigger.OnUpdate(_fDeltaTime);
            }
        }

        /// <summary>
        /// Called from PossessionManager, every FixedUpdate().
        /// </summary>
        /// <param name="_fFixedDeltaTime">DeltaTime.</param>
        internal override void OnFixedUpdate(float _fFixedDeltaTime)
        {
            // Only the active cursor controller gets the fixed step, plus the default one during
            // override possession.
            CursorController.OnFixedUpdate();

            if (bOverridePossessingEntity)
            {
                // Make sure the default cursor controller is always in a valid state,
                // so it can be switched to back eventually
                m_cursorControllerDefault.OnFixedUpdate();
            }
        }

        // Companion

        public override bool bHasEntityAsCompanion(Entity _entity)
        {
            // Without this guard a null _entity with no companion would compare null to null and
            // return true; the early return makes that case false.
            if (CompanionEntity == null)
            {
                return false;
            }

            return CompanionEntity == _entity;
        }

        public void ReleaseEntityCompanion()
        {
            SetEntityCompanion(null);
        }

        /// <summary>
        /// Removes the old companion's companion keyword effects and destroys it unless it is
        /// indestructible. It then stores the new entity or null with its data sheet, notifies
        /// listeners with this player's id, and frees the Addressables handle once the data sheet
        /// is null.
        /// </summary>
        public void SetEntityCompanion(Entity _entity)
        {
            if (CompanionEntity != null)
            {
                //If this entity has the companion keyword we remove it from companion status.
                CompanionEntity.RemoveEffectGroupsThatAppliesKeyword<CompanionKeyword>(
                    new EntityEffectRemovalData(EntityEffectRemovalData.RemovalReason.RemovedByEffect));

                if (!CompanionEntity.bHasKeyword<IndestructibleKeyword>())
                {
                    //and destroy the entity if it doesn't have the IndestructibleKeyword.
                    //Use DestroyReason.SpecialEffect, otherwise it will be post-processed by spell/artifact postprocessing.
                    CompanionEntity.DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.SpecialEffect), true);
                }

                CompanionDataSheet = null;
            }

            CompanionEntity = _entity;
            // A null entity clears the data sheet, which lets ReleaseCompanionHandle below free
            // the loaded asset.
            CompanionDataSheet = _entity != null ? _entity.DataSheet : null;

            OnPlayerCompanionChanged?.Invoke(m_rePlayer.id, CompanionDataSheet);

            ReleaseCompanionHandle();
        }

        /// <summary>
        /// Releases only when no companion data sheet is left; while one exists, which may be the
        /// asset from LoadCompanion, the handle is kept. IsValid skips the release when nothing was
        /// loaded.
        /// </summary>
        private void ReleaseCompanionHandle()
        {
            if ((CompanionDataSheet == null) && m_companionHandle.IsValid())
            {
                Addressables.Release(m_companionHandle);
            }
        }

        /// <summary>
        /// Resets companion fields and notifies listeners like SetEntityCompanion with null, but
        /// leaves the entity itself untouched.
        /// </summary>
        public void ClearEntityCompanion()
        {
            //Called from SaveLoadManager.ResetNewGame - set to null here so we don't destroy the entity again
            CompanionEntity = null;

            CompanionDataSheet = null;

            OnPlayerCompanionChanged?.Invoke(m_rePlayer.id, CompanionDataSheet);

            ReleaseCompanionHandle();
        }

        /// <summary>
        /// Loads entity stat modifications to save data from storage.
        /// </summary>
        private void LoadModifications()
        {
            // Player 0 takes stat data from the progression initializer; any other id copies
            // player 0's stat data through the possession manager, so player 0's controller must
            // already be registered there.
            if (m_rePlayer.id == 0)
            {
                m_entityStatData = EntityProgressionInitializer.PlayerStatMods;
            }
            else
            {
                m_entityStatData =
                    new EntityStatData(
                        MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0).EntityStatData);
            }
        }

        /// <summary>
        /// Only player 0 builds the shared resources and the reusable event object. Missing keys
        /// fall back to the starting experience constant and to 0 currency and credit.
        /// </summary>
        private void LoadResources()
        {
            if (m_rePlayer.id != 0)
            {
                return;
            }

            int iExperience = MonoBehaviourSingleton<SaveLoadManager>.Instance.LoadProgressionDataWithKey(
                "PlayerExperience",
                MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConstants.iPlayerStartingExperience);

            int iCurrency = MonoBehaviourSingleton<SaveLoadManager>.Instance.LoadProgressionDataWithKey(
                "PlayerCurrency", 0);


            int iCredit = MonoBehaviourSingleton<SaveLoadManager>.Instance.LoadProgressionDataWithKey(
                "PlayerCredit", 0);

            // Replaces any earlier shared instance, so a new player 0 controller resets what
            // PlayerResources returns for everyone.
            s_playerResources = new PlayerResources(iExperience, iCurrency, iCredit);
            s_resourceModifiedEvent = new PlayerResourceModifiedEvent(m_rePlayer.id);
        }

        private void LoadSpells(PlayerSpellData _defaultSpellPresetData)
        {
            LoadSpellData(_defaultSpellPresetData);

            // The map is created on first use and kept across controllers; a later controller with
            // the same id overwrites its entry.
            s_dictPlayerSpellDatas ??= new Dictionary<int, PlayerSpellData>();

            s_dictPlayerSpellDatas[m_rePlayer.id] = m_playerSpellData;

            // Just be safe here and make sure that we have 2 presets to create with.
            if (PlayerSpellData.m_arPresets.Length == 0)
            {
                // This is a failsafe, since preset loading is broken at the moment,
                // if the save game file is deleted/corrupted
                PlayerSpellData.m_arPresets = new SpellSelectionPreset[2];
            }
        }

        private void LoadSpellData(PlayerSpellData _defaultSpellPresetData)
        {
            // Player 0 resolves unlocked spells first because OnAfterLoadedFailSafe and
            // CreateAbilityTierMap both read s_liUnlockedAbilities; the save load falls back to
            // the default asset when no data is stored.
            if (m_rePlayer.id == 0)
            {
                LoadUnlockedSpells(_defaultSpellPresetData);

                m_playerSpellData = MonoBehaviourSingleton<SaveLoadManager>.Instance.LoadProgressionDataSOWithKey(
                    "PlayerSpellData", _defaultSpellPresetData);

                m_playerSpellData.OnAfterLoadedFailSafe(s_liUnlockedAbilities);
                m_playerSpellData.CreateAbilityTierMap(s_liUnlockedAbilities);
            }
            else
            {
                // Other ids clone player 0's spell data; Unity's Instantiate copies only
                // serialized fields, so the non-serialized part is copied by hand afterwards.
                m_playerSpellData = UnityEngine.Object.Instantiate(s_dictPlayerSpellDatas[0]);
                m_playerSpellData.CopyNonSerializedData(s_dictPlayerSpellDatas[0]);
            }
        }

        /// <summary>
        /// Merges each non-empty spell key from the default presets into the saved key list without
        /// duplicates, then resolves every key to an ability. Keys that resolve to null are removed
        /// from the save list.
        /// </summary>
        private void LoadUnlockedSpells(PlayerSpellData _defaultSpellPresetData)
        {
            for (int i = 0; i < _defaultSpellPresetData.m_arPresets.Length; i++)
            {
                SpellSelectionPreset preset = _defaultSpellPresetData.m_arPresets[i];

                // s_liUnlockedSpells is in ProgressionSaveData
                // when starting a new game the initial spells specified for the player stored on disk need to be added here
                for (int j = 0; j < 4; j++)
                {
                    string spellAssetGuid = preset.strGetSpellKey(j);
                    if (!string.IsNullOrEmpty(spellAssetGuid) && !s_liUnlockedAbilityKeys.Contains(spellAssetGuid))
                    {
                        s_liUnlockedAbilityKeys.Add(spellAssetGuid);
                    }
                }
            }

            // Now load the real unlocked spell field and continue loading the player spell data
            s_liUnlockedAbilities = new List<IAbilityGetter>();
            for (int i = 0; i < s_liUnlockedAbilityKeys.Count; i++)
            {
                string key = s_liUnlockedAbilityKeys[i];
                IAbilityGetter ability = SpellSelectionPreset.LoadSpellFromGuid(key);
                if (ability == null)
                {
                    // Example: keys [a, b, c] with b unresolvable. At i = 1, b is removed and i
                    // becomes 0; the loop step returns i to 1, which now holds c, so no key is
                    // skipped.
                    s_liUnlockedAbilityKeys.RemoveAt(i);
                    i--;
                    continue; // Don't advance i as we just removed an element from the list
                }
                s_liUnlockedAbilities.Add(ability);
            }
        }

        private void LoadArtifacts()
        {
            // Only player 0 restores artifacts from storage; other ids always start a run empty.
            m_artifactData = m_rePlayer.id == 0
                ? MonoBehaviourSingleton<SaveLoadManager>.Instance.LoadProgressionDataWithKey<PlayerArtifactData>("PlayerArtifactData",
                    new PlayerArtifactData())
                : new PlayerArtifactData();

            // Announces the loaded data with this player's id so listeners can set up for these
            // artifacts.
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.TriggerEvent(new PlayerArtifactsLoadedEvent(m_artifactData, m_rePlayer.id));
        }

        private void LoadCompanion()
        {
            // An empty or missing "ActiveCompanion" key means no companion was saved and nothing
            // is loaded.
            string assetGuid = MonoBehaviourSingleton<SaveLoadManager>.Instance.LoadProgressionDataWithKey("ActiveCompanion", string.Empty);

            if (string.IsNullOrEmpty(assetGuid))
            {
                return;
            }

            // Loads only the data sheet, synchronously through WaitForCompletion; CompanionEntity
            // stays null until SetEntityCompanion assigns a live entity.
            m_companionHandle = Addressables.LoadAssetAsync<EntityDataSheet>(assetGuid);
            m_companionHandle.WaitForCompletion(); //Should be instaniated before dungeon generation, so needs to be instantiated instantly
            CompanionDataSheet = m_companionHandle.Result;
        }

        /// <summary>
        /// Outside the dungeon state artifacts are saved as they are. In the dungeon, some
        /// artifacts are taken out before saving and handed back afterwards, so storage excludes
        /// them while the running game keeps them. Resources, spell data and the companion guid
        /// follow, the guid being empty without a companion.
        /// </summary>
        private void OnSaveGameState()
        {
            if (GameStateManager.eGameState != GameStateManager.GameState.Dungeon)
            {
                // We don't remove artifacts for hub actions, e.g. imprinting crystal artifact upgrades or recovering lost items
                MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData("PlayerArtifactData", PlayerArtifactData);
            }
            else
            {
                // Remove Unbreakable and SpecialEffect artifacts
                List<string> removedArtifacts = PlayerArtifactData.OnBeforeArtifactsSavedInHub(SaveLoadManager.s_bSaveAndKeepArtifactsInHub);
                MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData("PlayerArtifactData", PlayerArtifactData);
                PlayerArtifactData.OnAfterArtifactsSavedInHub(removedArtifacts);
            }

            MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData("PlayerExperience", PlayerResources.iExperience);
            MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData("PlayerCredit", PlayerResources.iCredit);
            MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData("PlayerSpellData", m_playerSpellData);
            MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData("PlayerCurrency", PlayerResources.iCurrency);

            // Saves the live companion's data sheet guid, not CompanionDataSheet, so a data sheet
            // loaded without a spawned entity is saved as empty.
            MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData("ActiveCompanion", CompanionEntity != null ? CompanionEntity.DataSheet.strGuid : string.Empty);
        }

        // Ability Tier Modification

        public override EntityDataEnums.Tier eGetAbilityTier(string _strAbilityToModifyGuid, IAbilityGetter _iAbilityGetter, int _iChainIndex)
        {
            // Tiers are kept in this player's spell data, so each player can hold different tiers
            // for the same ability.
            return m_playerSpellData.eGetAbilityTier(_strAbilityToModifyGuid, _iAbilityGetter, _iChainIndex);
        }

        /// <summary>
        /// Reads the current tier, adds _iAmount and clamps to the last Tier enum index. Example:
        /// with five tier values, current tier 3 and amount 4 give 7, clamped to 4.
        /// </summary>
        internal void ModifyAbilityTier(string _strAbilityToModifyGuid, int _iAmount)
        {
            int iCurrentTier = (int)eGetAbilityTier(_strAbilityToModifyGuid, null, 0);
            iCurrentTier += _iAmount;
            // Ability max tier stage represents its highest possible tier.
            // We only use progression tier stage (which is not the highest possible) for visual display only.
            iCurrentTier = Mathf.Min(iCurrentTier, Enum.GetValues(typeof(EntityDataEnums.Tier)).Length - 1);
            EntityDataEnums.Tier targetTier = (EntityDataEnums.Tier)iCurrentTier;
            m_playerSpellData.ModifySpellTier(_strAbilityToModifyGuid, targetTier);
        }

        // Player Defeated

        protected override void DoPossessEntity(Entity _entity)
        {
            // Set before the entity is told about possession, so code reacting to it already sees
            // the new controlled entity.
            CurrentControlledEntity = _entity;

            _entity.Possess(this);
            m_inputHandler.SetEntityInputHandler(_entity.SubComponent<EntityInputHandler>());
            m_inputHandler.SetCursorController(CursorController);

            // On the first possession after load or destroy, stored modifications are applied,
            // then health is reset after them.
            if (m_bAppliedLoadedStatMods == false)
            {
                ApplyStatMods();
                _entity.ResetEntityHealth();

                m_bAppliedLoadedStatMods = true;
            }

            m_spellHandler.SetEntity(_entity);

            CursorController.SetOwnerEntity(_entity);

            // Runs after the entity is set; it reads bOverridePossessingEntity to decide whether
            // to cache a new character controller.
            InitializeOutOfCombatSwiftState();
            m_bFirstPossessionDone = true;
        }

        protected override void OnUnpossessedEntity(EntityUnpossessReason _eReason)
        {
            // The swift flag is cleared without calling into the character controller.
            m_bOutOfCombatSwiftStateActive = false;

            m_inputHandler.ClearEntityInputHandler();
            m_inputHandler.SetCursorController(null);
            m_spellHandler.SetEntity(null);
            CursorController.SetOwnerEntity(null);

            // An entity going inanimate stays the controlled entity; any other reason clears it.
            if (_eReason != EntityUnpossessReason.EntityInanimate)
            {
                CurrentControlledEntity = null;
            }

            if (bOverridePossessingEntity)
            {
                // Ending any possession during override mode returns control to the original
                // entity.
                TryPossessOriginalEntity();
            }
        }

        protected override void OnPossessedEntityDefeatedInternal(EntityDestroyData _destroyData)
        {
            // Each player's defeat is announced with its id; resource drops wait for
            // OnAllPlayersDefeated.
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.TriggerEvent(new PlayerDefeatedEvent(m_rePlayer.id));

            CursorController.OnEntityDefeated();
        }

        internal void OnAllPlayersDefeated()
        {
            // With the static flag off, defeat drops nothing and non-persistent resources are not
            // reset here either, since that reset happens inside DropPlayerResourcesOnDefeat.
            if (s_bDropCollectiblesUponDefeat)
            {
                DropPlayerResourcesOnDefeat();
            }
        }

        protected override void OnPossessedEntityRestoredInternal()
        {
            CursorController.OnEntityRestored();
        }

        protected override void OnBeforeDestroyPossessedEntityInternal(EntityDestroyData _destroyData)
        {
            // Returns early during override possession and on scene unload, so neither clears
            // spells, companion or artifacts.
            if (bOverridePossessingEntity)
            {
                return;
            }

            if (_destroyData.m_eDestroyReason == EntityDestroyData.DestroyReason.SceneUnloaded)
            {
                return;
            }

            // The spell handler runs first because it can trigger artifact hooks that spawn
            // entities; the companion is released only afterwards.
            m_spellHandler.OnBeforeDestroyEntity(_destroyData);

            //spell handler can potentially invoke artifact hook that spawns an entity, so make sure we destroy the companion last.
            ReleaseEntityCompanion();

            // Artifacts will be cleared, so reset mods based on artifact modifiers
            m_bAppliedLoadedStatMods = false;

            ClearArtifacts(false);

            // Clear ability tier mapping. They will be reapplied upon new entity spawning
            m_playerSpellData.ResetAbilityTierMap(s_liUnlockedAbilities);

            OnEntityDestroyed?.Invoke(m_rePlayer.id, _destroyData);
        }

        public override void OnRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet,
                                                             EntityDataSheetInstance _datasheetInstance,
                                                             bool _bRevertToOriginal,
                                                             Entity _affectedEntity)
        {
            // Special case in which the player is possessing an entity that is NOT its capable
            // to make use / unlock player exclusive ability. (Incognito)
            if (bOverridePossessingEntity && _affectedEntity != OriginalPossessedEntity)
            {
                //We have two entities that might need alteration to tier spells but the component will respond to changes to both
                SpellHandler.OnRuntimeDataSheetChangedOfOverridePossessedEntity(_datasheetInstance);
                return;
            }

            // Every other case, including changes on the original entity during override, goes to
            // the spell handler's general update.
            m_spellHandler.OnRuntimeEntityDataSheetChanged(_newDataSheet, _datasheetInstance, _bRevertToOriginal);
        }

        // Player Resources

        private void DropPlayerResourcesOnDefeat()
        {
            // Indexes the active player entity list by this player's id, so that list is expected
            // to be ordered by id.
            Entity entityPlayer = MonoBehaviourSingleton<EntityManager>.Instance.liActivePlayerEntities[m_rePlayer.id];

            // The null-conditional yields a null list when no artifact data exists, which
            // liGetDropEntryListForArtifacts turns into an empty list.
            List<DropEntry> liDropEntries = liGetDropEntryListForArtifacts(m_artifactData?.m_liActiveArtifacts);

            // Drop currency
            if (s_bDropCurrencyUponDefeat && (m_rePlayer.id == 0) && (PlayerResources.iCurrency > 0))
            {
                // Currency
                int iDropCurrencyAmount = Mathf.Min(PlayerResources.iCurrency, MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.DropConstants.iCurrencyDropCap);

                DropEntry dropCurrencyEntry = new DropEntry(new CurrencyResourceDrop(iDropCurrencyAmount), DropEntry.DropType.Currency);
                liDropEntries.Add(dropCurrencyEntry);
            }

            // Drop consumable
            DropConsumable(liDropEntries);

            // Detect drops.
            entityPlayer.bTryGetSubComponent<EntityCollisionHandler>(out EntityCollisionHandler collHandler);
            // Drops spawn at the collider center when the entity has a collision handler,
            // otherwise at its transform position.
            MonoBehaviourSingleton<DropManager>.Instance.DetermineAndSpawnDrops(liDropEntries,
                                                                                collHandler != null ? collHandler.tColliderCenter.position : entityPlayer.transform.position);


            // Reset temporary values e.g. experience that was lost on defeat
            ResetNonPersistentResources();
        }

        private void OnGameStateChanged(GameStateManager.GameState _eGameState)
        {
            // Entering the hub reverts temporary stat modifications regardless of the artifact
            // setting below.
            if (_eGameState == GameStateManager.GameState.InHub)
            {
                // Remove temporary stat mods
                RemoveTemporaryStatMods();
            }

            // If we save and keep artifacts in vestibule, we don't clear here for GS.InHub and GS.EnterVestibule
            // PlayerController will be recreated for new run, so we can reset here.
            if (SaveLoadManager.s_bSaveAndKeepArtifactsInHub)
            {
                return;
            }

            if (_eGameState == GameStateManager.GameState.InHub || _eGameState == GameStateManager.GameState.EnterVestibule)
            {
                // Clears player 0's artifacts and, in coop, player 1's through this controller's
                // data, so a controller for either id clears both slots.
                m_artifactData.ClearArtifacts(0);

                if (GameStateManager.bPlayingCoop)
                {
                    m_artifactData.ClearArtifacts(1);
                }
            }
        }

        private void RemoveTemporaryStatMods()
        {
            // Stat data hands back the removed temporary modifications so each one can be reverted
            // here.
            List<EntityStatModification> liTempStatMods = EntityStatData.RemoveTemporaryStatMods();

            liTempStatMods.ForEach(x => RevertModification(x));
        }

        public void ResetNonPersistentResources()
        {
            // Clears artifacts without reapplying the imprinted one and forces the consumable slot
            // empty; only player 0 also loses currency.
            ClearArtifacts(false);
            m_spellHandler.SetConsumable(null, null, true, false);

            // Coop player does not get their resources lost upon defeat
            if (m_rePlayer.id == 0)
            {
                ResetCurrency();
            }
        }

        /// <summary>
        /// Modifies counter a resource counter by a specified amount.
        /// </summary>
        /// <param name="_eResourceType">Resource to modify.</param>
        /// <param name="_iModifyAmount">Amount to modify resource by.</param>
        public static void ModifyResource(PlayerResources.ResourceType _eResourceType,
                                          int _iModifyAmount)
        {
            // A zero amount returns before any event is raised.
            if (_iModifyAmount == 0)
            {
                return;
            }

            // Each branch modifies the shared resources and then raises the change with the
            // resulting total; an unknown type changes nothing and raises nothing.
            switch (_eResourceType)
            {
                case PlayerResources.ResourceType.Experience:
                    s_playerResources.ModifyExperience(_iModifyAmount);
                    UpdateAndInvokeResourceModifiedEvent(_eResourceType, _iModifyAmount, s_playerResources.iExperience);
                    break;

                case PlayerResources.ResourceType.Currency:
                    s_playerResources.ModifyCurrency(_iModifyAmount);
                    UpdateAndInvokeResourceModifiedEvent(_eResourceType, _iModifyAmount, s_playerResources.iCurrency);
                    break;

                case PlayerResources.ResourceType.Credit:
                    s_playerResources.ModifyCredit(_iModifyAmount);
                    UpdateAndInvokeResourceModifiedEvent(_eResourceType, _iModifyAmount, s_playerResources.iCredit);
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Fills the shared event object and raises it both as the static C# event and through the
        /// player event manager.
        /// </summary>
        private static void UpdateAndInvokeResourceModifiedEvent(PlayerResources.ResourceType _eResourceType,
                                                                 int _iModifyAmount,
                                                                 int _iNewAmount)
        {
            s_resourceModifiedEvent.m_eResourceType = _eResourceType;
            s_resourceModifiedEvent.m_iAmountChanged = _iModifyAmount;
            s_resourceModifiedEvent.m_iNewValue = _iNewAmount;

            OnPlayerResourceModified?.Invoke(s_resourceModifiedEvent);
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.TriggerEvent(s_resourceModifiedEvent);
        }

        private void ResetCurrency()
        {
            // The old total is passed as the second argument to the shared event helper after
            // currency has been reset.
            int iOldValue = PlayerResources.iCurrency;
            PlayerResources.ResetCurrency();
            UpdateAndInvokeResourceModifiedEvent(PlayerResources.ResourceType.Currency, iOldValue, s_playerResources.iCurrency);
        }

        #endregion

        #region Unlock Spells

        /// <summary>
        /// Checks, if an ability was already unlocked.
        /// </summary>
        /// <param name="_strGUID">Asset GUID of the ability to check.</param>
        /// <returns>True, if ability was unlocked - False, otherwise.</returns>
        public static bool bIsAbilityUnlocked(string _strGUID)
        {
            return s_liUnlockedAbilityKeys.Contains(_strGUID);
        }

        public static bool bIsAbilityUnlocked(IAbilityGetter _IAbility)
        {
            return s_liUnlockedAbilities.Contains(_IAbility);
        }

        /// <summary>
        /// Emplaces the corresponding ability in s_liUnlockedAbilities,
        /// and add it's GUID to the list of unlocked abilities in save data.
        /// </summary>
        public static void UnlockAbility(string _strGuid, bool _bShowInfoPopup = false)
        {
            AsyncOperationHandle<ScriptableObject> ssh = Addressables.LoadAssetAsync<ScriptableObject>(_strGuid);
            UnlockAbility(ssh.WaitForCompletion() as IAbilityGetter, _bShowInfoPopup);
            Addressables.Release(ssh);
        }

        /// <summary>
        /// Null and already-unlocked abilities are ignored, so each ability is recorded and
        /// announced at most once.
        /// </summary>
        public static void UnlockAbility(IAbilityGetter _IAbility, bool _bShowInfoPopup = false)
        {
            if (_IAbility == null || s_liUnlockedAbilities.Contains(_IAbility))
            {
                return;
            }

            s_liUnlockedAbilities.Add(_IAbility);
            AddUnlockedAbilityKey(_IAbility.strGuid);

            AbilityUnlockedEvent?.Invoke(_IAbility, _bShowInfoPopup);
        }

        /// <summary>
        /// No duplicate check here; the caller has already rejected abilities found in the loaded
        /// list. The whole key list is saved right away.
        /// </summary>
        private static void AddUnlockedAbilityKey(string _strKey)
        {
            s_liUnlockedAbilityKeys.Add(_strKey);

            MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData("UnlockedSpells", s_liUnlockedAbilityKeys);
        }

        /// <summary>
        /// Runs on every controller for each unlock, adding a tier entry to its own spell data and
        /// telling its spell handler.
        /// </summary>
        private void OnAbilityUnlocked(IAbilityGetter _IAbility, bool _bShowInfoPopup)
        {
            if (_IAbility is ScriptableObject so)
            {
                DebugHelper.Log("Unlocked Spell " + so.name, LogPrefix.Spells);
            }

            m_playerSpellData.AddAbilityTier(_IAbility);
            m_spellHandler.OnSpellUnlocked(_IAbility);
        }

        #endregion

        #region Reset health

        public void ResetEntityHealth()
        {
            // Resets health on the base class's possessed entity, which can differ from
            // CurrentControlledEntity after an inanimate unpossess.
            CurrentPossessedEntity.ResetEntityHealth();
        }

        #endregion

        #region Debug

        /// <summary>
        /// Returns the shared list itself, not a copy.
        /// </summary>
        public static List<IAbilityGetter> GetUnlockedAbilities()
        {
            return s_liUnlockedAbilities;
        }

        /// <summary>
        /// Allows overriding of this controller's unlocked abilities.
        /// </summary>
        /// <param name="_liUnlockedAbilities"></param>
        /// <returns>Previous list of unlocked abilities.</returns>
        public static List<IAbilityGetter> DebugSetUnlockedAbilities(List<IAbilityGetter> _liUnlockedAbilities)
        {
            List<IAbilityGetter> liPreviousUnlockedSpells = s_liUnlockedAbilities;
            s_liUnlockedAbilities = _liUnlockedAbilities;
            return liPreviousUnlockedSpells;
        }

        #endregion

        #region Drops

        /// <summary>
        /// Builds a list holding only the consumable and spawns it at the possessed entity's visual
        /// center.
        /// </summary>
        public void DropConsumable()
        {
            List<DropEntry> liDropEntries = new List<DropEntry>();
            DropConsumable(liDropEntries);
            MonoBehaviourSingleton<DropManager>.Instance.DetermineAndSpawnDrops(liDropEntries, CurrentPossessedEntity.tVisualCenterAnchor.position);
        }

        /// <summary>
        /// Appends a drop for the held consumable and empties the slot; nothing is added when no
        /// consumable is held.
        /// </summary>
        private void DropConsumable(List<DropEntry> _liDropEntries)
        {
            // Drop consumable
            if (m_spellHandler.bHasConsumable)
            {
                DropEntry dropConsumableEntry = new DropEntry(new ConsumableDrop(m_playerSpellData.m_consumableData.m_consumableSO,
                                                                                 m_playerSpellData.m_consumableData.m_consumableInstance), DropEntry.DropType.Consumable);
                _liDropEntries.Add(dropConsumableEntry);

                // Reset consumable slot
                m_spellHandler.SetConsumable(null, null, false, false);
            }
        }

        #endregion

        #region Override Controlled Entity

        /// <summary>
        /// Remembers the current entity, disables its interaction and switches to the override
        /// cursor. The override flag is set before PossessEntity, since DoPossessEntity and
        /// InitializeOutOfCombatSwiftState read it.
        /// </summary>
        public void OverridePossessEntity(Entity _targetEntity)
        {
            if (_targetEntity == null)
            {
                return;
            }

            OriginalPossessedEntity = CurrentPossessedEntity;

            OriginalPossessedEntity.SubComponent<EntityInteractionComponent>().EnableInteraction(false);

            CurrentPossessedEntity = null;
            bOverridePossessingEntity = true;

            SetActiveCursorController(m_cursorControllerOverridePossession);

            PossessEntity(_targetEntity);

            // Announces the new override target with this player's id.
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.TriggerEvent(new PlayerOverridePossessionEvent(_targetEntity, m_rePlayer.id, this));
        }

        private void TryPossessOriginalEntity()
        {
            // Without a remembered original entity there is nothing to return to.
            if (OriginalPossessedEntity == null)
            {
                return;
            }

            Entity newEntity = OriginalPossessedEntity;

            OriginalPossessedEntity = null;
            // The flag and reference are cleared before PossessEntity, so an OnUnpossessedEntity
            // raised during it does not re-enter this method.
            bOverridePossessingEntity = false;

            SetActiveCursorController(m_cursorControllerDefault);

            PossessEntity(newEntity);

            // Spell input mapping using original possessing entity cached at the time of input , and modifies
            // this cursor -> interrupt manually on override possession end, to prevent inconsistencies
            newEntity.SubComponent<EntityAbilityHandler>()
                     .IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedManually);

            // Interaction disabled in OverridePossessEntity is enabled again now that this entity
            // is controlled.
            newEntity.SubComponent<EntityInteractionComponent>().EnableInteraction(true);

            // The same event type announces the end of override possession, carrying the entity
            // now possessed.
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance
                .TriggerEvent(new PlayerOverridePossessionEvent(CurrentPossessedEntity, m_rePlayer.id, this));
        }

        #endregion

        #region Locked Controlled Entity

        /// <summary>
        /// Function used to test if the controlled entity is under her targeting lock (Hard lock modality). 
        /// Will test the state of Default / Override cursor controllers.
        /// </summary>
        public bool bIsEntityHardLockedByPlayer(Entity _entityTarget)
        {
            if (bIsEntityHardLockedByCursorController(_entityTarget, m_cursorControllerDefault))
            {
                return true;
            }

            if (bOverridePossessingEntity)
            {
                if (bIsEntityHardLockedByCursorController(_entityTarget, m_cursorControllerOverridePossession))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the controller has targeting data, hard lock is on and its current target
        /// is the given entity.
        /// </summary>
        private bool bIsEntityHardLockedByCursorController(Entity _entityTarget, PlayerCursorController _cursorController)
        {
            if (_cursorController == null || _cursorController.TargetingData == null)
            {
                return false;
            }

            return _cursorController.TargetingData.bHardLock && _cursorController.TargetingData.CurrentTarget == _entityTarget;
        }

        /// <summary>
        /// Please note:
        /// During Override possession the controlled entity is the override possessed entity 
        /// while the original entity will still be the target that should be hit with spells.
        /// Therefore we need to check the LoS of both entities for a complete result.
        /// We can't just rely on ILoSObjects only, since a controlled entity can still be out of combat mode.
        /// </summary>
        /// <returns>True if any of the possessed entities is line of sight obstructed, False otherwise.</returns>
        public bool bIsLineOfSightToTargetObstructed(ILineOfSightObject _ILineOfSightObject)
        {
            // With no controlled entity the target counts as obstructed.
            if (CurrentControlledEntity == null)
            {
                return true;
            }

            bool bIsObstructed = MonoBehaviourSingleton<LineOfSightManager>.Instance.bIsPlayerLineOfSightToTargetObstructed(CurrentControlledEntity, _ILineOfSightObject);

            // The original entity is checked only when the controlled one is obstructed. Example:
            // during override, controlled entity blocked and original clear returns false.
            if (bIsObstructed && bOverridePossessingEntity)
            {
                return MonoBehaviourSingleton<LineOfSightManager>.Instance.bIsPlayerLineOfSightToTargetObstructed(OriginalPossessedEntity, _ILineOfSightObject);
            }

            return bIsObstructed;
        }

        #endregion

        #region Rule Sets

        /// <summary>
        /// Only a switch to the Gameplay rule set interrupts; any other rule set returns early.
        /// </summary>
        private void OnActiveControlsRuleSetChanged(ControllerMapRuleSet _eRuleSet)
        {
            if (_eRuleSet != ControllerMapRuleSet.Gameplay)
            {
                return;
            }

            InterruptControlledEntity();
        }

        /// <summary>
        /// Interrupts the controlled entity's ability and, during override possession, the original
        /// entity's as well, since it can own spells cast at that time.
        /// </summary>
        private void InterruptControlledEntity()
        {
            if (CurrentControlledEntity == null)
            {
                return;
            }

            CurrentControlledEntity.SubComponent<EntityAbilityHandler>().IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedManually);

            if (bOverridePossessingEntity)
            {
                OriginalPossessedEntity.SubComponent<EntityAbilityHandler>().IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedManually);
            }
        }

        #endregion

        #region Teleportation FX

        /// <summary>
        /// Plays nothing when no entity is controlled.
        /// </summary>
        public void PlayTeleportArrivalFx(bool _bPlaySfx, bool _bPlayerRespawn = false)
        {
            if (CurrentControlledEntity == null)
            {
                return;
            }

            CurrentControlledEntity.SubComponent<EntityFXComponent>().PlayTeleportArrivalFx(_bPlaySfx, _bPlayerRespawn);
        }

        public void PlayTeleportLeaveFx(bool _bPlaySfx)
        {
            if (CurrentControlledEntity == null)
            {
                return;
            }

            CurrentControlledEntity.SubComponent<EntityFXComponent>().PlayTeleportLeaveFx(_bPlaySfx);
        }

        #endregion

        #region Artifacts

        /// <summary>
        /// Logs the name when the artifact is a ScriptableObject, then records it in artifact data
        /// under this player's id.
        /// </summary>
        public void AddArtifact(IAbilityArtifact _IArtifact, ArtifactChangeSource _eSource)
        {
            if (_IArtifact is ScriptableObject uObject)
            {
                DebugHelper.Log($"Player has collected artifact {uObject.name}.", LogPrefix.Artifacts);
            }

            m_artifactData.AddArtifact(_IArtifact, m_rePlayer.id, _eSource);
        }

        public void RemoveArtifact(IAbilityArtifact _IArtifact, ArtifactChangeSource _eSource)
        {
            if (_IArtifact is ScriptableObject uObject)
            {
                DebugHelper.Log($"Player has removed artifact {uObject.name}.", LogPrefix.Artifacts);
            }

            m_artifactData.RemoveArtifact(_IArtifact, m_rePlayer.id, _eSource);
        }

        private void RemoveArtifacts(List<IAbilityArtifact> _liRemoveArtifacts, ArtifactChangeSource _eSource)
        {
            m_artifactData.RemoveArtifacts(_liRemoveArtifacts, m_rePlayer.id, _eSource);
        }

        /// <summary>
        /// Spawns a drop for each active artifact, then clears them and reapplies the imprinted
        /// artifact.
        /// </summary>
        public void DropAllArtifacts()
        {
            // Detect drops.
            var liDropEntries = liGetDropEntryListForArtifacts(m_artifactData.m_liActiveArtifacts);
            // Drop entries are built before clearing, since clearing empties the list being read.
            MonoBehaviourSingleton<DropManager>.Instance.DetermineAndSpawnDrops(liDropEntries, CurrentPossessedEntity.tVisualCenterAnchor.position);

            ClearArtifacts(true);
        }

        /// <summary>
        /// Drops and removes only the given artifacts, tagged as a manual drop.
        /// </summary>
        public void DropArtifacts(List<IAbilityArtifact> _liArtifacts)
        {
            // Detect drops.
            var liDropEntries = liGetDropEntryListForArtifacts(_liArtifacts);
            MonoBehaviourSingleton<DropManager>.Instance.DetermineAndSpawnDrops(liDropEntries, CurrentPossessedEntity.tVisualCenterAnchor.position);

            RemoveArtifacts(_liArtifacts, ArtifactChangeSource.ManualDrop);
        }

        /// <summary>
        /// A null list yields an empty entry list, one artifact entry per item otherwise.
        /// </summary>
        private List<DropEntry> liGetDropEntryListForArtifacts(List<IAbilityArtifact> _liArtifacts)
        {
            // Artifacts
            List<DropEntry> liDropEntries = new List<DropEntry>();

            if (_liArtifacts != null)
            {
                for (int i = 0; i < _liArtifacts.Count; i++)
                {
                    DropEntry dropArtifactEntry = new DropEntry(new ArtifactDrop(_liArtifacts[i]), DropEntry.DropType.Artifact);
                    liDropEntries.Add(dropArtifactEntry);
                }
            }

            return liDropEntries;
        }

        /// <summary>
        /// Clears this player's artifact data and the possessed entity's artifact component, so a
        /// possessed entity must exist; the imprinted artifact is optionally restored afterwards.
        /// </summary>
        private void ClearArtifacts(bool _bReapplyImprintedArtifact)
        {
            DebugHelper.Log("Player Artifacts were cleared.", LogPrefix.Artifacts);

            m_artifactData.ClearArtifacts(m_rePlayer.id);
            CurrentPossessedEntity.SubComponent<EntityArtifacts>().ClearArtifacts();

            if (_bReapplyImprintedArtifact)
            {
                m_artifactData.ReapplyImprintedArtifact();
            }
        }

        #endregion

        #region Wand

        private void OnToggleWand(PlayerToggleWandEvent _event)
        {
            // Ignored before the first possession or with no controlled entity.
            if (!m_bFirstPossessionDone || CurrentControlledEntity == null)
            {
                return;
            }

            // Every controller receives every wand event; only the one whose controlled entity
            // belongs to the event's player reacts.
            if (CurrentControlledEntity.iPlayerId != _event.m_iRePlayer)
            {
                return;
            }

            // A stowed wand enables the swift state, an active wand disables it.
            SetWandStowedSwiftState(!_event.m_bWandActive);
        }

        #endregion

        #region Out Of Combat Effects

        private void InitializeOutOfCombatSwiftState()
        {
            // During override possession the cached character controller of the original entity is
            // kept.
            if (!bOverridePossessingEntity)
            {
                m_playerCharacterController = CurrentControlledEntity.SubComponent<EntityCharacterController>();
            }

            // Each possession re-evaluates the blocker, which can add or remove the swift state
            // straight away.
            UpdateWandStowedSwiftStateBlocker();
        }

        private void SetWandStowedSwiftState(bool _bEnable)
        {
            // Never changes swift state during override possession or without a controlled entity.
            if (bOverridePossessingEntity || CurrentControlledEntity == null) return;

            // The else branch covers both a disable request and an enable request while blocked;
            // example: enable with the blocker set removes the swift state.
            if (_bEnable && !m_bBlockWandStowedSwift)
            {
                Debug.Log("PlayerCursorController add swift state");
                m_playerCharacterController.ModifySwiftState(true, this);
                m_bOutOfCombatSwiftStateActive = true;
            }
            else
            {
                Debug.Log("PlayerCursorController remove swift state");
                m_playerCharacterController.ModifySwiftState(false, this);
                m_bOutOfCombatSwiftStateActive = false;
            }
        }

        private void OnStoryStateChanged(StoryStateData _activeStoryState)
        {
            // The story state argument is not read; any story change just re-evaluates the
            // blocker.
            UpdateWandStowedSwiftStateBlocker();
        }

        private void UpdateWandStowedSwiftStateBlocker()
        {
            // Only acts when the swift state disagrees with the blocker: blocked and active
            // removes it, unblocked and inactive sets it from the wand, adding it when the wand is
            // stowed.
            bool bNewBlockState = bBlockOutOfCombatSwiftState();

            m_bBlockWandStowedSwift = bNewBlockState;

            if (bNewBlockState)
            {
                if (m_bOutOfCombatSwiftStateActive)
                {
                    SetWandStowedSwiftState(false);
                }
            }
            else
            {
                if (!m_bOutOfCombatSwiftStateActive)
                {
                    SetWandStowedSwiftState(!m_spellHandler.bWandActive);
                }
            }
        }

        private bool bBlockOutOfCombatSwiftState()
        {
            return false;
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Signature of OnEntityDestroyed: player id and the destroy data of the entity.
        /// </summary>
        public delegate void EntityDestroyedEvent(int _iRePlayer, EntityDestroyData _destroyData);

        /// <summary>
        /// Signature of OnPlayerCompanionChanged: player id and the new companion data sheet, null
        /// when the companion was cleared.
        /// </summary>
        public delegate void PlayerCompanionChangedEvent(int _iPlayer, EntityDataSheet _companionDataSheet);

        #endregion
    }
}
