/*
 * Routes one player's spell, wand and consumable input to whichever entity that player controls at
 * the moment. The owner constructs the handler and then calls SetEntity. SetEntity rebinds the
 * input, ability and interaction callbacks, and on its first call runs Initialize, which creates
 * the reusable event objects and subscribes to cutscene, story and combat notifications. Each
 * frame, OnUpdate draws or auto-stows the wand based on combat, lock-on and timing state. The
 * spell button callbacks turn changes in held state into casts, releases or interrupts on the
 * entity's ability handler. Transformation and possession switch to an override spell preset whose
 * fourth slot holds a revert ability.
 */
using WelroRix;
using WelroRix.Maths;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityStateMachine;
using ELLEDEX.Audio;
using ELLEDEX.Consumables;
using ELLEDEX.DropFramework;
using ELLEDEX.Encounter;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Spells;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;
using ELLEDEX.GenericGameEvents;
using ELLEDEX.Interactables;
using ELLEDEX.InputUtils;
using ELLEDEX.TaskSystem;
using ELLEDEX.World;
using ELLEDEX.World.Story;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Entities.PossessionSystem
{
    /// <summary>
    /// Keeps each button's held state in its own flag, so a callback only reacts when that button's
    /// state flips. The four event objects are created once and reused: their fields are changed
    /// before each trigger instead of allocating a new event.
    /// </summary>
    [Serializable]
    public class PlayerSpellHandler : IDisposable, IEntityInputReceiver
    {
        /// <summary>
        /// The game counts as paused when the pause menu event says so or when time scale is
        /// effectively zero. For example, a time scale of 0 blocks spell input even while
        /// m_bPauseMenuActive is false.
        /// </summary>
        private bool bGamePaused { get { return m_bPauseMenuActive || Time.timeScale <= Mathf.Epsilon; } }
        /// <summary>
        /// Any registered blocker suppresses both spell input and wand toggling. Because blockers
        /// are kept in a set, adding the same object twice still needs only one removal.
        /// </summary>
        private bool bHasInputBlockers { get { return m_hashSpellInputBlockers.Count > 0; } }

        private GameConstants.AbilityConstants m_abilityConstants = null;

        private List<IAbilityGetter> m_liUnlockedAbilities = null;
        private HashSet<UnityEngine.Object> m_hashSpellInputBlockers = null;

        /// <summary>
        /// Time a gamepad extra-spell cycle button went down. After jumping to the first spell it
        /// is set to infinity, so holding the button longer does not trigger the jump again.
        /// </summary>
        private float m_fSelectFirstExtraSpellStartHoldTime = 0;

        /// <summary>
        /// Last moment there was a reason to keep the wand out. The wand auto-stows once Time.time
        /// has moved past this value by fAutoStowWandTime.
        /// </summary>
        private float m_fLastWandUseTime = 0;

        private PlayerEntityController m_playerEntityController = null;
        private Rewired.Player m_rePlayer = null;

        private PlayerSpellData m_playerSpellData = null;

        private Entity m_entity = null;
        private EntityAbilityHandler m_abilityHandler = null;
        private EntityInteractionComponent m_interactionComponent = null;

        private bool m_bWandActive = false;
        private bool m_bWandVisualOnly = false;
        /// <summary>
        /// Mirrors the hard-lock flag from the latest targeting event for this player. While it is
        /// set, TryToggleWand refuses, so the wand cannot be stowed.
        /// </summary>
        private bool m_bLockedOnTarget = false;
        private bool m_bPauseMenuActive = false;
        private bool m_bInCombat = false;
        /// <summary>
        /// Last observed held state for each button. bSpellInputStateChanged compares against these
        /// flags to detect press and release edges.
        /// </summary>
        private bool m_bSpell1Input = false;
        private bool m_bSpell2Input = false;
        private bool m_bSpell3Input = false;
        /// <summary>
        /// While the modifier is held, spell buttons 1 and 2 read slots 3 and 4 instead of slots 1
        /// and 2.
        /// </summary>
        private bool m_bSpellModifierInput = false;
        private bool m_bSpell4Input = false;
        private bool m_bTransformed = false;
        /// <summary>
        /// Chooses which preset GetActiveSpellPreset returns. It is true while transformed or while
        /// possessing a non-player entity, and it also blocks wand toggling and extra-spell
        /// cycling.
        /// </summary>
        private bool m_bUseOverrideSpellPreset = false;
        /// <summary>
        /// Makes Initialize run only once per handler, even though SetEntity can be called many
        /// times.
        /// </summary>
        private bool m_bInitialized = false;
        private bool m_bCutsceneActive = false;
        /// <summary>
        /// Set while the story is in one of three listed cutscene states; it pauses the per-frame
        /// wand logic.
        /// </summary>
        private bool m_bBlockWandUpdate = false;

        /// <summary>
        /// Created in Initialize and therefore null until the first SetEntity call. Each keeps the
        /// entity it was built with.
        /// </summary>
        private ActiveSpellPresetChangedEvent m_spellPresetChangedEvent = null;
        private PlayerToggleWandEvent m_toggleWandEvent = null;
        private PlayerUnlockedSpellEvent m_unlockedSpellEvent = null;
        private PlayerActiveWildcardSpellChangedEvent m_wildcardSpellChangedEvent = null;

        /// <summary>
        /// When set, only a fresh press counts as spell input, so a button that is already held
        /// does not start a cast. The first press on any spell button clears it for every handler.
        /// </summary>
        public static bool s_bOnlyButtonDownCanStartSpell = false;
        /// <summary>
        /// When set, requests to mark the consumable unusable are ignored, so it never runs out.
        /// </summary>
        private static bool s_bInfinitePotions = false;
        /// <summary>
        /// When set, the wand is drawn each frame and kept out, as long as the per-frame checks let
        /// the update run.
        /// </summary>
        public static bool s_bForceDrawWand = false;

        public delegate void SpellSelectedEvent(SpellAbility _spell);
        public event SpellSelectedEvent m_onSpellSelectionFinished = null;

        public PlayerSpellData PlayerSpellData { get { return m_playerSpellData; } }
        public bool bWandActive { get { return m_bWandActive; } }
        public bool bWandVisualOnly { get { return m_bWandVisualOnly; } }
        public bool bTransformed { get { return m_bTransformed; } }

        /// <summary>
        /// Takes the spell data and the unlocked-abilities list by reference from the controller,
        /// so both are shared with it. Only the pause-menu listener is added here; the other
        /// subscriptions wait for SetEntity and Initialize.
        /// </summary>
        internal PlayerSpellHandler(PlayerEntityController _playerEntityController, GameConstants.AbilityConstants _abilityConstants)
        {
            m_playerEntityController = _playerEntityController;
            m_rePlayer = m_playerEntityController.rePlayer;
            
            m_playerSpellData = m_playerEntityController.PlayerSpellData;
            m_liUnlockedAbilities = m_playerEntityController.liUnlockedAbilities;
            m_hashSpellInputBlockers = new HashSet<UnityEngine.Object>();

            m_abilityConstants = _abilityConstants;

            UnityEventManager<PlayerEvent>.Instance.AddListener<PlayerTogglePauseMenuEvent>(OnTogglePauseMenu);
        }

        public void Dispose()
        {
            // The infinite-potions flag is static and shared by all players, so only the handler
            // with Rewired id 0 resets it.
            if (m_rePlayer.id == 0)
            {
                s_bInfinitePotions = false;
            }
            s_bForceDrawWand = false;

            m_onSpellSelectionFinished = null;
            m_toggleWandEvent = null;
            // Clears the spell data references held by the reused event objects before dropping
            // the objects themselves.
            m_spellPresetChangedEvent.m_playerSpellData = null;
            m_spellPresetChangedEvent = null;
            m_unlockedSpellEvent.m_arSpellPresets = null;
            m_unlockedSpellEvent = null;
            m_wildcardSpellChangedEvent.m_spellData = null;
            m_wildcardSpellChangedEvent = null;

            EntityManager.OnPlayerCombatStateChanged -= OnPlayerCombatStateChanged;
            // Each event manager instance is null-checked before its listener is removed, so
            // disposal still works when that manager no longer exists.
            if (UnityEventManager<PlayerEntityEvent>.Instance != null)
            {
                UnityEventManager<PlayerEntityEvent>.Instance.RemoveListener<PlayerTargetingDataChangedEvent>(OnTargetingDataChanged);
            }
            if (UnityEventManager<PlayerEvent>.Instance != null)
            {
                UnityEventManager<PlayerEvent>.Instance.RemoveListener<PlayerTogglePauseMenuEvent>(OnTogglePauseMenu);
            }
            if (UnityEventManager<WorldEvent>.Instance != null)
            {
                UnityEventManager<WorldEvent>.Instance.RemoveListener<PortalEnteredEvent>(OnEnteredPortal);
            }
            if (UnityEventManager<DropEvent>.Instance != null)
            {
                UnityEventManager<DropEvent>.Instance.RemoveListener<DropPickUpInitiatedEvent>(OnDropPickUpInitiated);
            }
            if (UnityEventManager<EncounterEvent>.Instance != null)
            {
                UnityEventManager<EncounterEvent>.Instance.RemoveListener<EncounterCompletedEvent>(OnEncounterCompleted);
            }
            GameStateManager.OnGameStateChanged -= OnGameStateChanged;
            StartCutsceneGameEvent.OnStartCutscene -= OnStartCutscene;
            StopCutsceneGameEvent.OnStopCutscene -= OnStopCutscene;
            StoryStateHandler.OnStoryStateChanged -= OnStoryStateChanged;
        }

        /// <summary>
        /// Switches the handler to a new controlled entity, or to no entity when given null.
        /// Callbacks on the previous entity are undone before the new ones are added.
        /// </summary>
        internal void SetEntity(Entity _entity)
        {
            // Blockers are cleared on every entity switch, so none carry over to the next entity.
            m_hashSpellInputBlockers.Clear();

            // Unhooks the previous ability handler and interaction component before their
            // references are replaced. Otherwise the old entity would keep calling into this
            // handler.
            if (m_abilityHandler != null)
            {
                m_abilityHandler.OnFinishedAbility -= OnFinishedAbility;
            }

            if (m_interactionComponent != null)
            {
                m_interactionComponent.OnBeginInteraction -= OnBeginInteraction;
            }

            if (m_entity != null)
            {
                m_entity.SubComponent<EntityInputHandler>().RemoveInputReceiver(this);
            }

            m_entity = _entity;
            if (m_entity != null)
            {
                m_entity.SubComponent<EntityInputHandler>().AddInputReceiver(this);
            }

            // The null-conditional access leaves both references null when no entity is given, and
            // the subscription guards below skip them.
            m_abilityHandler = m_entity?.SubComponent<EntityAbilityHandler>();
            if (m_abilityHandler != null)
            {
                m_abilityHandler.OnFinishedAbility += OnFinishedAbility;
            }

            m_interactionComponent = m_entity?.SubComponent<EntityInteractionComponent>();
            if (m_interactionComponent != null)
            {
                m_interactionComponent.OnBeginInteraction += OnBeginInteraction;
            }

            if (m_entity != null)
            {
                UnityEventManager<PlayerEntityEvent>.Instance.AddListener<PlayerTargetingDataChangedEvent>(OnTargetingDataChanged);
                UnityEventManager<WorldEvent>.Instance.AddListener<PortalEnteredEvent>(OnEnteredPortal);
                UnityEventManager<EncounterEvent>.Instance.AddListener<EncounterCompletedEvent>(OnEncounterCompleted);
                // The static game-state event is removed before it is added, so repeated SetEntity
                // calls with non-null entities leave exactly one subscription.
                GameStateManager.OnGameStateChanged -= OnGameStateChanged;
                GameStateManager.OnGameStateChanged += OnGameStateChanged;
                UnityEventManager<DropEvent>.Instance.AddListener<DropPickUpInitiatedEvent>(OnDropPickUpInitiated);
            }
            else
            {
                UnityEventManager<PlayerEntityEvent>.Instance.RemoveListener<PlayerTargetingDataChangedEvent>(OnTargetingDataChanged);
                UnityEventManager<WorldEvent>.Instance.RemoveListener<PortalEnteredEvent>(OnEnteredPortal);
                UnityEventManager<EncounterEvent>.Instance.RemoveListener<EncounterCompletedEvent>(OnEncounterCompleted);
                GameStateManager.OnGameStateChanged -= OnGameStateChanged;
                UnityEventManager<DropEvent>.Instance.RemoveListener<DropPickUpInitiatedEvent>(OnDropPickUpInitiated);
            }

            // Captured before Initialize sets the flag, so the preset refresh below runs only on
            // the second and later calls. On the first call, Initialize announces the stored
            // preset itself.
            bool bWasAlreadyInitialized = m_bInitialized;

            Initialize();

            // A transformed player keeps its transformation preset. Otherwise, a non-player entity
            // means possession: the override preset is used, with that entity's abilities and the
            // revert-possess ability. Returning to the player entity switches back to the player
            // preset.
            if (bWasAlreadyInitialized && m_entity != null && !m_bTransformed)
            {
                m_bUseOverrideSpellPreset = !m_entity.bIsPlayerEntity;
                if (m_bUseOverrideSpellPreset)
                {
                    // Make sure that the revert possess ability is up-to-date with the latest changes. 
                    UpdateOverrideSpellPreset(_entity.DataSheetInstance, m_abilityConstants.RevertPossessAbility);
                    SetActiveSpellPreset(m_playerSpellData.m_overrideSpellPreset);
                }
                else
                {
                    SetActiveSpellPreset(m_playerSpellData.m_playerSpellPreset);
                }
            }
        }

        /// <summary>
        /// When the game reaches PreWorldLoaded, the held consumable is made usable again without
        /// the refill sound.
        /// </summary>
        private void OnGameStateChanged(GameStateManager.GameState _eGameState)
        {
            if (_eGameState == GameStateManager.GameState.PreWorldLoaded)
            {
                SetConsumableUsableState(true, false);
            }
        }

        /// <summary>
        /// Must run after m_entity is assigned, because the event objects store the entity when
        /// they are constructed. Later entity switches do not recreate them.
        /// </summary>
        private void Initialize()
        {
            if (m_bInitialized)
            {
                return;
            }

            m_spellPresetChangedEvent = new ActiveSpellPresetChangedEvent(m_entity, m_rePlayer.id);
            m_wildcardSpellChangedEvent = new PlayerActiveWildcardSpellChangedEvent(m_entity, m_rePlayer.id, PlayerSpellData);
            m_toggleWandEvent = new PlayerToggleWandEvent(m_entity, m_rePlayer.id);
            m_unlockedSpellEvent = new PlayerUnlockedSpellEvent(m_entity, m_rePlayer.id, m_playerSpellData.m_arPresets, m_playerSpellData);

            StartCutsceneGameEvent.OnStartCutscene += OnStartCutscene;
            StopCutsceneGameEvent.OnStopCutscene += OnStopCutscene;
            StoryStateHandler.OnStoryStateChanged += OnStoryStateChanged;

            // The wand starts stowed. The consumable is rebuilt from the stored asset with
            // Instantiate, and SetConsumable first removes and destroys any instance that was
            // held.
            SetWandActive(false);
            SetConsumable(m_playerSpellData.m_consumableData.m_consumableSO,
                m_playerSpellData.m_consumableData.m_consumableSO != null ? GameObject.Instantiate(m_playerSpellData.m_consumableData.m_consumableSO) : null, true, true);
            m_playerSpellData.m_consumableData.Initialize();
            // Announces the stored preset index after clamping it into the preset array range.
            SetActiveSpellPreset(m_playerSpellData.m_iActiveSpellPreset);

            EntityManager.OnPlayerCombatStateChanged += OnPlayerCombatStateChanged;
            
            m_bInitialized = true;
        }

        /// <summary>
        /// Called every frame while the handler is bound. The wand logic inside assumes m_entity is
        /// set.
        /// </summary>
        internal void OnUpdate(float _fDeltaTime)
        {
            UpdateWandActiveState();
        }

        /// <summary>
        /// A false _bRevertToOriginal means a transformation: the override preset takes the new
        /// sheet's abilities plus the revert-transform ability in slot 4. The wand is then forced
        /// out through SetWandActive, which bypasses TryToggleWand's blockers. Reverting clears
        /// both flags and re-announces the stored preset index.
        /// </summary>
        internal void OnRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet, EntityDataSheetInstance _dataSheetInstance, bool _bRevertToOriginal)
        {
            m_bTransformed = !_bRevertToOriginal;
            m_bUseOverrideSpellPreset = m_bTransformed;

            if (_bRevertToOriginal)
            {
                SetActiveSpellPreset(m_playerSpellData.m_arPresets[m_playerSpellData.m_iActiveSpellPreset]);
            }
            else
            {
                UpdateOverrideSpellPreset(_dataSheetInstance, m_abilityConstants.RevertTransformAbility);
                SetActiveSpellPreset(m_playerSpellData.m_overrideSpellPreset);
                SetWandActive(true);
            }

            return;
        }

        /// <summary>
        /// Rebuilds the possession override preset whenever the possessed entity's data sheet
        /// changes at runtime, keeping the revert-possess ability in slot 4.
        /// </summary>
        public void OnRuntimeDataSheetChangedOfOverridePossessedEntity(EntityDataSheetInstance _newDataSheetInstance)
        {
            UpdateOverrideSpellPreset(_newDataSheetInstance, m_abilityConstants.RevertPossessAbility);
            SetActiveSpellPreset(m_playerSpellData.m_overrideSpellPreset);
        }

        /// <summary>
        /// Updates the override spell preset with provided inputs.
        /// Additionally, populate spell slots with the newDataSheet's.
        /// </summary>
        private void UpdateOverrideSpellPreset(EntityDataSheetInstance _newDataSheet, IAbilityGetter _ISlot4Ability)
        {
            PlayerSpellData playerSpellData = m_playerSpellData;
            // The override preset is created lazily on the first transformation or possession and
            // reused after that.
            if (playerSpellData.m_overrideSpellPreset == null)
            {
                playerSpellData.m_overrideSpellPreset = new SpellSelectionPreset();
            }
            // Override Slot4 with _ISlot4Ability
            m_playerSpellData.m_overrideSpellPreset.SetSpellAtSlot(_ISlot4Ability, SpellSelectionPreset.SpellSlot.Slot4);

            // Populate other slots by _newDataSheet.arPlayerControlledAbilities.
            bool bHasPlayerControlledAbilities = _newDataSheet.arPlayerControlledAbilities != null;
            // Only the first three entries of arPlayerControlledAbilities are used, and any
            // missing entry clears its slot. Example: a sheet with two abilities fills indices 0
            // and 1 and sets index 2 to null, while a null array clears all three.
            for (int i = 0; i < 3; ++i)
            {
                IAbilityGetter readAbility = null;
                if (bHasPlayerControlledAbilities && _newDataSheet.arPlayerControlledAbilities.Length > i)
                {
                    readAbility = _newDataSheet.arPlayerControlledAbilities[i];
                }
                m_playerSpellData.m_overrideSpellPreset.SetSpellAtIndex(readAbility, i);
            }
        }

        internal void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
        {
            // On a scene unload the consumable data is kept; any other destroy reason removes the
            // consumable and destroys its instance.
            if (_entityDestroyData.m_eDestroyReason == EntityDestroyData.DestroyReason.SceneUnloaded)
            {
                return;
            }

            RemoveConsumable(true);
        }

        /// <summary>
        /// Logs every finished ability. Only a consumable ability that finished normally, and was
        /// not interrupted, marks the consumable as used up and ends the cast sequence.
        /// </summary>
        private void OnFinishedAbility(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
        {
            DebugHelper.Log($"Player Finished Ability {(_abilityUsageData.IAbilityGetter as ScriptableObject)?.name}, {_eFinishAbilityMode}");
            // When an ability was used up, we disable the usage of the consumable.
            if (_abilityUsageData.IAbilityGetter.bIsConsumable && _eFinishAbilityMode == EntityAbilityHandler.FinishUsingAbilityMode.FinishedAbility)
            {
                SetConsumableUsableState(false);
                m_abilityHandler.bInCastSequence = false;
            }
        }

        public static void SetInfinitePotions(bool _bEnable)
        {
            s_bInfinitePotions = _bEnable;
        }

        /// <summary>
        /// Makes the held consumable usable or used up. With infinite potions on, requests to make
        /// it unusable return early, while refills still go through. The change event and the
        /// optional refill sound fire only when bSetConsumableUsableState returns true.
        /// </summary>
        public void SetConsumableUsableState(bool _bUsable, bool _bPlayChangedSFX = true)
        {
            if (!_bUsable && s_bInfinitePotions)
            {
                return;
            }

            // Update runtime data to match usability.
            if (m_playerSpellData.m_consumableData.bSetConsumableUsableState(_bUsable))
            {
                UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(new PlayerHeldConsumableUsableStateChangedEvent(m_entity, m_entity.iPlayerId, PlayerSpellData.m_consumableData));
                // A non-short-circuit & on two bools, so the sound plays only for a refill that
                // asks for sound.
                if (_bPlayChangedSFX & _bUsable)
                {
                    MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityAudioConstants.SfxConsumableRefill,
                        MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityAudioConstants.ConsumablesAudio3DSettings); // play refill sfx 
                }
            }
        }

        /// <summary>
        /// Acts only on consumable drops for this handler's entity while a consumable is held. The
        /// held consumable is spawned as a drop at the entity's position, then cleared without
        /// destroying its instance, because the spawned drop now references that instance.
        /// </summary>
        private void OnDropPickUpInitiated(DropPickUpInitiatedEvent _event)
        {
            if (_event.m_eDropType != DropEntry.DropType.Consumable || _event.m_entity != m_entity
                || !bHasConsumable)
            {
                return;
            }

            DropEntry drop = new DropEntry(new ConsumableDrop(m_playerSpellData.m_consumableData.m_consumableSO, m_playerSpellData.m_consumableData.m_consumableInstance), DropEntry.DropType.Consumable);
            MonoBehaviourSingleton<DropManager>.Instance.SpawnSingleDrop(drop, _event.m_entity.transform.position, MonoBehaviourSingleton<DropManager>.Instance.DropConstants.Consumable.SfxOnSwap);

            SetConsumable(null, null, false);
        }

        /// <summary>
        /// Always removes the current consumable first, so a null instance simply empties the hand.
        /// Otherwise the instance is stored and placed in slot 4 of the player preset, not the
        /// override preset. The event tells listeners whether the player preset is the one in use.
        /// </summary>
        public void SetConsumable(Consumable _consumableSO, Consumable _consumableInstance, bool _bDestroyInstance, bool _bOnPossession = false)
        {
            RemoveConsumable(_bDestroyInstance);

            if (_consumableInstance == null)
            {
                return;
            }

            PlayerSpellData.m_consumableData.SetConsumable(_consumableSO, _consumableInstance);
            PlayerSpellData.m_playerSpellPreset.SetSpellAtSlot(_consumableInstance, SpellSelectionPreset.SpellSlot.Slot4);
            DebugHelper.Log($"Player {m_rePlayer.id} picked up consumable {_consumableInstance.name}.");

            UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(new PlayerHeldConsumableChangedEvent(m_entity, m_entity.iPlayerId, PlayerSpellData.m_consumableData.m_consumableInstance,
                _bOnPossession, !m_bUseOverrideSpellPreset));
        }

        /// <summary>
        /// Does nothing when no consumable is held. Otherwise it clears slot 4 of the player preset
        /// and announces an empty hand.
        /// </summary>
        private void RemoveConsumable(bool _bDestroyInstance)
        {
            if (!bHasConsumable)
            {
                return;
            }

            PlayerSpellData.m_consumableData.RemoveConsumable(_bDestroyInstance);

            m_playerSpellData.m_playerSpellPreset.SetSpellAtSlot(null, SpellSelectionPreset.SpellSlot.Slot4);
            UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(new PlayerHeldConsumableChangedEvent(m_entity, m_entity.iPlayerId, null, false, !m_bUseOverrideSpellPreset));
        }

        /// <summary>
        /// If consumable's flag evaluates true for this enemy, refill the consumable's uses 
        /// </summary>
        private void OnEncounterCompleted(EncounterCompletedEvent _event)
        {
            // The consumable data decides from the encounter type whether to refill; a refill also
            // plays the refill sound.
            if (PlayerSpellData.m_consumableData.bShouldRefillConsumable(_event.m_encounter.eEncounterType))
            {
                SetConsumableUsableState(true);
            }
        }


        /// <summary>
        /// Null-safe through both spell data and consumable data, so it reads false instead of
        /// throwing before that data exists.
        /// </summary>
        public bool bHasConsumable { get { return PlayerSpellData?.m_consumableData?.m_consumableInstance != null; } }

        private void OnEnteredPortal(PortalEnteredEvent _event)
        {
            // Entering a portal cancels the current ability, though only when abilities are cast
            // with selection; see TryInterruptAbility.
            TryInterruptAbility();
        }

        private void OnTogglePauseMenu(PlayerTogglePauseMenuEvent _event)
        {
            m_bPauseMenuActive = _event.m_bPaused;
        }

        private void OnPlayerCombatStateChanged(bool _bInCombat)
        {
            // Stored even when no entity is bound, so the flag is already correct when an entity
            // is bound later.
            m_bInCombat = _bInCombat;
            if (m_entity == null)
            {
                return;
            }

            // Both entering and leaving combat call TryDrawWand. A stowed wand is toggled out,
            // subject to TryToggleWand's checks, and an active one may refresh its stow timer.
            TryDrawWand();
        }

        private void OnStartCutscene()
        {
            m_bCutsceneActive = true;
        }

        private void OnStopCutscene()
        {
            m_bCutsceneActive = false;
        }

        private void OnStoryStateChanged(StoryStateData _activeStoryState)
        {
            // Recomputed on every story state change, so the block lifts as soon as the state
            // changes to any unlisted value.
            m_bBlockWandUpdate = _activeStoryState.eStoryState == StoryStateHandler.StoryState.Cutscene_PreProgression_01
                || _activeStoryState.eStoryState == StoryStateHandler.StoryState.Cutscene_PreProgression_03
                || _activeStoryState.eStoryState == StoryStateHandler.StoryState.Cutscene_Progress_01To02;
        }

        private bool bBlockUpdateWand()
        {
            return m_bCutsceneActive || m_bBlockWandUpdate;
        }

        /// <summary>
        /// Runs only for the player's own entity and outside cutscenes. Example: with
        /// fAutoStowWandTime of 5, a wand drawn at time 10 with no combat, lock-on, active ability
        /// or UI stows on the first frame at or after time 15. Any of those conditions keeps moving
        /// the timestamp forward.
        /// </summary>
        private void UpdateWandActiveState()
        {
            if (!m_entity.bIsPlayerEntity || bBlockUpdateWand())
            {
                return;
            }

            if (s_bForceDrawWand || m_entity.CharacterController.bRotateTowardsLookAtTarget)
            {
                TryDrawWand();
            }

            // If wand's not active, the following logic does not apply. 
            if (!m_bWandActive)
            {
                return;
            }

            // Update the last wand use timestamp if enemies are near.
            if (s_bForceDrawWand || m_abilityHandler.bUsingAbility || m_bLockedOnTarget || m_bInCombat
                || GameStateManager.s_bAnyUIActive)
            {
                m_fLastWandUseTime = Time.time;
            }

            if (Time.time - m_fLastWandUseTime >= m_abilityConstants.fAutoStowWandTime)
            {
                // If a blocker makes the toggle fail, the elapsed time still exceeds the limit, so
                // stowing is tried again every frame until it succeeds.
                TryToggleWand();
            }
        }

        /// <summary>
        /// An interactable that skips the interaction animation does nothing here, while a null
        /// interactable still goes on. With the wand stowed, only the toggle animation plays and
        /// m_bWandVisualOnly is set; the logical wand state stays false.
        /// </summary>
        private void OnBeginInteraction(IInteractable _IInteractable) 
        {
            if (_IInteractable != null && !_IInteractable.bPlayInteractionAnimation) 
            {
                return;
            }

            if (!m_bWandActive)
            {
                m_bWandVisualOnly = true;
                m_entity.SubComponent<EntityAnimation>().SetTrigger(EntityAnimatorParameters.s_iToggleWandAnimParam);
            }
            else
            {
                TryDrawWand();
            }
        }

        internal void SetWandVisualOnlyValue(bool _bValue)
        {
            m_bWandVisualOnly = _bValue;
        }

        /// <summary>
        /// For an active wand, gamepad input alone refreshes the stow timer, while other devices
        /// need a held spell button. A stowed wand is toggled out, subject to TryToggleWand's
        /// checks.
        /// </summary>
        internal void TryDrawWand()
        {
            if (m_bWandActive)
            {
                if (MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_rePlayer.id))
                {
                    m_fLastWandUseTime = Time.time;
                    return;
                }

                if (bAnySpellInput())
                {
                    m_fLastWandUseTime = Time.time;
                }
            }
            else
            {
                TryToggleWand();
            }
        }

        private bool bAnySpellInput()
        {
            return m_bSpell1Input || m_bSpell2Input || m_bSpell3Input || m_bSpell4Input;
        }

        //Toggles wand stow/sheath 
        private void TryToggleWand()
        {
            // Cannot toggle wand while we are locked on a target
            if (bHasInputBlockers || m_bLockedOnTarget || m_bUseOverrideSpellPreset || m_abilityHandler.bUsingAbility)
            {
                return;
            }

            // The same path both draws and auto-stows the wand, so the blockers that prevent
            // drawing also keep an active wand out.
            SetWandActive(!m_bWandActive);
        }

        private void SetWandActive(bool _bWandActive)
        {
            // Drawing is refused when no presets exist, but stowing always goes through.
            if (_bWandActive && m_playerSpellData.m_arPresets.Length == 0)
            {
                return;
            }

            if (_bWandActive)
            {
                // Drawing restarts the stow timer, so auto-stow counts from the moment the wand
                // comes out.
                m_fLastWandUseTime = Time.time;
            }

            m_bWandActive = _bWandActive;
            m_toggleWandEvent.m_bWandActive = m_bWandActive;

            EntityAnimation entityAnimation = m_entity.SubComponent<EntityAnimation>();
            // The animator bool holds the lasting state, and the trigger plays the transition. The
            // reused event then broadcasts the new state.
            entityAnimation.SetBool(EntityAnimatorParameters.s_iWandActiveAnimParam, m_bWandActive);
            entityAnimation.SetTrigger(EntityAnimatorParameters.s_iToggleWandAnimParam);
            UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(m_toggleWandEvent);
        }

        private void OnTargetingDataChanged(PlayerTargetingDataChangedEvent _event)
        {
            // Ignores targeting events meant for other players, and all events while no entity is
            // bound.
            if (m_entity == null || _event.m_iRePlayer != m_entity.iPlayerId)
            {
                return;
            }

            m_bLockedOnTarget = _event.m_targetingData.bHardLock;
            // If we're hard lock and wand is sheathed, we should draw the wand.
            if (m_bLockedOnTarget && !m_bWandActive)
            {
                // Called directly rather than through TryToggleWand, so a hard lock draws the wand
                // even while blockers or an override preset would refuse a toggle.
                SetWandActive(true);
            }
        }

        internal void OnPreviousExtraSpellInput(InputActionEventData _input)
        {
            // Previous passes a direction of -1 and Next passes +1. Both allow a held gamepad
            // button to jump to the first extra spell.
            OnDirectionalExtraSpellInput(_input, -1, true);
        }

        internal void OnNextExtraSpellInput(InputActionEventData _input)
        {
            OnDirectionalExtraSpellInput(_input, 1, true);
        }
        
        private void OnDirectionalExtraSpellInput(InputActionEventData _input, int _iDirection, bool _bCanSwitchToFirst)
        {
            // Cycling is disabled while an override preset is active, or when fewer than two
            // unignored extra spells remain.
            if (m_bUseOverrideSpellPreset)
            {
                return;
            }

            if (PlayerSpellData.m_unignoredExtraSpellList.Count <= 1)
            {
                return;
            }

            // On a gamepad, a press starts the hold timer and draws the wand, a short-press
            // release steps one spell, and a hold longer than fSelectFirstExtraSpellHoldDuration
            // jumps to the first spell. Example: with a duration of 0.5, pressing at 3.0 and still
            // holding at 3.5 selects index 0.
            if (MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_rePlayer.id))
            {
                if (_input.GetButtonDown())
                {
                    if (_bCanSwitchToFirst)
                    {
                        m_fSelectFirstExtraSpellStartHoldTime = Time.time;
                    }
                    TryDrawWand();
                }
                else if (_input.GetButtonShortPressUp())
                {
                    SwitchToNextExtraSpell(_iDirection);
                }
                else if (_bCanSwitchToFirst
                    && _input.GetButton() && Time.time - m_fSelectFirstExtraSpellStartHoldTime >= m_abilityConstants.fSelectFirstExtraSpellHoldDuration)
                {
                    SwitchToFirstExtraSpell();
                }
            }
            else
            {
                // Other devices are read as an axis: any positive delta draws the wand and steps
                // once in the given direction.
                if (_input.GetAxisDelta() > 0)
                {
                    TryDrawWand();
                    SwitchToNextExtraSpell(_iDirection);
                }
            }
        }

        internal void OnSelectFirstExtraSpellInput(InputActionEventData _input)
        {
            if (m_bUseOverrideSpellPreset)
            {
                return;
            }

            if (PlayerSpellData.m_unignoredExtraSpellList.Count <= 1)
            {
                return;
            }

            // Acts only on a positive axis delta, drawing the wand before selecting index 0.
            if (_input.GetAxisDelta() > 0)
            {
                TryDrawWand();
                SwitchToFirstExtraSpell();
            }
        }

        private void SwitchToNextExtraSpell(int _iDirection)
        {
            int iActiveSpellIndex = PlayerSpellData.m_iActiveExtraSpell;
            // ModifyZeroBasedIndex moves the active index by the direction, bounded by the count
            // of unignored extra spells.
            MathHelper.ModifyZeroBasedIndex(ref iActiveSpellIndex, _iDirection, PlayerSpellData.m_unignoredExtraSpellList.Count);
            SetActiveExtraSpell(iActiveSpellIndex);

            // The UI event carries the scroll direction and asks for an animated, not instant,
            // update.
            m_wildcardSpellChangedEvent.m_bInstantUiUpdate = false;
            m_wildcardSpellChangedEvent.m_iScrollDirection = _iDirection;
            UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(m_wildcardSpellChangedEvent);
        }

        private void SwitchToFirstExtraSpell()
        {
            // Setting the hold start to infinity keeps the hold check in
            // OnDirectionalExtraSpellInput false until the next press resets it.
            m_fSelectFirstExtraSpellStartHoldTime = Mathf.Infinity;
            SetActiveExtraSpell(0);

            m_wildcardSpellChangedEvent.m_bInstantUiUpdate = true;
            m_wildcardSpellChangedEvent.m_iScrollDirection = 0;
            UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(m_wildcardSpellChangedEvent);
        }

        private void SetActiveExtraSpell(int _iIndex)
        {
            PlayerSpellData.SetActiveExtraSpellByIndex(_iIndex);
        }

        private SpellSelectionPreset GetActiveSpellPreset()
        {
            return m_bUseOverrideSpellPreset ? m_playerSpellData.m_overrideSpellPreset : PlayerSpellData.m_playerSpellPreset;
        }

        internal void OnSpell1Input(InputActionEventData _input)
        {
            // Each spell callback drops input while paused, while blocked, or while the pointer is
            // over a UI selectable. It then acts only on a press or release edge.
            if (bIgnoreSpellInput())
            {
                return;
            }

            if (!bSpellInputStateChanged(_input, ref m_bSpell1Input))
            {
                return;
            }

            SpellSelectionPreset.SpellSlot eSlot;
            OnSpellInputStateChanged(m_bSpell1Input, IGetSpell1(out eSlot), eSlot);
        }

        private IAbilityGetter IGetSpell1(out SpellSelectionPreset.SpellSlot o_eSlot)
        {
            // With the modifier held, button 1 reads slot 3 instead of slot 1.
            o_eSlot = m_bSpellModifierInput ? SpellSelectionPreset.SpellSlot.Slot3 : SpellSelectionPreset.SpellSlot.Slot1;
            return GetActiveSpellPreset().GetSpell(o_eSlot);
        }

        internal void OnSpell2Input(InputActionEventData _input)
        {
            if (bIgnoreSpellInput())
            {
                return;
            }

            if (!bSpellInputStateChanged(_input, ref m_bSpell2Input))
            {
                return;
            }

            SpellSelectionPreset.SpellSlot eSlot;
            OnSpellInputStateChanged(m_bSpell2Input, IGetSpell2(out eSlot), eSlot);
        }

        private IAbilityGetter IGetSpell2(out SpellSelectionPreset.SpellSlot o_eSlot)
        {
            // With the modifier held, button 2 reads slot 4 instead of slot 2.
            o_eSlot = m_bSpellModifierInput ? SpellSelectionPreset.SpellSlot.Slot4 : SpellSelectionPreset.SpellSlot.Slot2;
            return GetActiveSpellPreset().GetSpell(o_eSlot);
        }

        internal void OnSpell3Input(InputActionEventData _input)
        {
            if (bIgnoreSpellInput())
            {
                return;
            }

            if (!bSpellInputStateChanged(_input, ref m_bSpell3Input))
            {
                return;
            }

            // Button 3 reads preset index 2 and reports Slot3, whatever the modifier state.
            OnSpellInputStateChanged(m_bSpell3Input, GetActiveSpellPreset().GetSpell(2), SpellSelectionPreset.SpellSlot.Slot3);
        }

        /// <summary>
        /// Tracks whether the modifier is held. A cast already started is not affected, because the
        /// release branch of OnSpellInputStateChanged does not use the spell passed to it.
        /// </summary>
        internal void OnAbilityModifierInput(InputActionEventData _input)
        {
            if (bIgnoreSpellInput())
            {
                return;
            }

            if (!bSpellInputStateChanged(_input, ref m_bSpellModifierInput))
            {
                return;
            }

            m_bSpellModifierInput = _input.GetButtonDown() || _input.GetButton();
        }

        internal void OnSpell4Input(InputActionEventData _input)
        {
            if (bIgnoreSpellInput())
            {
                return;
            }

            if (!bSpellInputStateChanged(_input, ref m_bSpell4Input))
            {
                return;
            }

            // Button 4 reads preset index 3 and reports Slot4, whatever the modifier state.
            OnSpellInputStateChanged(m_bSpell4Input, GetActiveSpellPreset().GetSpell(3), SpellSelectionPreset.SpellSlot.Slot4);
        }

        private bool bIgnoreSpellInput()
        {
            return bGamePaused || bHasInputBlockers || RewiredControllerManager.s_bPointerOverUiSelectable;
        }

        /// <summary>
        /// Works out the held state from this event, stores it and reports whether it changed.
        /// Normally GetButtonDown or GetButton counts as held. With s_bOnlyButtonDownCanStartSpell
        /// set, only the press frame counts. Example: if the button was already held, GetButtonDown
        /// is false, the state stays false and no cast starts.
        /// </summary>
        private bool bSpellInputStateChanged(InputActionEventData _input, ref bool r_bInputState)
        {
            bool bButtonDown = _input.GetButtonDown();

            bool bInputReceived = bButtonDown;
            if (!bInputReceived && !s_bOnlyButtonDownCanStartSpell)
            {
                bInputReceived |= _input.GetButton();
            }

            if (s_bOnlyButtonDownCanStartSpell && bButtonDown)
            {
                // Cleared on the first real press, after which held buttons count again for every
                // handler.
                s_bOnlyButtonDownCanStartSpell = false;
            }

            // No input state change
            if (bInputReceived == r_bInputState)
            {
                return false;
            }

            r_bInputState = bInputReceived;
            return true;
        }

        private void OnSpellInputStateChanged(bool _bInputState, IAbilityGetter _abilityGetter, SpellSelectionPreset.SpellSlot _eSlot)
        {
            // On a press, the wand is drawn and any pending toggle trigger is reset, so the toggle
            // animation does not interrupt the cast. A null or unusable spell gets feedback
            // instead of a cast.
            if (_bInputState)
            {
                TryDrawWand();
                m_entity.SubComponent<EntityAnimation>().ResetTrigger(EntityAnimatorParameters.s_iToggleWandAnimParam);

                if (_abilityGetter == null || !_abilityGetter.bIsAbilityUsable)
                {
                    OnSpellWasUnusable(_abilityGetter);
                    return;
                }

                bool bMustWaitOneFrameUntilStartingCastSequence = false;

                // Force end our current abilities, regardless of channel or not, and prepare to start another one.
                if (m_abilityHandler.bUsingAbility)
                {
                    bool bSameAbility = m_abilityHandler.AbilityDataInUse.IAbilityGetter == _abilityGetter;
                    TryInterruptAbility();

                    if (m_abilityHandler.bRecovering && !bSameAbility)
                    {
                        m_abilityHandler.InterruptRecovery();
                    }

                    bMustWaitOneFrameUntilStartingCastSequence = !m_abilityHandler.bRecovering || !bSameAbility;
                }

                CastSpell(_abilityGetter, _eSlot, bMustWaitOneFrameUntilStartingCastSequence);
            }
            else
            {
                // Stop aiming and apply the ability effects, or interrupt the ability.
                if (m_abilityHandler.bUsingAbility)
                {
                    // Power-charged spells fire on release if any power level was reached, and are
                    // cancelled otherwise. Aimed, fully charged, non-continuous spells fire on
                    // release. Everything else is interrupted.
                    if (m_abilityHandler.AbilityDataInUse.ActivationData.bIsPowerChargedAbility)
                    {
                        if (m_abilityHandler.bHasAnyPowerlevel)
                        {
                            m_abilityHandler.bFinishedAimingOrPowerCharging = true;
                        }
                        else
                        {
                            TryInterruptAbility();
                        }
                    }
                    else if (m_abilityHandler.AbilityDataInUse.TargetingData.bIsAimed
                        && m_abilityHandler.bFinishedCharging
                        && !m_abilityHandler.AbilityDataInUse.ActivationData.bIsContinuousAbility)
                    {
                        m_abilityHandler.bFinishedAimingOrPowerCharging = true;
                    }
                    else
                    {
                        TryInterruptAbility();
                    }
                }

                // Cleared on every release, whether or not the ability fired.
                m_abilityHandler.bInCastSequence = false;
            }
        }

        /// <summary>
        /// Only consumables give feedback, playing the out-of-resource interruption sound; other
        /// unusable spells and empty slots stay silent.
        /// </summary>
        private void OnSpellWasUnusable(IAbilityGetter _IAbilityGetter)
        {
            if (_IAbilityGetter == null)
            {
                return;
            }


            if (_IAbilityGetter.bIsConsumable)
            {
                AudioClipData tempSfx = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityAudioConstants.GetAbilityInterruptionSfx(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedOutOfResource);
                MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(tempSfx);
            }
        }

        private void CastSpell(IAbilityGetter _ISpell, SpellSelectionPreset.SpellSlot _eSlot, bool _bWaitOneFrame)
        {
            // The ability getter and slot are set right away, even when the cast sequence itself
            // starts a frame later.
            m_abilityHandler.SetAbilityGetter(_ISpell, _eSlot);

            // With ability selection, we must wait for at least one frame, so the targeting handler can pick the correct transform. 
            if (_bWaitOneFrame)
            {
                // The coroutine runs on a shared Coroutiner object, because this class is not a
                // MonoBehaviour.
                MonoBehaviourSingletonLazy<Coroutiner>.Instance.StartCoroutine(coroStartCastSequenceNextFrame());
            }
            else
            {
                m_abilityHandler.bStartCastSequence();
            }
        }

        private IEnumerator coroStartCastSequenceNextFrame()
        {
            yield return null;
            m_abilityHandler.bStartCastSequence();
        }

        // If we don't cast with selection, calling IInterruptAbility will interrupt based on input. We don't want to base this on input. 
        private void TryInterruptAbility()
        {
            // Does nothing when abilities are not cast with selection, so callers such as portal
            // entry and spell presses have no effect in that mode.
            if (m_abilityHandler.AbilityConstants.m_bCastAbilityWithSelection)
            {
                m_abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedManually);
            }
        }

        private void SetActiveSpellPreset(int _iPreset, bool _bTriggeredByPlayerInput = false)
        {
            // Clamps the stored index into the preset range. Example: an index of 5 with 3 presets
            // becomes 2, and a negative index becomes 0.
            m_playerSpellData.m_iActiveSpellPreset = Mathf.Clamp(_iPreset, 0, m_playerSpellData.m_arPresets.Length - 1);
            m_spellPresetChangedEvent.m_playerSpellData = PlayerSpellData;

            SetActiveSpellPreset(m_playerSpellData.m_arPresets[m_playerSpellData.m_iActiveSpellPreset], _bTriggeredByPlayerInput);
        }

        private void SetActiveSpellPreset(SpellSelectionPreset _preset, bool _bTriggeredByPlayerInput = false)
        {
            // Fills the reused preset event with the current override flag, the spell data and the
            // input origin, then broadcasts it.
            m_spellPresetChangedEvent.m_bUseOverrideSpellPreset = m_bUseOverrideSpellPreset;
            m_spellPresetChangedEvent.m_playerSpellData = PlayerSpellData;
            m_spellPresetChangedEvent.m_bTriggeredByPlayerInput = _bTriggeredByPlayerInput;

            UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(m_spellPresetChangedEvent);
        }

        internal void OnSpellUnlocked(IAbilityGetter _ISpell)
        {
            // A newly unlocked spell goes into the first empty action slot of any preset. Failing
            // that, it joins both extra-spell lists and becomes active if no extra spell was
            // active. The event reports the size of the shared unlocked list, which this method
            // does not add to.
            if (!bTryAddUnlockedSpellToActionSpells(_ISpell))
            {
                ExtraSpellData extraSpellData = new ExtraSpellData(_ISpell);
                PlayerSpellData.m_extraSpellList.Add(extraSpellData);
                PlayerSpellData.m_unignoredExtraSpellList.Add(extraSpellData);
                if (PlayerSpellData.m_iActiveExtraSpell < 0)
                {
                    SetActiveExtraSpell(0);
                }
            }
            m_unlockedSpellEvent.m_ISpell = _ISpell;
            m_unlockedSpellEvent.m_iUnlockedSpells = m_liUnlockedAbilities.Count;
            UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(m_unlockedSpellEvent);
        }

        private bool bTryAddUnlockedSpellToActionSpells(IAbilityGetter _IUnlockedSpell)
        {
            // Search order is preset 0 index 0, preset 0 index 1, preset 1 index 0, and so on; the
            // first empty slot wins.
            for (int i = 0; i < PlayerSpellData.m_arPresets.Length; ++i)
            {
                SpellSelectionPreset preset = PlayerSpellData.m_arPresets[i];
                if (bTryAddSpellToActionSlot(_IUnlockedSpell, preset, 0))
                {
                    return true;
                }
                if (bTryAddSpellToActionSlot(_IUnlockedSpell, preset, 1))
                {
                    return true;
                }
            }
            return false;
        }

        private bool bTryAddSpellToActionSlot(IAbilityGetter _IUnlockedSpell, SpellSelectionPreset _preset, int _iSlot)
        {
            if (_preset.bHasSpellAtSlot(_iSlot))
            {
                return false;
            }
            _preset.SetSpellAtIndex(_IUnlockedSpell, _iSlot);
            return true;
        }

        public bool bIsAbilityUnlocked(IAbilityGetter _ability)
        {
            // Returns false rather than throwing when the controller supplied no unlocked list.
            return m_liUnlockedAbilities != null && m_liUnlockedAbilities.Contains(_ability);
        }

        public void IAddInputBlocker(UnityEngine.Object _blocker)
        {
            // Any object can block spell input. The block lasts until that same object is removed
            // or SetEntity clears all blockers.
            m_hashSpellInputBlockers.Add(_blocker);
        }

        public void IRemoveInputBlocker(UnityEngine.Object _blocker)
        {
            m_hashSpellInputBlockers.Remove(_blocker);
        }
        /// <summary>
        /// Resets nothing, so held-button and modifier flags persist across this call.
        /// </summary>
        public void IResetInputs() { }
    }
}
