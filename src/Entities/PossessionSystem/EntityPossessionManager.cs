/*
 * Assigns and tracks the controllers that drive entities: one player controller per Rewired player
 * index and one AI controller per agent, each created the first time it possesses an entity and
 * then reused. It also runs the player teleport sequence. TeleportPlayers blocks input and physics
 * and fades the loading screen in. A coroutine then waits for scene loading and an optional
 * validator, moves the players and their companions, and, after the next collision fixed update,
 * fades out and restores input. The static bPlayerTeleportationActive flag spans that whole
 * sequence and blocks re-entry. Story sequence changes push cutscene input rules and a teleport
 * blocker, and scene-load triggers start an area transition.
 */
namespace ELLEDEX.Entities.PossessionSystem
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using WelroRix.Singletons;
    using WelroRix.Unity;
    using WelroRix.Unity.EventManager;
    using WelroRix.Unity.OdinInspector;
    using ELLEDEX.Audio;
    using ELLEDEX.EntityAbilities.Spells;
    using ELLEDEX.EntityStatSystem;
    using ELLEDEX.GameState;
    using ELLEDEX.InputUtils;
    using ELLEDEX.LoadingScreenSystem;
    using ELLEDEX.SaveLoad;
    using ELLEDEX.Entities.SubComponents;
    using ELLEDEX.World;
    using ELLEDEX.World.Story;
    using Rewired;
    using UnityEngine;

    /// <summary>
    /// Singleton that is set up through OrderedAwake, which builds the dictionaries and registers
    /// the instance, so the dictionaries are null until that call runs.
    /// </summary>
    public class EntityPossessionManager : MonoBehaviourSingleton<EntityPossessionManager>, IGravityBlocker, IOrderedInitializable
    {
        /// <summary>
        /// These three serialized references are handed to every PlayerEntityController this class
        /// creates.
        /// </summary>
        [SerializeField] private Controls.PlayerEntityControls m_playerEntityControls         = null;
        [SerializeField] private PlayerSpellData               m_playerDefaultSpells         = null;
        [SerializeField] private PlayerCursorController        p_playerCursorController      = null;
        /// <summary>
        /// Keyed by Rewired player index: 0 is player one and 1 the co-op player. The field is set
        /// to null when the manager is destroyed.
        /// </summary>
        [DebugWatch] private     Dictionary<int, PlayerEntityController>              m_dictPlayerEntityControllers = null;
        /// <summary>
        /// One controller per AI agent; repeated possessions by the same agent reuse its entry.
        /// </summary>
        private                  Dictionary<EntityAIAgent, AIEntityController>        m_dictAIEntityControllers     = null;
        /// <summary>
        /// Kept so that the fade-out at the end of a teleport uses the same transition type as the
        /// fade-in.
        /// </summary>
        private                  TransitionType                                       m_eTeleportLoadingScreenTransition;
        /// <summary>
        /// Read only when DoTeleportPlayers runs, which can be several frames after
        /// TeleportPlayers, so a later SetPlayerTeleportTargetValues call still changes the
        /// destination.
        /// </summary>
        private                  WorldTeleportationData                               m_teleportationData;
        /// <summary>
        /// Tells OnFixedUpdateAfterTeleportation whether it must fade the loading screen out or can
        /// end the teleport at once.
        /// </summary>
        private                  bool                                                 m_bTeleportationWithTransition;
        /// <summary>
        /// The fade callbacks are one-shot: each is invoked once and then cleared.
        /// </summary>
        private                  Action                                               m_loadingScreenFadedInCallback = null;
        private                  Action                                               m_loadingScreenFadedOutCallback = null;
        /// <summary>
        /// Polled every frame by the teleport coroutine; while it returns false, the players are
        /// not moved.
        /// </summary>
        private                  ValidatePlayerTeleportReadyDelegate                  m_readyForTeleportValidator = null;
        private                  bool                                                 m_bPlayPlayerTeleportFx     = false;
        
        /// <summary>
        /// Raised once per player index, when that index's controller is first created.
        /// </summary>
        public event PlayerEntityControllerCreatedEvent OnPlayerEntityControllerCreated;
        public delegate void PlayerEntityControllerCreatedEvent(PlayerEntityController _playerEntityController);

        /// <summary>
        /// Static, so it outlives an instance; OnDestroy clears its subscribers.
        /// </summary>
        public static event Action                      OnPlayersTeleportedAfterFixedUpdate;
        public bool bHasTeleportBlocker { get { return m_hashTeleportBlocker.Count > 0; } }
        /// <summary>
        /// True from the start of a teleport until its last step; while set, TeleportPlayers
        /// ignores new requests.
        /// </summary>
        public static bool bPlayerTeleportationActive           { get; private set; } = false;

        /// <summary>
        /// Runs in this order: build the dictionaries, register the singleton, report completion,
        /// then subscribe to game events.
        /// </summary>
        public void OrderedAwake(WelroRix.Unity.OrderedInitializer.InitializationCallback _finishedCallback)
        {
            m_dictAIEntityControllers = new Dictionary<EntityAIAgent, AIEntityController>();
            m_dictPlayerEntityControllers = new Dictionary<int, PlayerEntityController>();

            CreateInstance();

            _finishedCallback?.Invoke();

            PlayerEntitySpawner.s_OnBeforeAllPlayersDefeatedEvent += OnBeforeAllPlayersDefeatedEvent;
            SceneLoadTrigger.OnPlayerEnteredTrigger += OnPlayerEnteredSceneLoadTrigger;

            // The listener call returns the sequence already active, so a cutscene running before
            // this manager woke still gets its input rules and blocker.
            StorySequence_SO activeStorySequenceSO = StoryStateHandler.AddActiveStorySequenceChangedListener(OnActiveStorySequenceChanged);
            if (activeStorySequenceSO != null)
                OnActiveStorySequenceChanged(activeStorySequenceSO);
        }

        public void OrderedStart(WelroRix.Unity.OrderedInitializer.InitializationCallback _finishedCallback) { _finishedCallback?.Invoke(); }

        /// <summary>
        /// Unsubscribes from the static events and resets the static flag and event, since static
        /// state would otherwise carry over to a later instance.
        /// </summary>
        protected override void OnDestroy()
        {
            StoryStateHandler.OnActiveStorySequenceChanged -= OnActiveStorySequenceChanged;
            SceneLoadTrigger.OnPlayerEnteredTrigger -= OnPlayerEnteredSceneLoadTrigger;
            PlayerEntitySpawner.s_OnBeforeAllPlayersDefeatedEvent -= OnBeforeAllPlayersDefeatedEvent;

            bPlayerTeleportationActive = false;
            m_loadingScreenFadedInCallback = null;
            m_loadingScreenFadedOutCallback = null;
            OnPlayerEntityControllerCreated = null;
            OnPlayersTeleportedAfterFixedUpdate = null;

            DisposeAllEntityControllers();

            base.OnDestroy();
        }

        /// <summary>
        /// Disposes every player and AI controller. Once the dictionaries are null,
        /// GetPlayerController returns null for every index.
        /// </summary>
        private void DisposeAllEntityControllers()
        {
            foreach (KeyValuePair<int, PlayerEntityController> _item in m_dictPlayerEntityControllers)
                _item.Value.Dispose();

            m_dictPlayerEntityControllers = null;

            foreach (KeyValuePair<EntityAIAgent, AIEntityController> _item in m_dictAIEntityControllers)
                _item.Value.Dispose();

            m_dictAIEntityControllers = null;
        }

        /// <summary>
        /// Player one is dereferenced directly; player two is optional and skipped when absent.
        /// </summary>
        public void SetPlayerVisualState(bool _bEnable)
        {
            GetPlayerController(0).SetEntityVisualState(_bEnable);
            GetPlayerController(1)?.SetEntityVisualState(_bEnable);
        }

        /// <summary>
        /// Lazily creates the controller for a player index, binding it to the matching Rewired
        /// player. For example, a first call with 1 adds key 1 and raises
        /// OnPlayerEntityControllerCreated, while a second call with 1 returns the same instance
        /// without raising the event.
        /// </summary>
        private PlayerEntityController TryCreatePlayerEntityController(int _iPlayer)
        {
            if (!m_dictPlayerEntityControllers.TryGetValue(_iPlayer, out PlayerEntityController _entityController))
            {
                _entityController = new PlayerEntityController(ReInput.players.GetPlayer(_iPlayer), m_playerEntityControls, 
                                                               m_playerDefaultSpells, p_playerCursorController);
                m_dictPlayerEntityControllers.Add(_iPlayer, _entityController);
                OnPlayerEntityControllerCreated?.Invoke(_entityController);
            }
            return _entityController;
        }

        /// <summary>
        /// Creates the controller on the first lookup of an agent and stores it, so later
        /// possessions reuse it.
        /// </summary>
        private AIEntityController GetAIEntityController(EntityAIAgent _aiAgent)
        {
            if (!m_dictAIEntityControllers.TryGetValue(_aiAgent, out AIEntityController _entityController))
            {
                _entityController = new AIEntityController(_aiAgent);
                m_dictAIEntityControllers[_aiAgent] = _entityController;
            }
            return _entityController;
        }

        /// <summary>
        /// Ensures a controller exists, hands it the entity, then broadcasts a
        /// PlayerPossessionEvent carrying the entity, the index and the controller.
        /// </summary>
        public void PlayerPossessEntity(int _iPlayer, Entity _entity)
        {
            PlayerEntityController _playerController = TryCreatePlayerEntityController(_iPlayer);
            _playerController.PossessEntity(_entity);
            UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent((PlayerEntityEvent)new PlayerPossessionEvent(_entity, _iPlayer, _playerController));
        }

        /// <summary>
        /// The entity's EntityAIAgent subcomponent is the dictionary key, so one agent keeps one
        /// controller across entities.
        /// </summary>
        public void AgentPossessEntity(Entity _entity)
        {
            EntityAIAgent aiAgent = _entity.SubComponent<EntityAIAgent>();
            AIEntityController aiController = GetAIEntityController(aiAgent);
            aiController.PossessEntity(_entity);
        }

        /// <summary>
        /// Returns null when the index has no controller or after the controllers were disposed.
        /// </summary>
        public PlayerEntityController GetPlayerController(int _iPlayer)
        {
            if (m_dictPlayerEntityControllers == null)
                return null;

            m_dictPlayerEntityControllers.TryGetValue(_iPlayer, out PlayerEntityController _playerController);
            return _playerController;
        }

        /// <summary>
        /// Applies to indices 0 and 1 whether or not a second player is present.
        /// </summary>
        public void PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet _eRuleSet, bool _bClearStack = false, bool _bResetInputs = false)
        {
            PushControllerMapRuleSet(0, _eRuleSet, _bClearStack, _bResetInputs);
            PushControllerMapRuleSet(1, _eRuleSet, _bClearStack, _bResetInputs);
        }

        public void PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet _eRuleSet, int _iPriority, bool _bClearStack = false, bool _bResetInputs = false)
        {
            PushControllerMapRuleSet(0, _eRuleSet, _iPriority, _bClearStack, _bResetInputs);
            PushControllerMapRuleSet(1, _eRuleSet, _iPriority, _bClearStack, _bResetInputs);
        }

        /// <summary>
        /// Uses the priority that RewiredPlayerControllerMapRuleSetData defines as the default for
        /// the rule set.
        /// </summary>
        public void PushControllerMapRuleSet(int _iPlayer, ControllerMapRuleSet _eRuleSet, bool _bClearStack = false, bool _bResetInputs = false)
        {
            PushControllerMapRuleSet(_iPlayer, _eRuleSet, RewiredPlayerControllerMapRuleSetData.iGetDefaultPriorityForRuleSet(_eRuleSet), _bClearStack,
                                     _bResetInputs);
        }

        /// <summary>
        /// The input reset is deferred to a coroutine. The player's controller and entity are
        /// looked up at the end of the frame, and the reset is skipped if either is missing then.
        /// </summary>
        public void PushControllerMapRuleSet(int _iPlayer, ControllerMapRuleSet _eRuleSet, int _iPriority, bool _bClearStack = false, bool _bResetInputs = false)
        {
            RewiredControllerManager.Instance.PushControllerMapRuleSet(_iPlayer, _eRuleSet, _iPriority, _bClearStack);

            if (_bResetInputs)
                StartCoroutine(coroResetInputEndOfFrame(_iPlayer));
        }

        private IEnumerator coroResetInputEndOfFrame(int _iPlayer)
        {
            yield return new WaitForEndOfFrame();
            // Both null-conditionals matter, because the controller or its possessed entity can be
            // gone by the end of the frame.
            GetPlayerController(_iPlayer)?.CurrentPossessedEntity?.ResetAllInputs();
        }

        public void PopControllerMapRuleSetAllPlayers(ControllerMapRuleSet _eRuleSet)
        {
            PopControllerMapRuleSet(0, _eRuleSet);
            PopControllerMapRuleSet(1, _eRuleSet);
        }

        public void PopControllerMapRuleSet(int _iPlayer, ControllerMapRuleSet _eRuleSet) { RewiredControllerManager.Instance.PopControllerMapRuleSet(_iPlayer, _eRuleSet); }

        /// <summary>
        /// Walks every Rewired player index and skips any index that has no controller.
        /// </summary>
        private void OnBeforeAllPlayersDefeatedEvent()
        {
            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                PlayerEntityController _playerController = GetPlayerController(i);
                _playerController?.OnAllPlayersDefeated();
            }
        }

        /// <summary>
        /// Player one receives the modification with true and player two with false; player two is
        /// skipped when absent.
        /// </summary>
        public void OnPlayerPurchasedStatModification(EntityStatMod_SO _statModSO)
        {
            GetPlayerController(0).AddModificationList_SO(_statModSO, true);
            GetPlayerController(1)?.AddModificationList_SO(_statModSO, false);
        }

        /// <summary>
        /// Does nothing outside co-op. Otherwise it updates game state and the saved name for
        /// player two before the co-op player is removed.
        /// </summary>
        public void LeaveCoopMode()
        {
            if (!GameStateManager.bPlayingCoop)
                return;

            GameStateManager.OnCoopPlayerLeft();
            SaveLoadManager.SetPlayerTwoCharacterName();

            DespawnCoopPlayer();
        }

        /// <summary>
        /// Returns early when player two has no controller or no controlled entity. The abilities
        /// of the original body, or of the controlled entity when there is none, are interrupted;
        /// then the currently controlled entity is destroyed and the controller disposed.
        /// </summary>
        private void DespawnCoopPlayer()
        {
            PlayerEntityController playerController = GetPlayerController(1);
            if (playerController == null || playerController.CurrentControlledEntity == null)
                return;
            
            playerController.PlayTeleportLeaveFx(true);
            Entity     companion    = playerController.OriginalPossessedEntity ?? playerController.CurrentControlledEntity;
            EntityAbilityHandler _abilityHandler = companion.SubComponent<EntityAbilityHandler>();
            _abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedBySpecialEffect);
            playerController.CurrentControlledEntity.DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.SpecialEffect), true);
            playerController.Dispose();
            
            // setup new single player without player 2
            m_dictPlayerEntityControllers.Remove(1);
            
            PlayerEntitySpawner.Instance.OnCoopModeStopped();
        }

        #region Teleportation
        /// <summary>
        /// Blockers live in a set, so adding the same object twice still counts once, and one
        /// removal clears it.
        /// </summary>
        public void AddTeleportBlocker(object _blocker) { m_hashTeleportBlocker.Add(_blocker); }

        public void RemoveTeleportBlocker(object _blocker) { m_hashTeleportBlocker.Remove(_blocker); }

        public void SetPlayerTeleportTargetValues(WorldTeleportationData _teleportationData) { m_teleportationData = _teleportationData; }

        /// <summary>
        /// Starts a transitioned teleport and returns immediately; the players move later, once the
        /// loading screen has faded in. A second call while a teleport is active is ignored
        /// entirely, including its callbacks.
        /// </summary>
        public void TeleportPlayers(WorldTeleportationData _teleportationData, TransitionType _eLoadingScreenTransition, bool _bBlackScreenTransition, 
                                    Action _loadingScreenFadedInCallback = null, ValidatePlayerTeleportReadyDelegate _readyForPlayerTeleportValidator = null, 
                                    Action _loadingScreenFadedOutCallback = null, bool _bPlayTeleportFx = false)
        {
            if (bPlayerTeleportationActive)
                return;

            m_bPlayPlayerTeleportFx = _bPlayTeleportFx;
            bPlayerTeleportationActive = true;
            m_eTeleportLoadingScreenTransition = _eLoadingScreenTransition;
            SetPlayerTeleportTargetValues(_teleportationData);
            m_loadingScreenFadedInCallback = _loadingScreenFadedInCallback;
            m_readyForTeleportValidator = _readyForPlayerTeleportValidator;
            m_loadingScreenFadedOutCallback = _loadingScreenFadedOutCallback;

            UnityEventManager<WorldEvent>.Instance.TriggerEvent((WorldEvent)new PortalEnteredEvent());

            // NoInput is pushed with an input reset and stays on the stack until
            // OnTeleportLoadingScreenFadedOut pops it.
            PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet.NoInput, false, true);
            // The physics blocker is removed by the coroutine right after the players are moved.
            UnityHelper.AddPhysicsBlocker();
            LoadingScreen.RequestFadeIn(m_eTeleportLoadingScreenTransition, OnTeleportLoadingScreenFadedIn, _bBlackScreenTransition);

            if (m_bPlayPlayerTeleportFx)
                PlayPlayerTeleportLeaveFx();
        }

        /// <summary>
        /// Invokes the caller's faded-in callback (scene loading, for scene-load triggers) before
        /// the waiting coroutine starts, so that callback can begin the loading the coroutine then
        /// waits on.
        /// </summary>
        private void OnTeleportLoadingScreenFadedIn()
        {
            if (m_loadingScreenFadedInCallback != null)
            {
                m_loadingScreenFadedInCallback.Invoke();
                m_loadingScreenFadedInCallback = null;
            }

            StartCoroutine(coroTeleportPlayersAfterLoadingScreenFadeIn());
        }

        /// <summary>
        /// Yields each frame while scenes are loading or unloading, or while a validator exists and
        /// returns false.
        /// </summary>
        private IEnumerator coroTeleportPlayersAfterLoadingScreenFadeIn()
        {
            while (SceneManagement.UnitySceneManager.bIsLoadingOrUnloading || (m_readyForTeleportValidator != null && !m_readyForTeleportValidator()))
                yield return null;

            // The validator is cleared so that a later teleport without one does not reuse it.
            m_readyForTeleportValidator = null;

            DoTeleportPlayers(true);
            UnityHelper.RemovePhysicsBlocker();
        }

        /// <summary>
        /// Moves the players at once. It does not check the active flag, push NoInput, add a
        /// physics blocker or touch the loading screen, and the flag is cleared in the next
        /// collision fixed update.
        /// </summary>
        public void TeleportPlayersNoTransition(WorldTeleportationData _teleportationData)
        {
            bPlayerTeleportationActive = true;
            m_bPlayPlayerTeleportFx = false;
            m_teleportationData = _teleportationData;
            DoTeleportPlayers(false);
        }

        /// <summary>
        /// Each player's possessed entity and companion are moved to that player's slots in the
        /// teleport data; a missing controller, entity or companion is skipped.
        /// </summary>
        private void DoTeleportPlayers(bool _bWithTransition)
        {
            m_bTeleportationWithTransition = _bWithTransition;

            PlayerEntityController playerController = GetPlayerController(0);
            if (playerController != null)
            {
                playerController.CurrentPossessedEntity?.Teleport(m_teleportationData.m_v3TeleportPosP1, m_teleportationData.m_qTeleportRotationP1);
                if (playerController.CompanionEntity != null)
                    playerController.CompanionEntity.Teleport(m_teleportationData.m_v3TeleportPosP1Companion, m_teleportationData.m_qTeleportRotationP1Companion);
            }
            playerController = GetPlayerController(1);
            if (playerController != null)
            {
                playerController.CurrentPossessedEntity?.Teleport(m_teleportationData.m_v3TeleportPosP2, m_teleportationData.m_qTeleportRotationP2);
                if (playerController.CompanionEntity != null)
                    playerController.CompanionEntity.Teleport(m_teleportationData.m_v3TeleportPosP2Companion, m_teleportationData.m_qTeleportRotationP2Companion);
            }

            // Defers completion to the next collision fixed update, after the moved entities have
            // been processed.
            EntityCollisionManager.OnFixedUpdate += OnFixedUpdateAfterTeleportation;
        }

        /// <summary>
        /// Unsubscribes itself first, so it runs only once per teleport.
        /// </summary>
        private void OnFixedUpdateAfterTeleportation()
        {
            EntityCollisionManager.OnFixedUpdate -= OnFixedUpdateAfterTeleportation;

            OnPlayersTeleportedAfterFixedUpdate?.Invoke();

            // With a transition, the teleport ends only when the fade-out completes, and the
            // active flag stays set until then.
            if (m_bTeleportationWithTransition)
            {
                LoadingScreen.RequestFadeOut(m_eTeleportLoadingScreenTransition, OnTeleportLoadingScreenFadedOut);
                return;
            }

            bPlayerTeleportationActive = false;
        }

        /// <summary>
        /// The final step of a transitioned teleport: arrival effects, PortalExitedEvent, popping
        /// NoInput, then the one-shot faded-out callback, before the flag is cleared.
        /// </summary>
        private void OnTeleportLoadingScreenFadedOut()
        {
            if (m_bPlayPlayerTeleportFx)
                PlayPlayerTeleportArrivalFx(false);

            UnityEventManager<WorldEvent>.Instance.TriggerEvent((WorldEvent)new PortalExitedEvent());
            PopControllerMapRuleSetAllPlayers(ControllerMapRuleSet.NoInput);

            if (m_loadingScreenFadedOutCallback != null)
            {
                m_loadingScreenFadedOutCallback.Invoke();
                m_loadingScreenFadedOutCallback = null;
            }

            bPlayerTeleportationActive = false;
        }

        public void OnPlayerEnteredSceneLoadTrigger(Action _loadScenesCallback, bool _bResetPlayerPosition)
        {
            // Teleport target built for a scene-load trigger. When the position is not reset,
            // player 1 is re-placed at its current position; player 2 stays at the origin unless no
            // reset is requested and a second player exists. Companion positions stay at their
            // defaults.
            WorldTeleportationData teleportationData = default(WorldTeleportationData);
            // When no reset is requested, player one must have a controller with a possessed
            // entity, because its position is read directly.
            teleportationData.m_v3TeleportPosP1 = _bResetPlayerPosition ? Vector3.zero : GetPlayerController(0).CurrentPossessedEntity.transform.position;
            teleportationData.m_qTeleportRotationP1 = Quaternion.identity;
            teleportationData.m_v3TeleportPosP2 = Vector3.zero;
            teleportationData.m_qTeleportRotationP2 = Quaternion.identity;

            if (!_bResetPlayerPosition)
            {
                PlayerEntityController playerTwoController = GetPlayerController(1);
                if (playerTwoController != null && playerTwoController.CurrentPossessedEntity != null)
                    teleportationData.m_v3TeleportPosP2 = playerTwoController.CurrentPossessedEntity.transform.position;
            }

            // The scene-loading callback is passed as the faded-in callback, so scenes load behind
            // the loading screen and the coroutine waits for them to finish.
            TeleportPlayers(teleportationData, TransitionType.AreaTransition, false, _loadScenesCallback);
        }
        #endregion

        #region Interactive UI
        /// <summary>
        /// Opening freezes AI agents, interrupts player abilities and makes player bodies
        /// undamageable.
        /// </summary>
        public void OnInteractiveUIOpened()
        {
            EntityManager.Instance.DisableAgents();
            InterruptAllPlayerEntities();
            SetPlayerEntitiesUndamageable(true);
        }

        /// <summary>
        /// Closing re-enables agents and damage; interrupted abilities are not restarted.
        /// </summary>
        public void OnInteractiveUIClosed()
        {
            EntityManager.Instance.EnableAgents();
            SetPlayerEntitiesUndamageable(false);
        }

        #endregion

        #region Undamageable
        /// <summary>
        /// When a player controls a different entity, the original body is the one changed, and the
        /// controlled entity is left alone.
        /// </summary>
        public void SetPlayerEntitiesUndamageable(bool _bUndamageable)
        {
            foreach (KeyValuePair<int, PlayerEntityController> _item in m_dictPlayerEntityControllers)
            {
                if (_item.Value.OriginalPossessedEntity != null)
                    _item.Value.OriginalPossessedEntity.SetUndamageable(_bUndamageable);
                else
                    _item.Value.CurrentControlledEntity.SetUndamageable(_bUndamageable);
            }
        }
        #endregion

        #region Interruption
        /// <summary>
        /// Interrupts abilities on the controlled entity and, when it differs, on the original body
        /// as well.
        /// </summary>
        private void InterruptAllPlayerEntities()
        {
            foreach (KeyValuePair<int, PlayerEntityController> _item in m_dictPlayerEntityControllers)
            {
                _item.Value.CurrentControlledEntity.SubComponent<EntityAbilityHandler>().IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode
                                                                                                               .InterruptedBySpecialEffect);
                if (_item.Value.OriginalPossessedEntity != null)
                {
                    _item.Value.OriginalPossessedEntity.SubComponent<EntityAbilityHandler>().IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode
                        .InterruptedBySpecialEffect);
                }
            }
        }
        #endregion

        #region Cutscene
        private                  HashSet<object> m_hashTeleportBlocker   = new HashSet<object>();

        /// <summary>
        /// A non-null sequence marks a cutscene: the story handler becomes a teleport blocker and
        /// the Cutscene rule set is pushed for all players. A null sequence reverses both.
        /// </summary>
        private void OnActiveStorySequenceChanged(StorySequence_SO _activeStorySequenceSO)
        {
            if (_activeStorySequenceSO != null)
            {
                AddTeleportBlocker(StoryStateHandler.Instance);
                RewiredControllerManager.Instance.PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet.Cutscene);
            }
            else
            {

                RemoveTeleportBlocker(StoryStateHandler.Instance);
                RewiredControllerManager.Instance.PopControllerMapRuleSetAllPlayers(ControllerMapRuleSet.Cutscene);
            }
        }
        #endregion

        /// <summary>
        /// Returning false holds a pending teleport for another frame.
        /// </summary>
        public delegate bool ValidatePlayerTeleportReadyDelegate();

        #region Teleport FX
        /// <summary>
        /// The first argument is true only for player one (key 0).
        /// </summary>
        public void PlayPlayerTeleportArrivalFx(bool _bPlayerRespawn)
        {
            foreach (KeyValuePair<int, PlayerEntityController> _item in m_dictPlayerEntityControllers)
                _item.Value.PlayTeleportArrivalFx(_item.Key == 0, _bPlayerRespawn);
        }

        /// <summary>
        /// Like the arrival effects, this is played for every existing controller, and only key 0
        /// is flagged as player one.
        /// </summary>
        public void PlayPlayerTeleportLeaveFx()
        {
            foreach (KeyValuePair<int, PlayerEntityController> _item in m_dictPlayerEntityControllers)
                _item.Value.PlayTeleportLeaveFx(_item.Key == 0);

        }
        #endregion
    }
}
