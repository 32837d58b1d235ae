/*
 * Drives one player's targeting cursor and target choice for whichever entity that player
 * currently owns. Targets come from mouse raycasts, a viewport-distance search, or gamepad
 * directional switches, and are fed into PlayerTargetingData, the PlayerTargetingTrigger and the
 * EntityCursor. Initialize must run before SetOwnerEntity, because SetOwnerEntity uses the cursor,
 * indicator and event that Initialize creates; it also moves input and ability-handler
 * subscriptions whenever the owner changes. OnUpdate picks the joystick or the mouse path each
 * frame. Ability callbacks switch the cursor into guided movement and back, and every hard-lock
 * change passes through bUpdateHardLockState, which refreshes look-at and highlight and raises a
 * lock-changed event.
 */
using System;
using UnityEngine;

using Rewired;
using ECM.Common;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.GameConstants;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.AbilityArea;
using ELLEDEX.InputUtils;

// Player cursor
// Visualizes and drives the cursor looking for entities and is en capacity to
// lock onto and change these targets. The cursor is independent of the player and the camera but
// is ultimately defined to be over an area of the floor.
// The cursor can look for enemies either with hard lock or with soft lock.
// With Hardlocked Targeting (press to Hardlock MK - hold to Hardlock Gamepad) will target the entity over or closest to the cursor. 
// With soft lock the cursor will look for the closest entity to the mouse over the floor itself. 
// Caution - The systems work somewhat together with the help of the entity looking at system that inherits from look at.
// It is split across collision and logic components.
namespace ELLEDEX.Entities.PossessionSystem {
    /// <summary>
    /// Implements IEntityInputReceiver so the owner's EntityInputHandler can register this
    /// controller and reset its hold-to-lock state through IResetInputs.
    /// </summary>
    public class PlayerCursorController : MonoBehaviour, ELLEDEX.Entities.SubComponents.IEntityInputReceiver {
        #region Input
        #region External Static Refernces

        // True => Moving character blocks the target switching input. No other abilities can affect target switching.
        public static bool s_bAllAbilitiesUnlockLookDirection = true;
        public static bool s_bEnablePressToHardlockMK = true;

        /// <summary>
        /// Seconds a stop-strafing request must persist before UpdateStrafing applies it. At 0.05,
        /// a single frame without input at 60 fps (about 0.017 s) does not turn strafing off.
        /// </summary>
        [Header("Input"),SerializeField] private float m_fDisableStrafingDelay = 0.05f;

        // Input
        public Player RePlayer => m_rePlayer;
        /// <summary>
        /// Set in Initialize. Its id picks the indicator prefab, filters wand events and is the key
        /// for every input-device query.
        /// </summary>
        private Rewired.Player m_rePlayer;
        /// <summary>
        /// True while a stop-strafing request is timing. m_fDisableStrafingTime holds the Time.time
        /// at which that timing began.
        /// </summary>
        private bool m_bDelayDisableStrafing = false;
        private float m_fDisableStrafingTime;
        #endregion
        #endregion

        #region FX
        /// <summary>
        /// Fetched in Awake and used for the hard-lock press and release sounds.
        /// </summary>
        FXConstants m_fxConstants;
        #endregion

        #region Cursor
        /// <summary>
        /// Supplies the auto-unlock delay, the directional snap weights and whether the gamepad
        /// cursor follows movement input.
        /// </summary>
        [Header("Cursor"), SerializeField] GameConstants.PlayerCursorConstants m_cursorConstants;
        [SerializeField] private bool m_bShowDebugValue = false;
        /// <summary>
        /// Prefab used for player id 0. Every other id gets p_targetingIndicatorP2, and the chosen
        /// prefab is instantiated as a child in Initialize.
        /// </summary>
        [SerializeField] PlayerTargetingLine p_targetingIndicatorP1;
        [SerializeField] PlayerTargetingLine p_targetingIndicatorP2;
        PlayerTargetingLine m_targetingIndicatorInstance;

        /// <summary>
        /// Layers hit by the mouse raycast in GetClosestEntityOnMouseCursor; colliders on them are
        /// expected to carry an EntityCollisionHandler.
        /// </summary>
        [SerializeField] private LayerMask m_entityMouseLayerMask;
        [Header("Lock Target Switch")]
        [SerializeField, Range(0, 1)] private float m_fMaxViewportMouseSwitchDistance = 0.2f;
        /// <summary>
        /// Stick magnitude below this counts as neutral for directional switching, which also
        /// re-arms the switch.
        /// </summary>
        [SerializeField, Range(0, 1)] private float m_fMinHardLockSwitchInputMagnitude = 0.2f;
        /// <summary>
        /// Viewport-space radius (viewport runs 0 to 1) for the soft-lock fallback search. It is
        /// compared squared, so 0.1 accepts squared offsets up to 0.01.
        /// </summary>
        [SerializeField] private float m_fViewPortSoftLockTargetingDistance = 0.1f;
        /// <summary>
        /// Wider viewport radius used to find a switch candidate while the mouse player is
        /// hard-locked.
        /// </summary>
        [SerializeField] private float m_fViewPortTargetingDistance = 0.2f;
        [SerializeField] private PlayerTargetingTrigger m_targetingTrigger;
        public PlayerTargetingTrigger TargetingTrigger => m_targetingTrigger;
        private Entity m_entity;
        /// <summary>
        /// With the mouse, it mirrors the soft target, or while hard-locked holds the candidate
        /// that the next lock press switches to. It is cleared whenever the best target becomes
        /// null.
        /// </summary>
        public Entity ClosestEntityToMousePosition { get; private set; }
        [SerializeField] float m_fStopMouseMovementDistance = 0.05f;
        [SerializeField] float m_fStartMouseMovementDistance = 0.1f;
        public float fStopMouseMovementDistance => m_fStopMouseMovementDistance;
        public float fStartMouseMovementDistance => m_fStartMouseMovementDistance;
        /// <summary>
        /// True while a guided or aimed ability lets the cursor move freely; the update paths then
        /// move the cursor instead of choosing targets.
        /// </summary>
        private bool m_bEnableCursorMovement;

        // Hard Lock
        private bool bTargetLock => m_targetingData.bHardLock;
        private bool m_bEnableDirectionalTargetSwitch = false;
        /// <summary>
        /// Records whether the last stick switch found no target. Only a successful switch triggers
        /// rumble.
        /// </summary>
        private bool m_bFailedDirectionalHardLockSwitch = false;
        /// <summary>
        /// Edge latch for stick switching: it becomes true only after the stick returns below the
        /// magnitude threshold, so one flick causes at most one switch.
        /// </summary>
        private bool m_bHandleDirectionalTargetSwitchInput = false;
        private bool m_bInCastSequence = false;
        private bool m_bUsingAbility = false;
        private bool m_bAreaOnTargetCenter;
        /// <summary>
        /// Stored inside the targeting data, which SetOwnerEntity reuses rather than recreates
        /// while it exists.
        /// </summary>
        public bool bManualHardLock { get { return m_targetingData.bManualHardLock; } private set { m_targetingData.SetManualHardLock(value); } }
        private bool m_bAbilityDisableTargetSwitch;
        private bool m_bAbilityUnlockingLookDirection;
        private bool m_bWandActive;
        private bool m_bStrafing;
        public bool bStrafing => m_bStrafing;
        public PlayerTargetingData TargetingData => m_targetingData;
        /// <summary>
        /// Time.time when the manual lock was entered. DisableManualTargetLockIfNoTarget waits
        /// fAutoUnlockNoTargetTime past this before dropping a lock that has no target.
        /// </summary>
        private float m_fEnterManualTargetLockTime;
        private PlayerEntityController m_playerEntityController;
        private PlayerTargetingData m_targetingData;
        private PlayerTargetLockChangedEvent m_targetLockChangedEvent;


        // onto entity Components
        private EntityInputHandler m_inputHandler;
        private EntityCharacterController m_characterController;
        private EntityAbilityHandler m_abilityHandler;
        /// <summary>
        /// Cached once per OnUpdate from the input handler, then read by strafing and directional
        /// switching in the same frame.
        /// </summary>
        private Vector2 m_v2LookDirectionInput;

        // - recordings
        private bool m_bLookingAtCursor;
        public bool bLookingAtCursor => m_bLookingAtCursor;
        /// <summary>
        /// Current hold-button state and the last state acted on. Comparing them detects press and
        /// release edges, and SetManualTargetLockState refuses to unlock while the last acted state
        /// is held.
        /// </summary>
        private bool m_bHardLockHoldInput;
        private bool m_bHardLockHoldInputLastFrame;

        // Cursor
        private EntityCursor m_entityCursor;
        #endregion
        /// <summary>
        /// True between the start and finish of a guided-movement or aimed ability. It decides
        /// whether lock changes re-evaluate free cursor movement.
        /// </summary>
        private bool m_bGuidedOrAimedAbility = false;
        private ControllerMapRuleSet m_eActiveControllerRuleSet = ControllerMapRuleSet.None;
        /// <summary>
        /// True only while the active controller rule set is Gameplay; it gates the whole targeting
        /// update and the visuals.
        /// </summary>
        private bool m_bRuleSetAllowsTargeting = false;

        private bool m_bExternalTargetingVisualState = false; // used by FinalBossFullBodyGrab to House the bosses indicator

        #region Monobehaviour Methods
        /// <summary>
        /// Undoes the subscriptions made in Initialize and SetOwnerEntity. The null-conditional on
        /// each singleton tolerates a missing manager instance.
        /// </summary>
        private void OnDestroy() {
            MonoBehaviourSingleton<RewiredControllerManager>.Instance?.RemoveActiveRuleSetChangedListener(m_rePlayer.id, OnActiveRuleSetChanged);
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance?.RemoveListener<PlayerToggleWandEvent>(OnToggleWand);
            if (m_abilityHandler != null) {
                m_abilityHandler.OnStartedAbility -= OnStartedAbility;
                m_abilityHandler.OnFinishedAbility -= OnFinishedAbility;
                m_abilityHandler.OnBeforeCastSequenceFinished -= OnBeforeCastSequenceFinished;
            }
            m_targetingData.Dispose();
            m_targetingData = null;
            m_targetLockChangedEvent = null;
        }
        /// <summary>
        /// Subscribes to best-target changes before Initialize runs, so m_targetingTrigger must
        /// already be assigned in the inspector.
        /// </summary>
        private void Awake() {
            m_targetingTrigger.OnBestTargetEntityChanged += OnBestTargetEntityChanged;
            m_fxConstants = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.FXConstants;
        }
        #endregion

        #region Init
        /// <summary>
        /// Creates targeting data with no owner entity; SetOwnerEntity attaches one later.
        /// Disabling the trigger component stops Unity from calling its own Update, so the trigger
        /// only advances through the OnUpdate and OnFixedUpdate calls made here.
        /// </summary>
        internal void Initialize(PlayerEntityController _playerEntityController, EntityCursor _cursor) {
            m_playerEntityController = _playerEntityController;
            m_rePlayer = _playerEntityController.rePlayer;
            m_entityCursor = _cursor;
            m_entityCursor.Initialize(true);
            m_targetingData = new PlayerTargetingData(null);
            m_targetingData.SetPlayerId(m_rePlayer.id);
            m_targetingTrigger.SetPlayerId(m_rePlayer.id);
            m_targetingTrigger.enabled = false;
            // Player id 0 gets the P1 prefab and any other id gets P2. The instance is parented to
            // this object.
            m_targetingIndicatorInstance = Instantiate((m_rePlayer.id == 0) ? p_targetingIndicatorP1 : p_targetingIndicatorP2, this.transform);
            m_targetingIndicatorInstance.Initialize(m_rePlayer.id);
            // events
            m_targetLockChangedEvent = new PlayerTargetLockChangedEvent(m_entity, m_rePlayer.id);
            // Wand toggles are broadcast for all players; OnToggleWand filters them by player id.
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.AddListener<PlayerToggleWandEvent>(OnToggleWand);

            // Snap changes from the cursor drive the look-at target and the current target in
            // OnCursorSnapTargetChanged.
            m_entityCursor.OnCursorSnapTargetChanged += OnCursorSnapTargetChanged;
        }

        /// <summary>
        /// Accepts null when the player leaves an entity. The null-conditional lookups then leave
        /// the input handler, character controller and ability handler null, the trigger stops
        /// updating, and the rule-set listener is removed. For a new entity, the receiver and
        /// ability events are detached from the old handlers before being attached to the new ones,
        /// so callbacks never double up.
        /// </summary>
        internal void SetOwnerEntity(Entity _ownerEntity) {
            m_entity = _ownerEntity;
            m_targetingTrigger.SetOwnerEntity(_ownerEntity);
            m_targetingIndicatorInstance.SetOwnerEntity(m_entity);
            m_entityCursor.SetEntityOwner(_ownerEntity);
            // update entity components if needed
            if (m_inputHandler != null) m_inputHandler.RemoveInputReceiver(this);
            m_inputHandler = m_entity?.SubComponent<EntityInputHandler>();
            if (m_inputHandler != null) m_inputHandler.AddInputReceiver(this);
            m_characterController = m_entity?.SubComponent<EntityCharacterController>();
            if (m_abilityHandler != null) {
                m_abilityHandler.OnStartedAbility -= OnStartedAbility;
                m_abilityHandler.OnFinishedAbility -= OnFinishedAbility;
                m_abilityHandler.OnBeforeCastSequenceFinished -= OnBeforeCastSequenceFinished;
            }
            m_abilityHandler = m_entity?.SubComponent<EntityAbilityHandler>();
            if (m_abilityHandler != null) {
                m_abilityHandler.OnStartedAbility += OnStartedAbility;
                m_abilityHandler.OnFinishedAbility += OnFinishedAbility;
                m_abilityHandler.OnBeforeCastSequenceFinished += OnBeforeCastSequenceFinished;
            }

            // A single event object is reused for every lock change, so only its sender needs
            // updating here.
            m_targetLockChangedEvent.m_entitySender = m_entity;
            if (m_targetingData != null)
                m_targetingData.SetEntityOwner(m_entity);
            else
                m_targetingData = new PlayerTargetingData(m_entity);

            m_targetingTrigger.SetUpdateAllowed(m_entity != null);
            // Resets guided-cursor state and any ability lock so neither carries over from the
            // previous owner.
            EnableCursorMovement(false, false);
            DisableAbilityTargetLock();
            // events
            ChangeActiveRulesetChangedListener();
        }
        /// <summary>
        /// With an owner, it subscribes and immediately applies the current rule set, so targeting
        /// state is correct without waiting for a change event. Without an owner, it unsubscribes.
        /// </summary>
        void ChangeActiveRulesetChangedListener() {
            if (m_entity) {
                RewiredControllerManager.Instance.AddActiveRuleSetChangedListener(m_rePlayer.id, OnActiveRuleSetChanged);
                OnActiveRuleSetChanged(RewiredControllerManager.Instance.GetActiveRuleSet(m_rePlayer.id));
            }
            else {
                RewiredControllerManager.Instance.RemoveActiveRuleSetChangedListener(m_rePlayer.id, OnActiveRuleSetChanged);
            }
        }
        #region Externally Set Visual State
        internal void SetTargetingVisualStateExternal(bool _bEnable) {
            m_bExternalTargetingVisualState = _bEnable;
            UpdateTargetingVisualState();
        }
        void UpdateTargetingVisualState() {
            // Visuals show only when both the external request and the rule set allow them; for
            // example, an external request outside the Gameplay rule set stays hidden.
            m_targetingTrigger.SetGroundMarkerVisualState(m_bExternalTargetingVisualState && m_bRuleSetAllowsTargeting);
            m_targetingIndicatorInstance.EnableVisuals(m_bExternalTargetingVisualState && m_bRuleSetAllowsTargeting);
        }
        #endregion
        #endregion

        #region Update
        /// <summary>
        /// Order per frame: do nothing while paused; outside Gameplay only tick the trigger;
        /// otherwise cache look input, run the device-specific path and push the final targeting
        /// state. The device is re-checked every frame, so switching between gamepad and mouse
        /// changes the path on the next update.
        /// </summary>
        internal void OnUpdate(float _fDeltaTime) {
            if (GameState.GameStateManager.bGamePaused)
                return;
            if (!m_bRuleSetAllowsTargeting) {
                m_targetingTrigger.OnUpdate(_fDeltaTime);
                return;
            }

            m_v2LookDirectionInput = m_inputHandler.v2LookDirectionInput;
            if (MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_rePlayer.id))
                HandleJoystickTargeting(_fDeltaTime);
            else
                HandleMouseTargeting(_fDeltaTime);

            // Pushed after the path runs because both paths can change the targeting state.
            m_targetingTrigger.SetTargetingState(m_targetingData.eTargetingState);
        }

        internal void OnFixedUpdate() {
            m_targetingTrigger.OnFixedUpdate();
        }
        #endregion

        #region External Callbacks
        /// <summary>
        /// Drops a manual lock and stops the trigger; OnEntityRestored turns trigger updates back
        /// on.
        /// </summary>
        internal void OnEntityDefeated() {
            DisableTargeting();
        }
        internal void OnEntityRestored() {
            m_targetingTrigger.SetUpdateAllowed(true);
        }
        #endregion

        #region Event Callbacks
        #region Ruleset Changes
        /// <summary>
        /// Repeated notifications of the same rule set are ignored. Any real change drops a manual
        /// lock. bSetTargetTrigger is true only when the Gameplay flag flips: Gameplay to another
        /// set flips it, but moving between two non-Gameplay sets leaves the trigger untouched.
        /// </summary>
        private void OnActiveRuleSetChanged(ControllerMapRuleSet _eRuleSet) {
            if (m_eActiveControllerRuleSet == _eRuleSet)
                return;
            m_eActiveControllerRuleSet = _eRuleSet;
            bool bNewState = m_eActiveControllerRuleSet == ControllerMapRuleSet.Gameplay;
            bool bSetTargetTrigger = bNewState != m_bRuleSetAllowsTargeting;
            m_bRuleSetAllowsTargeting = bNewState;

            UpdateTargetingVisualState();
            TryDisableManualTargetLock();
            if (m_bRuleSetAllowsTargeting) {
                // On returning to Gameplay, the current target is restored from whatever the
                // cursor is snapped to.
                if (bSetTargetTrigger)
                    m_targetingData.SetCurrentTarget(m_entityCursor.CurrentSnapTargetEntity);
            }
            else {
                // On leaving Gameplay, the target is cleared and the state is pushed at once,
                // because OnUpdate will no longer reach its own push.
                m_targetingData.SetCurrentTarget(null);
                m_targetingTrigger.SetTargetingState(m_targetingData.eTargetingState);
            }
            if (bSetTargetTrigger)
                m_targetingTrigger.SetUpdateAllowed(m_bRuleSetAllowsTargeting);
        }
        #endregion
        #region Input Handling
        #region Mouse Cursor
        /// <summary>
        /// Handles three cases. A guided cursor is simply moved. A hard lock with a target keeps
        /// that target and only tracks a switch candidate. Anything else selects a soft target
        /// under the mouse. All three cases then update strafing, the targeting data, the trigger
        /// and the indicator.
        /// </summary>
        private void HandleMouseTargeting(float _fDeltaTime) {
            if (m_bEnableCursorMovement) {
                HandleCursorMovement(_fDeltaTime);
            }
            else if (bTargetLock && m_targetingData.CurrentTarget != null) { // compute closest mouse entity for future switch
                HandleMouseSoftlockWhileTargetLocked();
                DisableManualTargetLockIfNoTarget();
            }
            else { // soft target switches
                // The raycast hit takes priority; the viewport-radius search runs only when the
                // ray finds no valid entity.
                Entity _entityOnMouse = GetClosestEntityOnMouseCursor();
                if (_entityOnMouse == null)
                    _entityOnMouse = GetClosestEntityByScreenSpacePosition(m_fViewPortSoftLockTargetingDistance);
                // The trigger and targeting data are touched only when the soft target actually
                // changes, not every frame.
                if (ClosestEntityToMousePosition != _entityOnMouse) {
                    SetClosestEntityToMousePosition(_entityOnMouse);
                    m_targetingTrigger.SetBestTargetEntity(_entityOnMouse);
                    m_targetingData.SetCurrentTarget(_entityOnMouse);
                }
            }
            UpdateStrafing();
            // The two flags passed are whether look input and movement input are non-zero this
            // frame.
            m_targetingData.OnUpdate(m_v2LookDirectionInput != Vector2.zero, m_inputHandler.v2MovementInput != Vector2.zero);
            m_targetingTrigger.OnUpdate(_fDeltaTime);
            m_targetingIndicatorInstance.OnUpdate(m_targetingData.eTargetingState);
        }
        #endregion

        #region Joystick
        /// <summary>
        /// Unlike the mouse path, the gamepad path never picks soft targets from a cursor position;
        /// outside guided movement it only handles stick switching while hard-locked.
        /// </summary>
        private void HandleJoystickTargeting(float _fDeltaTime) {
            if (m_bEnableCursorMovement)
                HandleCursorMovement(_fDeltaTime);
            else {
                if (bTargetLock) {
                    if (m_rePlayer != null && MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_rePlayer.id)) {
                        // Any mouse switch candidate is cleared so it cannot be used once the
                        // player is on a gamepad.
                        SetClosestEntityToMousePosition(null);
                        HandleDirectionalTargetLockSwitch();
                    }
                    DisableManualTargetLockIfNoTarget();
                }
            }
            UpdateStrafing();
            m_targetingData.OnUpdate(m_v2LookDirectionInput != Vector2.zero, m_inputHandler.v2MovementInput != Vector2.zero);
            m_targetingTrigger.OnUpdate(_fDeltaTime);
            m_targetingIndicatorInstance.OnUpdate(m_targetingData.eTargetingState);
        }
        #endregion

        #region Input Action Callbacks
        /// <summary>
        /// Events for other players are ignored. On activation, the cursor snaps to the trigger's
        /// center anchor for gamepad players, and for mouse players with no candidate under the
        /// mouse.
        /// </summary>
        private void OnToggleWand(PlayerToggleWandEvent _event) {
            if (_event.m_iRePlayer != m_rePlayer.id)
                return;
            m_bWandActive = _event.m_bWandActive;
            if (_event.m_bWandActive) {
                if (MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_rePlayer.id) || ClosestEntityToMousePosition == null)
                    m_entityCursor.SetSnapTargetNonEntity(m_targetingTrigger.tCenterAnchor);
            }
            m_targetingTrigger.SetWandActive(_event.m_bWandActive);
        }
        #endregion
        #region Ability Event Callbacks
        /// <summary>
        /// Applies the ability's lock mode before re-evaluating the hard lock, so an ability can
        /// start or end a lock. It then configures guided or aimed cursor movement.
        /// </summary>
        private void OnStartedAbility(AbilityUsageData _abilityUsageData) {
            m_bInCastSequence = true;
            m_bUsingAbility = true;
            m_targetingData.SetAbilityTargetingMode(_abilityUsageData.TargetingData.m_eTargetLockModeWhileCasting);
            m_bAreaOnTargetCenter = _abilityUsageData.TargetingData.m_bAreaOnTargetCenter;
            m_bAbilityDisableTargetSwitch = _abilityUsageData.TargetingData.m_bBlockTargetSwitchWhileCasting;
            m_bAbilityUnlockingLookDirection = s_bAllAbilitiesUnlockLookDirection || _abilityUsageData.ActivationData.m_bUnlockLookDirection;
            bool bLockStateChanged = bUpdateHardLockState();
            bool bIsAimed = _abilityUsageData.TargetingData.bIsAimed; 
            m_targetingData.SetIsAiming(bIsAimed);
            m_bGuidedOrAimedAbility = (_abilityUsageData.AreaData.eMovementType == AbilityAreaData.MovementType.Guided) || bIsAimed;
            if (m_bGuidedOrAimedAbility) {
                // An aimed ability without a hard lock starts the cursor at the center anchor and
                // clears the best target, so aiming does not begin on a soft target.
                if (bIsAimed && !m_targetingData.bHardLock) {
                    m_entityCursor.SetSnapTargetNonEntity(m_targetingTrigger.tCenterAnchor, true);
                    m_targetingTrigger.SetBestTargetEntity(null);
                }
                m_entityCursor.SetMaxAimRange(bIsAimed, _abilityUsageData.TargetingData.m_fMaxAimRange);
                // The cursor moves freely unless the ability is aimed and hard-locked. A guided
                // non-aimed ability gives true; an aimed ability with a lock gives false, so the
                // cursor stays on the target.
                EnableCursorMovement(!bIsAimed || !m_targetingData.bHardLock, _abilityUsageData.AreaData.bClampCursorToTarget);
                m_entity.SetLookAtTarget(m_entityCursor.transform, true, true);
                // The trigger stops choosing targets while the cursor is ability-driven;
                // OnFinishedAbility turns it back on.
                m_targetingTrigger.SetUpdateAllowed(false);
                m_bLookingAtCursor = true;
            }
            // When the lock state changed, bUpdateHardLockState has already refreshed the switch
            // flag. Otherwise the refresh is done here so the ability's switch block takes effect.
            if (!bLockStateChanged && m_bAbilityDisableTargetSwitch)
                UpdateEnableDirectionalTargetSwitch();
        }
        /// <summary>
        /// When bAutoLockDuringRecovery is false, the ability lock is cleared here at the finish.
        /// When it is true, OnBeforeCastSequenceFinished clears it earlier, so exactly one of the
        /// two callbacks clears it.
        /// </summary>
        private void OnFinishedAbility(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode) {
            m_bUsingAbility = false;
            m_targetingData.SetIsAiming(false);
            if (!MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.bAutoLockDuringRecovery) {
                DisableAbilityTargetLock();
            }
            UpdateEnableDirectionalTargetSwitch();
            if (m_bGuidedOrAimedAbility) {
                m_bGuidedOrAimedAbility = false;
                EnableCursorMovement(false, false);
                m_targetingTrigger.SetUpdateAllowed(true);
            }
        }
        private void OnBeforeCastSequenceFinished(EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode, AbilityUsageData _abilityUsageData) {
            m_bInCastSequence = false;
            if (MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.bAutoLockDuringRecovery) {
                DisableAbilityTargetLock();
            }
            UpdateEnableDirectionalTargetSwitch();
        }
        /// <summary>
        /// Clears every ability-imposed lock and look state, then lets the targeting data recompute
        /// the hard lock.
        /// </summary>
        private void DisableAbilityTargetLock() {
            m_bAbilityUnlockingLookDirection = false;
            m_targetingData.SetAbilityTargetingMode(PlayerTargetingData.TargetingState.None);
            bUpdateHardLockState();
            m_bLookingAtCursor = false;
            m_bAbilityDisableTargetSwitch = false;
        }
        #endregion
        /// <summary>
        /// The hold flags are cleared first because SetManualTargetLockState refuses to unlock
        /// while the last acted hold state is true.
        /// </summary>
        private void DisableTargeting() {
            if (bManualHardLock) {
                m_bHardLockHoldInputLastFrame = false;
                m_bHardLockHoldInput = false;
                ToggleManualTargetLock();
            }
            m_targetingTrigger.SetUpdateAllowed(false);
            m_targetingTrigger.SetBestTargetEntity(null);
        }
        /// <summary>
        /// Keeps this controller's flag and the cursor's guided and clamp flags in step.
        /// </summary>
        private void EnableCursorMovement(bool _bEnable, bool _bClampCursorToTarget) {
            m_bEnableCursorMovement = _bEnable;
            m_entityCursor.m_bGuided = _bEnable;
            m_entityCursor.m_bClampCursorToTarget = _bClampCursorToTarget;
        }
        #endregion
        #region Hard Lock
        #region Manual Hard Lock
        /// <summary>
        /// Returns false and does nothing else when the targeting data reports no change. On a
        /// change, it refreshes the switch flag, points the entity at the snap target (or clears
        /// the look-at when unlocked), flashes the target, re-evaluates free cursor movement for
        /// guided abilities, and broadcasts the new lock state.
        /// </summary>
        private bool bUpdateHardLockState() {
            bool bLockStateChanged = m_targetingData.bUpdateHardLockState();
            if (!bLockStateChanged)
                return false;
            UpdateEnableDirectionalTargetSwitch();
            m_entity.SetLookAtTarget(bTargetLock ? m_entityCursor.tCurrentSnapTarget : null, false, true);
            TryDoTargetSwitchHighlight();
            if (m_bGuidedOrAimedAbility) {
                EnableCursorMovement(!m_targetingData.bHardLock, m_entityCursor.m_bClampCursorToTarget);
            }
            m_targetLockChangedEvent.m_bLockedOnTarget = bTargetLock;
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.TriggerEvent(m_targetLockChangedEvent);
            return true;
        }
        /// <summary>
        /// Stick switching is allowed only with a hard lock, a best target and no ability block.
        /// The latch is reset so the stick must pass through neutral before the first switch.
        /// </summary>
        private void UpdateEnableDirectionalTargetSwitch() {
            m_bEnableDirectionalTargetSwitch =
                bTargetLock
                && m_targetingTrigger.BestTargetableEntity != null
                && !m_bAbilityDisableTargetSwitch;
            m_bHandleDirectionalTargetSwitchInput = false;
        }
        /// <summary>
        /// Press to Hardlock.
        /// </summary>
        internal void OnHardLockPressInput(Rewired.InputActionEventData _input) {
            if (m_bHardLockHoldInput && !bHardlockPressAllowed(_input)) {
                return;
            }
            // The sound is chosen from the state before toggling: release sound when currently
            // locked, press sound otherwise.
            var sfx = bManualHardLock ? m_fxConstants.DisableHardlockSFX : m_fxConstants.PressHardlockSFX;
            if (MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_rePlayer.id)) {
                // On a gamepad only the button-down frame toggles the lock.
                if (_input.GetButtonDown()) {
                    ToggleManualTargetLock();
                    MonoBehaviourSingleton<Audio.GameplaySFXHelper>.Instance.PlayOneShot(sfx);
                    ControllerRumble.Instance.StartControllerRumble(m_rePlayer.id, MonoBehaviourSingleton<RewiredControllerManager>.Instance.RumbleConstants.OnHardlockStateChangedRumble);
                    // prevent from getting target directly -> wait one frame
                    if (bManualHardLock) {
                        // Starts the auto-unlock grace period, and returns so no target is taken
                        // in the same frame the lock begins.
                        m_fEnterManualTargetLockTime = Time.time;
                        return;
                    }
                }
            }
            else {
                // A mouse press only enters the lock from here; leaving the lock or switching
                // targets is handled in the branch below.
                if (!bManualHardLock) {     // Avoid cursor jumping across level walls
                    ToggleManualTargetLock();
                    MonoBehaviourSingleton<Audio.GameplaySFXHelper>.Instance.PlayOneShot(sfx);
                    // prevent from getting target directly -> wait one frame
                    if (bManualHardLock) {
                        m_fEnterManualTargetLockTime = Time.time;
                        return;
                    }
                }
                else {
                    // Already locked: pressing again unlocks when there is no candidate, or when
                    // the candidate is already the best target.
                    if (ClosestEntityToMousePosition == null || m_targetingTrigger.BestTargetableEntity == ClosestEntityToMousePosition) {
                        MonoBehaviourSingleton<Audio.GameplaySFXHelper>.Instance.PlayOneShot(sfx);
                        ToggleManualTargetLock();
                        return;
                    }
                    else {
                        // Otherwise the lock stays on and moves to the candidate: the candidate is
                        // cleared and handed to the trigger as the best target, which reaches the
                        // cursor through OnBestTargetEntityChanged.
                        MonoBehaviourSingleton<Audio.GameplaySFXHelper>.Instance.PlayOneShot(sfx);
                        Entity tmp = ClosestEntityToMousePosition;
                        SetClosestEntityToMousePosition(null);
                        m_targetingData.SetMouseSoftlockTargetWhileHardlocked(null);
                        m_targetingTrigger.SetBestTargetEntity(tmp);
                    }
                }
            }
        }
        /// <summary>
        /// Hold to Hardlock = gamepad.
        /// </summary>
        internal void OnHardLockHoldInput(Rewired.InputActionEventData _input) {
            // Acts only on edges of the held button. The last state is stored before
            // SetManualTargetLockState so that a release passes its guard: on release, hold is
            // false and last is already false, so the unlock proceeds.
            m_bHardLockHoldInput = _input.GetButton();
            if (m_bHardLockHoldInput != m_bHardLockHoldInputLastFrame) {
                if (!bHardlockHoldAllowed(_input)) {
                    return;
                }
                var sfx = bManualHardLock ? m_fxConstants.DisableHardlockSFX : m_fxConstants.PressHardlockSFX;
                MonoBehaviourSingleton<Audio.GameplaySFXHelper>.Instance.PlayOneShot(sfx);
                ControllerRumble.Instance.StartControllerRumble(m_rePlayer.id, MonoBehaviourSingleton<RewiredControllerManager>.Instance.RumbleConstants.OnHardlockStateChangedRumble);
                m_bHardLockHoldInputLastFrame = m_bHardLockHoldInput;
                SetManualTargetLockState(m_bHardLockHoldInput);
                // Releasing the hold also clears any mouse switch candidate.
                if (!m_bHardLockHoldInput) {
                    SetClosestEntityToMousePosition(null);
                    m_targetingData.SetMouseSoftlockTargetWhileHardlocked(null);
                }
            }
        }
        bool bHardlockPressAllowed(Rewired.InputActionEventData _input) {
            if (MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_rePlayer.id)) {
                return true;
            }
            return true;
        }
        bool bHardlockHoldAllowed(Rewired.InputActionEventData _input) {
            if (MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_rePlayer.id)) {
                return true;
            }
            return true;
        }
        #endregion
        #region Auto Disable
        /// <summary>
        /// Hold flags are cleared so the toggle is not blocked by the hold guard. For mouse
        /// players, a successful unlock also clears the best target, so the cursor stops snapping
        /// to the former lock target.
        /// </summary>
        internal void TryDisableManualTargetLock() {
            if (!bManualHardLock)
                return;
            m_bHardLockHoldInput = false;
            m_bHardLockHoldInputLastFrame = false;
            ToggleManualTargetLock();
            if (MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_rePlayer.id)) {

            } else {
                if (!bManualHardLock)
                    m_targetingTrigger.SetBestTargetEntity(null);
            }
        }
        private void ToggleManualTargetLock() {
            SetManualTargetLockState(!bManualHardLock);
        }
        /// <summary>
        /// Refuses to unlock while the hold was last seen held, so a held lock cannot be dropped by
        /// a toggle. Locking always proceeds.
        /// </summary>
        private void SetManualTargetLockState(bool _bManualTargetLock) {
            if (!_bManualTargetLock && m_bHardLockHoldInputLastFrame)
                return;
            bManualHardLock = _bManualTargetLock;
            bUpdateHardLockState();
        }
        /// <summary>
        /// Auto-unlock needs four things: a manual lock, no hold, no best target and a finished
        /// grace period. With a 1 s setting, a lock entered at t=10 with no target drops on the
        /// first check at t≥11.
        /// </summary>
        private void DisableManualTargetLockIfNoTarget() {
            if (bManualHardLock
                && !m_bHardLockHoldInput
                && m_targetingTrigger.BestTargetableEntity == null
                && Time.time - m_fEnterManualTargetLockTime >= m_cursorConstants.fAutoUnlockNoTargetTime) {
                ToggleManualTargetLock();
            }
        }
        #endregion
        #endregion
        #region Cursor
        /// <summary>
        /// A new best target snaps the cursor to it. A null best target snaps the cursor to the
        /// center anchor while the wand is active (or to nothing while the cursor is guided), or
        /// back to the owner otherwise, and clears the mouse candidate.
        /// </summary>
        private void OnBestTargetEntityChanged(Entity _bestTargetEntity) {
            if (_bestTargetEntity != null) {
                m_entityCursor.SetSnapTargetEntity(_bestTargetEntity);
            }
            else {
                // on disable targeting
                if (m_bWandActive) 
                    m_entityCursor.SetSnapTargetNonEntity(m_bEnableCursorMovement ? null : m_targetingTrigger.tCenterAnchor);
                else
                    m_entityCursor.SnapToOwner();
                // entity switching
                ClosestEntityToMousePosition = null;
            }
            if (bTargetLock) 
                UpdateEnableDirectionalTargetSwitch();
        }
        private void OnCursorSnapTargetChanged(Transform _tSnapTarget, bool _bSnappedToOwner) {
            // A cursor snapped to its owner counts as having no target.
            Transform tSnapTarget = (m_entityCursor.bSnappedToOwner) ? null : _tSnapTarget;
            // Skipped while an ability has the entity looking at the cursor. The final flag is
            // true when there is no target, a hard lock or strafing.
            if(!m_bLookingAtCursor && m_entity != null)
                m_entity.SetLookAtTarget(tSnapTarget, true, tSnapTarget == null || bTargetLock || m_bStrafing);
            if (m_targetingData != null) {
                m_targetingData.SetCurrentTarget(m_entityCursor.CurrentSnapTargetEntity);
            }

            // Flashes the new target when a hard lock is active.
            TryDoTargetSwitchHighlight();
        }
        private void TryDoTargetSwitchHighlight() {
            // The flash color is chosen per player id of the owner entity.
            if (m_entityCursor.CurrentSnapTargetEntity != null && bTargetLock) {
                m_entityCursor.CurrentSnapTargetEntity.SubComponent<EntityVisualComponent>().Visuals?.StartPlayerHardLockFlash(
                    MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityVisualConstants.GetPlayerTargetLockFlashColor(m_entity.iPlayerId));
            }
        }
        /// <summary>
        /// Decides whether the entity should strafe, meaning it rotates toward its look-at target.
        /// Gamepad look input always strafes. With the mouse, strafing follows wand activation or a
        /// possession override. Without gamepad look input, a hard lock strafes unless the ability
        /// frees the look direction and no entity is snapped. Without a lock, strafing happens only
        /// during an ability under the listed conditions.
        /// </summary>
        private void UpdateStrafing() {
            bool bStartStrafing = false;
            bool bLookInput = m_v2LookDirectionInput != Vector2.zero;
            m_targetingTrigger.SetLookDirectionInputActive(bLookInput, false);
            bool bJoystickInput = MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_rePlayer.id);
            if (bLookInput && bJoystickInput) // previews target if not moving and input
                bStartStrafing = true;
            else {
                if (!bJoystickInput) { // mouse and keyboard
                    // A pending stop forces the mouse request to false, so with the mouse a stop
                    // that has begun always completes.
                    bStartStrafing = (m_bWandActive || m_playerEntityController.bOverridePossessingEntity) && !m_bDelayDisableStrafing;
                }
                else {
                    if (bTargetLock)
                        bStartStrafing = !m_bAbilityUnlockingLookDirection || (m_entityCursor.CurrentSnapTargetEntity != null && !m_entityCursor.bSnappedToOwner); // ability states might prevent strafing
                    else {
                        if (m_bUsingAbility)
                            bStartStrafing = m_targetingData.eTargetingState == PlayerTargetingData.TargetingState.StaticSoftLock ||
                                m_bLookingAtCursor ||
                                !m_bAbilityUnlockingLookDirection ||
                                !MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_rePlayer.id);
                    }
                }
            }

            // A fresh strafe request cancels any pending stop; this is what lets a gamepad stop be
            // cancelled.
            if (bStartStrafing) m_bDelayDisableStrafing = false;
            if (bStartStrafing != m_bStrafing) {
                
                // Delay trace with 0.05 s: a stop requested at t=1.00 records the time (and for
                // the mouse stops rotation at once); frames at 1.02 return early; the frame at
                // 1.05 turns strafing off.
                if (!bStartStrafing) {
                    if (!m_bDelayDisableStrafing) {
                        m_bDelayDisableStrafing = true;
                        m_fDisableStrafingTime = Time.time;
                        if (!bJoystickInput)
                            m_characterController.SetRotateTowardsLookAtTarget(false);
                    }
                    if (Time.time - m_fDisableStrafingTime < m_fDisableStrafingDelay)
                        return;
                }
                m_bDelayDisableStrafing = false;

                m_bStrafing = bStartStrafing;
                // The look-at target is re-applied with the new strafing flag, and rotation toward
                // it follows the same flag.
                m_entity.SetLookAtTarget(m_entityCursor.tCurrentSnapTarget, false, m_bStrafing);
                m_characterController.SetRotateTowardsLookAtTarget(m_bStrafing);
            }
        }

        #region Entity Finding
        /// <summary>
        /// Works only while the wand is active. It picks the targetable entity whose visual center
        /// lies closest to the mouse in viewport space, within the given radius. Squared distances
        /// avoid square roots: with radius 0.1 the limit is 0.01, so an offset of (0.06, 0.08)
        /// gives exactly 0.01 and is accepted. Returns null when no entity qualifies.
        /// </summary>
        private Entity GetClosestEntityByScreenSpacePosition(float _fTargetingDistance) {
            if (!m_bWandActive)
                return null;
            // https://answers.unity.com/questions/526450/2dobject-with-mouse-position-and-input-cursor.html
            Vector2 v2Surface = MonoBehaviourSingleton<RewiredControllerManager>.Instance.v3MouseViewportPos;
            float fClosestScreenDist = float.PositiveInfinity, fMaxRadius = _fTargetingDistance * _fTargetingDistance;
            int iClosestScreenDist = -1;
            for (int i = 0; i < m_entity.SubComponent<EntityAbilityTarget>().liTargetableEntities.Count; i++) {
                Entity entity = m_entity.SubComponent<EntityAbilityTarget>().liTargetableEntities[i];
                // The Vector2 cast drops the viewport depth, so entities behind the camera can
                // still project near the mouse.
                Vector2 v2ScreenPos = (Vector2)Camera.main.WorldToViewportPoint(entity.tVisualCenterAnchor.position) - v2Surface;
                float fSqrMagnitude = v2ScreenPos.sqrMagnitude;
                if (fSqrMagnitude <= fMaxRadius && fSqrMagnitude < fClosestScreenDist && m_targetingTrigger.bCanTargetEntity(entity, false, false)) {
                    fClosestScreenDist = fSqrMagnitude;
                    iClosestScreenDist = i;
                }
            }
            if (iClosestScreenDist == -1)
                return null;
            return m_entity.SubComponent<EntityAbilityTarget>().liTargetableEntities[iClosestScreenDist];
        }
        /// <summary>
        /// Uses only the entity owning the first hit collider, ignoring trigger colliders. It
        /// returns null for the current hard-lock target, the owner itself, or an entity the
        /// trigger cannot target. Works only while the wand is active.
        /// </summary>
        private Entity GetClosestEntityOnMouseCursor() {
            if (!m_bWandActive)
                return null;
            RaycastHit hit;
            Entity closest = null;
            if (MonoBehaviourSingleton<RewiredControllerManager>.Instance.bMouseRaycast(out hit, m_entityMouseLayerMask, QueryTriggerInteraction.Ignore)) {
                EntityCollisionHandler entityCollisionHandler;
                if (hit.collider.TryGetComponent<EntityCollisionHandler>(out entityCollisionHandler)) {
                    closest = entityCollisionHandler.Entity;
                    if((m_targetingData.bHardLock && m_targetingData.CurrentTarget == closest) || 
                        closest == m_entity ||
                        !m_targetingTrigger.bCanTargetEntity(closest, false, false))
                        closest = null;
                }
            }
            return closest;
        }

        /// <summary>
        /// Finds a switch candidate while locked, using the wider hard-lock viewport radius as the
        /// fallback. When the candidate equals the locked target, the stored candidate and softlock
        /// data are left unchanged.
        /// </summary>
        private void HandleMouseSoftlockWhileTargetLocked() {
            Entity entityOnMouse = GetClosestEntityOnMouseCursor();
            if (entityOnMouse == null)
                entityOnMouse = GetClosestEntityByScreenSpacePosition(m_fViewPortTargetingDistance);
            if (entityOnMouse == m_targetingData.CurrentTarget)
                return; // same target as currently locked onto (no correction nec.)
            SetClosestEntityToMousePosition(entityOnMouse);
            m_targetingData.SetMouseSoftlockTargetWhileHardlocked(entityOnMouse);
        }

        private void SetClosestEntityToMousePosition(Entity _closest) {
            if (ClosestEntityToMousePosition == _closest) return;
            ClosestEntityToMousePosition = _closest;
        }

        // Determines the position of the cursor.
        private void HandleCursorMovement(float _fDeltaTime) {
            // joystick
            if (MonoBehaviourSingleton<RewiredControllerManager>.Instance.bJoystickInput(m_rePlayer.id)) {
                // Gamepad: the movement stick is mapped to the camera-relative XZ plane when the
                // constant asks for it; otherwise the world-space look input is used. Move
                // receives deltaTime for frame-rate independent motion.
                Vector3 moveDir = Vector3.zero;
                if (m_cursorConstants.bMoveCursorWithMovementInput) {
                    moveDir.Set(m_inputHandler.v2MovementInput.x, 0, m_inputHandler.v2MovementInput.y);
                    moveDir = moveDir.relativeTo(Camera.main.transform, true);
                }
                else
                    moveDir = m_inputHandler.v3LookDirectionInputWorldSpace;
                m_entityCursor.Move(moveDir, m_bAreaOnTargetCenter, _fDeltaTime);
            }
            else { // Mouse and keyboard
                // Mouse: the cursor goes to where the mouse ray meets the floor layer. If no floor
                // is hit, it goes to the ray's intersection with a horizontal plane at the
                // cursor's current height. If neither applies, it stays where it is.
                Vector3 v3WorldSpace = m_entityCursor.transform.position;

                // Raytrace to floor
                RaycastHit hit;
                Ray ray;
                if (MonoBehaviourSingleton<RewiredControllerManager>.Instance.bMouseRaycast(out hit, out ray, GameConstants.GameConstants.Instance.EntityConstants.FloorLayer, QueryTriggerInteraction.Ignore)) {
                    v3WorldSpace = hit.point;
                }
                else {
                    Vector3 v3IntersectPoint;
                    if (WelroRix.Maths.Math3d.LinePlaneIntersection(out v3IntersectPoint, ray.origin, ray.direction, Vector3.up, m_entityCursor.transform.position))
                        v3WorldSpace = v3IntersectPoint;
                }
                m_entityCursor.MoveTo(v3WorldSpace, m_bAreaOnTargetCenter);
            }
        }
        #endregion

        /// <summary>
        /// Moves the cursor by its offset to the snapped entity, using the same rate-limited Move
        /// as the gamepad. It does nothing without a snapped entity.
        /// </summary>
        public void MoveCursorToTarget(float _fDeltaTime) {
            if (m_entityCursor.CurrentSnapTargetEntity == null)
                return;
            m_entityCursor.Move(m_entityCursor.CurrentSnapTargetEntity.transform.position - m_entityCursor.transform.position, m_bAreaOnTargetCenter, _fDeltaTime);
        }
        #endregion
        #region Switch Target Input
        /// <summary>
        /// Switch trace with a 0.2 threshold: stick (0.1, 0.1) has magnitude about 0.14, counts as
        /// neutral and re-arms the latch. A flick to (0.8, 0) performs one weighted switch and
        /// clears the latch. Holding the stick there does nothing more until it drops back under
        /// 0.2.
        /// </summary>
        private void HandleDirectionalTargetLockSwitch() {
            Vector2 switchDirection = m_v2LookDirectionInput;
            if (switchDirection.magnitude < m_fMinHardLockSwitchInputMagnitude)
                switchDirection = Vector2.zero;
            bool bHasSwitchDir = switchDirection != Vector2.zero;
            if (m_bEnableDirectionalTargetSwitch) {
                if(m_bHandleDirectionalTargetSwitchInput) {
                    if (bHasSwitchDir) {
                        m_bFailedDirectionalHardLockSwitch = !m_targetingTrigger.bSwitchTargetInDirection(switchDirection, 
                            m_cursorConstants.fSnapInputDirectionImportance,
                            m_cursorConstants.fSnapTargetDistanceImportance);
                        if(!m_bFailedDirectionalHardLockSwitch)
                            ControllerRumble.Instance.StartControllerRumble(m_rePlayer.id, MonoBehaviourSingleton<RewiredControllerManager>.Instance.RumbleConstants.OnHardlockStateChangedRumble);
                        m_bHandleDirectionalTargetSwitchInput = false;
                    }
                }
                if(!bHasSwitchDir) {
                    m_bHandleDirectionalTargetSwitchInput = true;
                    m_bFailedDirectionalHardLockSwitch = false;
                }
            }
        }
        #endregion

        #region IEntityInputReceiver
        /// <summary>
        /// Input blockers are ignored. A reset clears only the current hold state, not the last
        /// acted state.
        /// </summary>
        public void IAddInputBlocker(UnityEngine.Object _blocker) { }
        public void IRemoveInputBlocker(UnityEngine.Object _blocker) { }
        public void IResetInputs() { m_bHardLockHoldInput = false; }
        #endregion
        #endregion
    }
}
