/*
 * Runs an object that entities can interact with. It tracks which entities are inside its trigger
 * collider and filters them by a player-only rule and by data conditions, then hands each start to
 * an InteractableStateMachine that runs activation, deactivation, charge and delay states. Start
 * defers setup to a listener registered with OrderedInitializer for CoreSceneInitializer; that
 * listener runs one-time setup and then per-spawn setup, which can auto-start.
 * SetInteractableActiveState records the active flag, raises OnInteractableStateChanged for
 * interactables that use this one as a remote source, and re-checks whether the collider should be
 * on. ResetInteractable and RevertToOriginalState return a reused instance to its starting state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HighlightPlus;
using WelroRix.Unity;
using WelroRix.Unity.Extensions;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Audio;
using ELLEDEX.DataConditions;
using ELLEDEX.Entities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using ELLEDEX.LineOfSight;
using ELLEDEX.PlayerProgression.Conditions;
using ELLEDEX.ProgressionMilestoneSystem;
using ELLEDEX.Shop;
using ELLEDEX.World;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.Interactables
{
    //Needs the GenericCollider component, and if it doesn't exist, it adds for you.
    [RequireComponent(typeof(GenericCollider))]
    [SelectionBase]
    public class Interactable : SerializedMonoBehaviour, IInteractable, IMapMarker, ILineOfSightObject, IWaitForInitialize
    {
        #region Public variables

        //Should the interactable start in the active state.
        [SerializeField]
        [Tooltip("If true, the interactable will start in the active state.")]
        private bool m_bStartActive;

        //Should the interactable stay active after activation.
        [SerializeField]
        [Tooltip("If false, the interactable will deactivate automatically after activation.")]
        private bool m_bStayActive = true;

        /// <summary>
        /// Last active state handed to SetInteractableActiveState, which is the only writer. The
        /// prompt text, bInteractionAvailable and the remote toggle logic all read it.
        /// </summary>
        [DebugWatch] private bool m_bInteractableActive;
        public bool bInteractableActive => m_bInteractableActive;

        /// <summary>
        /// When true, SetInteractableActiveState and both trigger-exit handlers log to the console
        /// with this object as context.
        /// </summary>
        public bool DEBUG;

        //The interaction type, direct or remote.
        [SerializeField]
        private InteractionType m_eInteractionType;

        //List of all remote interactables for this interactable.
        [SerializeField]
        private List<Interactable> m_liRemoteInteractables = new List<Interactable>();

        //FX data on this interactable
        [SerializeField]
        private InteractableFXData m_fxData;

        /// <summary>
        /// Disposed and re-initialized on reset and revert, and ticked in Update, LateUpdate and
        /// FixedUpdate. Every use checks for null first, so an unassigned handler only skips those
        /// steps.
        /// </summary>
        [Tooltip(
            "Required component! Find the 'interactable_effect_handler' prefab and drag it on the interactable parent. Then reference the handler.")]
        [SerializeField]
        private InteractableEffectHandler m_interactableEffectHandler;

        //When the interactable is available for interaction
        [SerializeField]
        private InteractionAvailability m_eInteractionAvailability;

        public InteractionType eInteractionType => m_eInteractionType;
        public bool bStayActive => m_bStayActive;

        //The interactable state machine holding the state logic
        [OdinSerialize]
        private InteractableStateMachine m_interactableStateMachine = new InteractableStateMachine();

        [SerializeField]
        private bool m_bSingleInteraction;

        [SerializeField]
        private bool m_bDisableOnActivation;

        //If true, the interactable should disable itself after activation
        public bool bSingleInteraction => m_bSingleInteraction;
        public bool bDisableOnActivation => m_bDisableOnActivation;

        //Flag if this interactable has been deactivated
        private bool m_bDisabled;

        /// <summary>
        /// Chooses how OnRemoteInteractableStateChanged combines the remote sources. OR reacts to
        /// the first source turning active and the last turning inactive; any other value waits
        /// until all sources are active.
        /// </summary>
        [SerializeField]
        private CheckType m_eCheckType;

        /// <summary>
        /// Batch members are started with a null entity, and only when their own state machine is
        /// not running; see TryStartInteractionBatch.
        /// </summary>
        [Tooltip("When this is true and an entity interacts with this interactable, all referenced interactables in the InteractionBatch List are also interacted with")]
        [SerializeField]
        private bool m_bBatchInteractions;

        [SerializeField]
        private List<Interactable> m_liInteractionBatch = new List<Interactable>();

        //Event invoked when this interactable has finished the switchstate
        public event Action<Entity, bool> OnInteractableStateChanged;

        public InteractableStateMachine InteractableStateMachine => m_interactableStateMachine;

        /// <summary>
        /// Running count of remote sources that are currently active: +1 for each true report, -1
        /// for each false one. RemoteOnly availability and the AND toggle compare it with the size
        /// of the remote list. Reset and revert set it back to zero.
        /// </summary>
        private int m_iRemoteCount;

        public bool bOnlyPlayerInteractionAllowed => m_bOnlyPlayerInteractionAllowed;

        /// <summary>
        /// When true, an entity that is not a player is rejected before it is tracked, so it never
        /// enters either trigger set.
        /// </summary>
        [SerializeField]
        private bool m_bOnlyPlayerInteractionAllowed = true;
        
        /// <summary>
        /// Only read when interaction is player-only. A Trigger type auto-starts only when the
        /// tracked count equals the game's total player count. On exit, a mismatch counts as
        /// unsatisfied for every type. Example with 3 players: the third to enter starts it, and
        /// one leaving drops the count to 2 and stops it.
        /// </summary>
        [SerializeField]
        private bool m_bRequiresAllActivePlayers = false;

        /// <summary>
        /// When true, entities that fail the conditions neither block a Trigger interactable nor
        /// interrupt its charge. When false, a Trigger type needs every tracked entity to be valid.
        /// </summary>
        [SerializeField]
        private bool m_bIgnoreInvalidEntities;

        //Condition to be met for interaction to be allowed
        [SerializeField]
        private InteractionCondition m_eInteractionCondition = InteractionCondition.None;

        //List to all conditions that must be fulfilled for the interactable to be interacted with.
        [SerializeField]
        private EntityDataConditionList m_conditionList;

        /// <summary>
        /// Exposed read-only through bShowPlaceHolderUI; nothing in this class reads it.
        /// </summary>
        [SerializeField]
        private bool m_bShowPlaceHolderUI = false;

        public bool bShowPlaceHolderUI => m_bShowPlaceHolderUI;

        /// <summary>
        /// An empty localized string makes strGetPrompt fall back to the literal Activate text.
        /// </summary>
        [SerializeField]
        private LocalizedString m_localizedActivationPrompt;

        /// <summary>
        /// An empty localized string makes strGetPrompt fall back to the literal Deactivate text.
        /// </summary>
        [SerializeField]
        private LocalizedString m_localizedDeactivationPrompt;

        /// <summary>
        /// Returns whichever prompt fits the current state, so while active it yields the
        /// deactivation text despite the property name.
        /// </summary>
        public string strActivationPrompt => strGetPrompt;

        /// <summary>
        /// Raised only by InvokeInteractionUIUpdate, with this interactable as the argument.
        /// </summary>
        public event Action<IInteractable> UpdateInteractionPrompt;

        /// <summary>
        /// Looked up on this GameObject by SetHighlightData when left unassigned. It turns on when
        /// a player registers and off on exit, reset, revert, invalidation or when the shop opens.
        /// </summary>
        [SerializeField]
        private HighlightEffect m_highlightEffect;

        //flag for the cached status for highlight in shop
        private bool m_bHighlightEnabledCache;

        //should the interactable playback an anim when interaction with player succeeds
        [SerializeField]
        private bool m_bPlayInteractionAnimation = true;

        public bool bPlayInteractionAnimation => m_bPlayInteractionAnimation;

        /// <summary>
        /// Only entries with highlight enabled and a non-null renderer become highlight targets.
        /// </summary>
        [SerializeField]
        private List<MeshRendererVfxData> m_liMeshRendererVfxData = new List<MeshRendererVfxData>();

        /// <summary>
        /// Example: active with an empty deactivation string gives Deactivate; inactive with a
        /// filled activation string gives its localized text for the current locale.
        /// </summary>
        public string strGetPrompt => m_bInteractableActive
            ? m_localizedDeactivationPrompt.IsEmpty ? "Deactivate" : m_localizedDeactivationPrompt.GetLocalizedString()
            : m_localizedActivationPrompt.IsEmpty ? "Activate" : m_localizedActivationPrompt.GetLocalizedString();

        /// <summary>
        /// Optional. When null, the hint is placed at the generic collider's center transformed
        /// into world space.
        /// </summary>
        [SerializeField]
        private Transform m_tInteractionHintAnchor;

        /// <summary>
        /// Checked once per spawn. With no list, or a list without conditions, the map marker is
        /// announced unconditionally.
        /// </summary>
        [SerializeField]
        private ProgressionMilestoneDataConditionList m_mapMarkerRegisterCondition;

        //Event that is invokes when the interactable is ready on level startup.
        public event Action OnInteractableInitialized;

        //Reference to the interacting entity.
        public Entity InteractingEntity { get; private set; }

        /// <summary>
        /// Set by SetSeedData and passed to the activation and deactivation game events. Reset and
        /// revert clear it so the next use can receive a new seed.
        /// </summary>
        public RandomSeedData InteractableSeedData { get; private set; }

        //Should interactions be allowed via remote interaction.
        private bool bInteractionIsRemote =>
            m_eInteractionType == InteractionType.RemoteOnly || m_eInteractionType == InteractionType.DirectAndRemote;

        //Should interactions be allowed via direct interaction.
        private bool bInteractionIsDirect =>
            m_eInteractionType == InteractionType.DirectOnly || m_eInteractionType == InteractionType.DirectAndRemote;

        //Reference to the interactable effect handler.
        public InteractableEffectHandler InteractableEffectHandler => m_interactableEffectHandler;

        private bool bHasNoInteractionCondition => m_eInteractionCondition == InteractionCondition.None;

        //Bool flag to check whether this interactable has a charge state or not.
        public bool bHasChargeState => m_interactableStateMachine.bHasChargeState;

        //Interaction is allowed while casting
        public bool bInteractionAllowedDuringCasting => true;

        //Cached inactive loop sfx
        private AutoRecycleAudioSource m_inactiveLoopSfx;

        /// <summary>
        /// Gets whether the interaction can be activated or not.
        /// </summary>
        public bool bInteractionAllowed
        {
            // A disabled interactable refuses every interaction type. Otherwise the rule depends
            // on the interaction type.
            get
            {
                if (m_bDisabled)
                {
                    return false;
                }

                switch (m_eInteractionType)
                {
                    case InteractionType.DirectOnly:
                        // DirectOnly needs at least one valid entity in the trigger.
                        return m_hashValidEntitiesInTrigger.Count > 0;

                    case InteractionType.RemoteOnly:
                        // RemoteOnly needs every remote source active. With an empty remote list,
                        // 0 equals 0, so it is always allowed.
                        return m_iRemoteCount == m_liRemoteInteractables.Count;

                    case InteractionType.Trigger:
                        // Example: with 2 tracked and 2 valid it is allowed. With 2 tracked and 1
                        // valid it is allowed only when invalid entities are ignored. With no
                        // valid entity it is never allowed.
                        return (m_hashValidEntitiesInTrigger.Count > 0 &&
                                m_hashValidEntitiesInTrigger.Count == m_hashEntitiesInTrigger.Count) ||
                               (m_hashValidEntitiesInTrigger.Count > 0 && m_bIgnoreInvalidEntities);

                    case InteractionType.DirectAndRemote:
                        // DirectAndRemote passes if either the direct rule or the remote rule
                        // passes.
                        return m_hashValidEntitiesInTrigger.Count > 0 ||
                               m_iRemoteCount == m_liRemoteInteractables.Count;

                    // EffectBased interactables are never started through the trigger or input
                    // paths guarded by this property.
                    case InteractionType.EffectBased: //effect does not allow interaction here
                        return false;

                    // Reached for any enum value not listed above, which is treated as allowed.
                    default:
                        return true;
                }
            }
        }

        //Cache game object
        private GameObject m_goCurrentVisual;
        /// <summary>
        /// Slot for the visual shown during charge and delay states. SetVisual hides it when an
        /// activation or deactivation visual takes over.
        /// </summary>
        private GameObject m_goTempVisual;

        [HideInInspector]
        [SerializeField]
        private AudioSource m_audioSource;

        /// <summary>
        /// Filled lazily by CreateCollider when empty. v3GetInteractionHintPosition reads its
        /// collider center.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private GenericCollider m_genericCollider;

        public bool bIsTrigger => m_eInteractionType == InteractionType.Trigger;

        //Fx data
        public InteractableFXData FXData => m_fxData;

        public int iInteractionPriority => 0;

        /// <summary>
        /// Continuous VFX only applies to interactables with a charge state that are not Trigger
        /// types.
        /// </summary>
        public bool bUseContinuousInteractionVFX()
        {
            return bHasChargeState && !bIsTrigger;
        }

        public bool bUseRumble => !bIsTrigger;

        /// <summary>
        /// Hold rumble follows the same rule as the continuous VFX: a charge state on a non-Trigger
        /// interactable.
        /// </summary>
        public bool bUseHoldInteractionRumble => bHasChargeState && !bIsTrigger;

        /// <summary>
        /// The charge state supplies the duration. Without a charge state the time is 0.
        /// </summary>
        public float fInteractionChargeTime =>
            bHasChargeState ? m_interactableStateMachine.ChargeState.fGetInteractionDuration() : 0f;

        #endregion // Public variables

        #region MonoBehaviour

        //Cache self layer to restore when enabling the collider.
        private int m_iCachedLayer;

        /// <summary>
        /// Guards TryCacheLayer so the layer is captured once; later calls keep the first value
        /// even after the layer changes.
        /// </summary>
        private bool m_bCachedLayer;

        /// <summary>
        /// Every tracked entity that passed the player-only filter, valid or not, removed only on
        /// exit, collider destruction or clearing.
        /// </summary>
        [DebugWatch]
        private HashSet<Entity> m_hashEntitiesInTrigger = new HashSet<Entity>();

        /// <summary>
        /// Subset of the tracked entities that also passed the data conditions. bInteractionAllowed
        /// and the exit logic count this set.
        /// </summary>
        [DebugWatch]
        private HashSet<Entity> m_hashValidEntitiesInTrigger = new HashSet<Entity>();

        /// <summary>
        /// An explicit anchor wins. Otherwise the collider's local center is converted to a world
        /// position.
        /// </summary>
        public Vector3 v3GetInteractionHintPosition()
        {
            if (m_tInteractionHintAnchor != null)
            {
                return m_tInteractionHintAnchor.position;
            }

            return transform.TransformPoint(m_genericCollider.v3ColliderCenter);
        }

        /// <summary>
        /// Highlight targets are set immediately. Everything else waits for Initialize, which runs
        /// when the CoreSceneInitializer listener fires.
        /// </summary>
        private void Start()
        {
            SetHighlightData();

            OrderedInitializer<CoreSceneInitializer>.AddInitializedListener(Initialize);
        }

        private void SetHighlightData()
        {
            //Cache highlight effect and set it's targets.
            if (m_highlightEffect == null)
            {
                // Only looks on this GameObject, not on children.
                m_highlightEffect = GetComponent<HighlightEffect>();
            }

            if (m_highlightEffect != null)
            {
                // Example: three entries where one has highlight disabled and one has no renderer
                // leave a single renderer as the highlight target under this transform.
                m_highlightEffect.SetTargets(transform,
                    m_liMeshRendererVfxData
                        .Where(data => data.bEnableHighlight && data.MeshRenderer != null)
                        .Select(data => data.MeshRenderer).ToArray());
            }
        }

        /// <summary>
        /// Returns a reused instance to its starting state. It deactivates first unless already
        /// disabled, clears tracking, counters, highlight and seed, and resets the state machine.
        /// It also clears the spawn and game-event flags, so InitializeOnSpawn and
        /// TryInitStateMachine run again on the next use.
        /// </summary>
        public void ResetInteractable()
        {
            // this prevents the interactable to be reverted after it has already been disabled & toggled back on 
            if (m_bInteractableActive && !m_bDisabled)
            {
                m_interactableStateMachine.DeactivateInteractable();
            }

            if (m_interactableEffectHandler != null)
            {
                m_interactableEffectHandler.DisposeEffectHandler();
                m_interactableEffectHandler.InitializeEffectHandler(this);
            }

            InteractingEntity = null;
            // Forgetting the remote count means sources must report active again before a
            // RemoteOnly or AND interactable can run.
            m_iRemoteCount = 0;
            m_fEntityConditionCheckTimer = 0;
            ClearEntitiesInTrigger();
            
            if (m_highlightEffect != null)
            {
                m_highlightEffect.highlighted = false;
            }
            
            // The state machine is reset after deactivation has been requested above.
            m_interactableStateMachine.ResetStateMachine();
            TryStopInitialInactiveLoop();
            
            m_bDisabled = false;
            InteractableSeedData = null;
            // m_bInitializedOnce and m_bInitializedStateMachine stay set, so the once-only setup
            // and the state machine's own initialization are not repeated.
            m_bInitializedOnSpawn = false;
            m_bInitializedGameEvents = false;
            
            if (m_interactableEffectHandler != null)
            {
                m_interactableEffectHandler.DisposeEffectHandler();
                m_interactableEffectHandler.InitializeEffectHandler(this);
            }
        }

        /// <summary>
        /// Same cleanup as ResetInteractable, but an active interactable is not deactivated first.
        /// The spawn and game-event flags stay set, so InitializeOnSpawn does not run again and the
        /// existing game events are kept.
        /// </summary>
        public void RevertToOriginalState()
        {
            if (m_interactableEffectHandler != null)
            {
                m_interactableEffectHandler.DisposeEffectHandler();
                m_interactableEffectHandler.InitializeEffectHandler(this);
            }
            InteractingEntity = null;
            m_iRemoteCount = 0;
            m_fEntityConditionCheckTimer = 0;
            ClearEntitiesInTrigger();
            if (m_highlightEffect != null)
            {
                m_highlightEffect.highlighted = false;
            }
            m_interactableStateMachine.ResetStateMachine();
            TryStopInitialInactiveLoop();
            m_bDisabled = false;
            InteractableSeedData = null;
        }

        /// <summary>
        /// The seed must be non-null because the debug line reads its fields. The state machine is
        /// then initialized if needed, and the game events get this seed only if they have not been
        /// set up since the last reset.
        /// </summary>
        public void SetSeedData(RandomSeedData _parentSeed)
        {
            InteractableSeedData = _parentSeed;
            DebugWriter.AddDebugLine(
                $"SEED-INTERACTABLE: Set the interactable seed of {gameObject.name} to {InteractableSeedData.iSeed}/{InteractableSeedData.strSeedVisual}");

            TryInitStateMachine();
        }

        /// <summary>
        /// Runs the once-only, API and per-spawn steps in that order, and InitializeOnSpawn would
        /// return early if InitializeOnce had not finished. Wait-for-initialize handlers are called
        /// once and then dropped, so a later call does not fire them again.
        /// </summary>
        private void Initialize()
        {
            InitializeOnce();
            InitializeAPI();
            InitializeOnSpawn();

            OnInteractableInitialized?.Invoke();

            if (OnWaitForInitializeDone != null)
            {
                OnWaitForInitializeDone(this);
                OnWaitForInitializeDone = null;
            }
        }

        /// <summary>
        /// Reset clears the spawn and game-event flags. The once and state-machine flags stay set
        /// for the object's lifetime.
        /// </summary>
        private bool m_bInitializedOnSpawn;
        private bool m_bInitializedStateMachine;
        private bool m_bInitializedGameEvents;
        private bool m_bInitializedOnce;

        //Things that need to happen everytime this is pulled from the pool
        public void InitializeOnSpawn()
        {
            // Skips until the once-only setup is done, then runs at most once per spawn;
            // ResetInteractable re-arms it.
            if (!m_bInitializedOnce || m_bInitializedOnSpawn)
            {
                return;
            }

            TryPlayInitialInactiveLoop();

            // The map marker is announced when there is no condition list, the list has no
            // conditions, or bUpdateConditionStates returns true.
            if (m_mapMarkerRegisterCondition == null ||
                !m_mapMarkerRegisterCondition.bHasConditions ||
                m_mapMarkerRegisterCondition.bUpdateConditionStates())
            {
                MapMarkerConstants.s_MapMarkerObjectInitialized?.Invoke(this, false);
            }

            // Availability is settled before the optional auto-start, so the collider reflects the
            // initial inactive state first.
            CheckInteractableAvailability();

            if (m_bStartActive)
            {
                // Auto-start passes a null entity. This skips TryStartInteraction's guards and
                // also skips the interaction batch.
                StartInteraction(null);
            }

            m_bInitializedOnSpawn = true;
        }

        //Things that need to happen each time that this is initialized
        private void TryInitStateMachine()
        {
            // Check for state machine       
            if (!m_bInitializedStateMachine)
            {
                // The state machine receives this interactable once per object lifetime.
                m_interactableStateMachine.InitializeStateMachine(this);
                m_bInitializedStateMachine = true;
            }
            
            //_parentSeed is passed into game events, which needs a new seed each time if the interactable moves
            if (!m_bInitializedGameEvents)
            {
                // The game events take whatever seed is current at the first call after
                // construction or reset; later calls leave them unchanged until the flag is
                // cleared.
                m_interactableStateMachine.ActivationState.InitializeGameEvents(InteractableSeedData);
                m_interactableStateMachine.DeactivationState.InitializeGameEvents(InteractableSeedData);
                m_bInitializedGameEvents = true;
            }
        }

        //Things that only need to happen once
        private void InitializeOnce()
        {
            // Initialize interactable effect handler if it isn't null.
            if (m_interactableEffectHandler != null)
            {
                // Reset and revert later dispose and re-initialize the handler with this same
                // interactable.
                m_interactableEffectHandler.InitializeEffectHandler(this);
            }

            TryInitStateMachine();

            // Remote subscriptions are made once here and removed only in OnDestroy, so they
            // persist across reset and revert.
            TrySubscribeToRemoteInteractables();

            //Set visual when first initialized
            m_goCurrentVisual = m_interactableStateMachine.bEnableDeactivationState
                ? m_interactableStateMachine.DeactivationState.StateData.goStateVisual
                : m_interactableStateMachine.goStartingVisual;

            //Cache layer of gameobject
            TryCacheLayer();

            //CreateCollider returns false if this is RemoteOnly Interactable, if not return true
            CreateCollider();

            // The conditions are prepared before their per-frame OnUpdate calls in Update matter.
            m_conditionList?.InitializeConditions(null);

            if (m_indicator != null)
            {
                m_indicator.SetInteractable(this);
                // The indicator is shown only when the object's current layer equals the cached
                // layer.
                m_indicator.SetTargetActiveState(gameObject.layer == m_iCachedLayer);
            }
            
            m_bInitializedOnce = true;
        }

        /// <summary>
        /// Remembers the highlight state and hides it while the shop is open. OnBeforeShopClosed
        /// restores the remembered value, so a highlight change made during the shop is overwritten
        /// on close.
        /// </summary>
        private void OnBeforeShopOpened()
        {
            if (m_highlightEffect == null)
            {
                return;
            }

            m_bHighlightEnabledCache = m_highlightEffect.highlighted;
            m_highlightEffect.highlighted = false;
        }

        private void OnBeforeShopClosed()
        {
            if (m_highlightEffect == null)
            {
                return;
            }

            m_highlightEffect.highlighted = m_bHighlightEnabledCache;
        }

        /// <summary>
        /// Shop handlers are added on each enable and removed in OnDisable, so repeated enable and
        /// disable cycles do not stack them.
        /// </summary>
        private void OnEnable()
        {
            ShopManager.s_beforeShopOpenedEvent += OnBeforeShopOpened;
            ShopManager.s_beforeShopClosedEvent += OnBeforeShopClosed;

            // Line-of-sight registration depends on the current map marker type. An interactable
            // whose active and inactive markers are None is never registered here.
            if (eMapMarkerType != MapMarkerType.None)
            {
                IRegisterLineOfSightObject();
            }
        }

        private void OnDisable()
        {
            ShopManager.s_beforeShopOpenedEvent -= OnBeforeShopOpened;
            ShopManager.s_beforeShopClosedEvent -= OnBeforeShopClosed;

            // Drops a pending wait for the line-of-sight manager before unregistering, so a late
            // manager creation does not register a disabled object.
            LineOfSightManager.OnInstanceCreated -= IRegisterLineOfSightObject;
            IUnregisterLineOfSightObject();

            // Disabling forgets every tracked entity and unregisters this interactable from
            // players that had it registered.
            ClearEntitiesInTrigger();
        }

        /// <summary>
        /// The state machine advances only while it is running. Conditions, the valid-entity
        /// recheck and the effect handler tick every frame.
        /// </summary>
        private void Update()
        {
            if (m_interactableStateMachine.bIsRunning)
            {
                m_interactableStateMachine.Update(Time.deltaTime);
            }

            m_conditionList?.OnUpdate(Time.deltaTime);

            CheckForValidEntitiesInTrigger();

            if (m_interactableEffectHandler != null)
            {
                m_interactableEffectHandler.OnUpdate(Time.deltaTime);
            }
        }

        private void LateUpdate()
        {
            if (m_interactableEffectHandler != null)
            {
                m_interactableEffectHandler.OnLateUpdate();
            }
        }

        private void FixedUpdate()
        {
            if (m_interactableEffectHandler != null)
            {
                m_interactableEffectHandler.OnFixedUpdate();
            }
        }

        /// <summary>
        /// With no FX data, null clip and audio settings are passed. The returned source is kept so
        /// TryStopInitialInactiveLoop can stop it.
        /// </summary>
        private void TryPlayInitialInactiveLoop()
        {
            m_inactiveLoopSfx = GameplaySFXHelper.Instance.PlayLoop(m_fxData?.InactiveLoopSfx,
                transform.position,
                transform.rotation, transform, m_fxData?.Audio3DSettings, m_fxData);
        }

        /// <summary>
        /// Stops and forgets the loop. A second call does nothing because the reference is already
        /// null.
        /// </summary>
        public void TryStopInitialInactiveLoop()
        {
            if (m_inactiveLoopSfx == null)
            {
                return;
            }

            // Stop the audio source after active state cache has been destroyed
            m_inactiveLoopSfx.StopPlaying();

            m_inactiveLoopSfx = null;
        }

        public void InvokeInteractionUIUpdate()
        {
            UpdateInteractionPrompt?.Invoke(this);
        }

        /// <summary>
        /// Only the first call records the layer. DeactivateCollider calls this before it changes
        /// anything.
        /// </summary>
        private void TryCacheLayer()
        {
            if (!m_bCachedLayer)
            {
                m_iCachedLayer = gameObject.layer;
                m_bCachedLayer = true;
            }
        }

        /// <summary>
        /// Stores the flag, then raises OnInteractableStateChanged with the entity, which remote
        /// listeners count. It then re-evaluates availability so the collider and indicator follow
        /// the new state, e.g. a WhileInactive interactable that just turned active switches its
        /// collider off.
        /// </summary>
        internal void SetInteractableActiveState(Entity _interactingEntity, bool _bActive)
        {
            if (DEBUG)
            {
                Debug.Log($"SetInteractableActiveState {_bActive}", this);
            }

            m_bInteractableActive = _bActive;

            // Invoke Initial Events
            OnInteractableStateChanged?.Invoke(_interactingEntity, m_bInteractableActive);

            CheckInteractableAvailability();
        }

        /// <summary>
        /// An interact press during a delay state ends the delay early only if that state allows
        /// input to skip it. Outside delay states nothing happens.
        /// </summary>
        private void TryInterruptDelayState()
        {
            if (m_interactableStateMachine.CurrentState == m_interactableStateMachine.DeactivationDelayState)
            {
                if (m_interactableStateMachine.DeactivationDelayState.bInputSkipsDelay)
                {
                    m_interactableStateMachine.DeactivationDelayState.SkipDelay();
                }
            }
            else if (m_interactableStateMachine.CurrentState == m_interactableStateMachine.ActivationDelayState)
            {
                if (m_interactableStateMachine.ActivationDelayState.bInputSkipsDelay)
                {
                    m_interactableStateMachine.ActivationDelayState.SkipDelay();
                }
            }
        }

        public void TryInterruptInteractionChargeExternal()
        {
            TryInterruptInteractionCharge();
        }

        private void TryInterruptInteractionCharge()
        {
            m_interactableStateMachine.TryInterruptInteractionCharge();
        }

        /// <summary>
        /// Guarded start. It refuses when interaction is not allowed, no entity is given, the state
        /// machine was nulled by OnDestroy, or the state machine is already running.
        /// </summary>
        public void TryStartInteraction(Entity _interactingEntity, IInteractable.InteractionFinishedEvent _onFinishedCallback = null)
        {
            if (!bInteractionAllowed || _interactingEntity == null ||
                m_interactableStateMachine == null || m_interactableStateMachine.bIsRunning)
            {
                return;
            }
            
            StartInteraction(_interactingEntity, _onFinishedCallback);
        }

        /// <summary>
        /// Unguarded start used for auto-start, remote toggles and batch members, and the entity
        /// may be null. It records the entity, starts the state machine with the callback, then
        /// fans out to the batch.
        /// </summary>
        public void StartInteraction(Entity _interactingEntity, IInteractable.InteractionFinishedEvent _onFinishedCallback = null)
        {
            InteractingEntity = _interactingEntity;
            m_interactableStateMachine.StartInteraction(_onFinishedCallback);

            TryStartInteractionBatch(_interactingEntity);
        }

        private void TryStartInteractionBatch(Entity _interactingEntity)
        {
            // Requiring a real entity means batch members, which are started with null, never
            // start their own batches, so chains of batches cannot recurse.
            if (!m_bBatchInteractions || _interactingEntity == null)
            {
                return;
            }
            
            for (int i = 0; i < m_liInteractionBatch.Count; i++)
            {
                // A member whose state machine is already running is left alone instead of being
                // restarted.
                if (m_liInteractionBatch[i].InteractableStateMachine != null)
                {
                    if (!m_liInteractionBatch[i].InteractableStateMachine.bIsRunning)
                    {
                        m_liInteractionBatch[i].StartInteraction(null);
                    }
                }
            }
        }

        //Subscribe to all remote interactables changed event.
        private void TrySubscribeToRemoteInteractables()
        {
            // Only types that accept remote interaction listen to their sources.
            if (bInteractionIsRemote && m_liRemoteInteractables.Count > 0)
            {
                for (int i = 0; i < m_liRemoteInteractables.Count; i++)
                {
                    m_liRemoteInteractables[i].OnInteractableStateChanged += OnRemoteInteractableStateChanged;
                }
            }
        }

        //Unsubscribe from all remote interactables changed event.
        private void TryUnsubscribeFromRemoteInteractables()
        {
            if (bInteractionIsRemote && m_liRemoteInteractables.Count > 0)
            {
                for (int i = 0; i < m_liRemoteInteractables.Count; i++)
                {
                    m_liRemoteInteractables[i].OnInteractableStateChanged -= OnRemoteInteractableStateChanged;
                }
            }
        }

        //Event listener that listens to remote interactable changes.
        private void OnRemoteInteractableStateChanged(Entity _interactingEntity, bool _bState)
        {
            // The count is not clamped, so it stays meaningful only while each source reports true
            // and false alternately.
            m_iRemoteCount += _bState ? 1 : -1;

            // CheckType.OR: the first remote to become active (count goes above 0) starts this
            // one if it is inactive; the last to deactivate (count back to 0) starts it again
            // while active, which the state machine takes as the toggle back.
            if (m_eCheckType == CheckType.OR) //if any interactable is set to active, this one should be active
            {
                if (m_iRemoteCount > 0)
                {
                    if (m_bInteractableActive == false)
                    {
                        StartInteraction(_interactingEntity, null);
                    }
                }
                else if (m_iRemoteCount == 0)
                {
                    if (m_bInteractableActive)
                    {
                        StartInteraction(_interactingEntity);
                    }
                }
            }
            else //all interactables need to be active, this one needs to also be active
            {
                // Example with 3 sources: the third activation brings the count to 3 and starts
                // this one. A later deactivation brings it to 2 and, if this one is active, starts
                // it again to toggle it back.
                if (m_iRemoteCount == m_liRemoteInteractables.Count)
                {
                    StartInteraction(_interactingEntity);
                }
                else if (m_iRemoteCount < m_liRemoteInteractables.Count &&
                         m_bInteractableActive == true)
                {
                    StartInteraction(_interactingEntity);
                }
            }
        }

        //We only create a collider if this is not a remote only interactable - no need to trigger directly
        private void CreateCollider()
        {
            if (m_eInteractionType != InteractionType.RemoteOnly)
            {
                if (m_genericCollider is null)
                {
                    m_genericCollider = GetComponent<GenericCollider>();
                }

                // GetComponent runs only when the field is unset; the RequireComponent attribute
                // keeps a GenericCollider on this object.
                m_genericCollider.GenerateCollider();
            }
        }

        /// <summary>
        /// Does nothing when the availability rules say no. Trigger types keep their collider as it
        /// is, so only other types get the collider switched on and the indicator shown.
        /// </summary>
        public void ActivateCollider()
        {
            if (!bInteractionAvailable())
            {
                return;
            }

            if (m_eInteractionType != InteractionType.Trigger)
            {
                gameObject.CustomEnableCollider(true, ref m_iCachedLayer);

                if (m_indicator != null)
                {
                    m_indicator.SetTargetActiveState(true);
                }
            }
        }

        /// <summary>
        /// The layer is cached before the first switch-off. A local copy of the current layer is
        /// passed by reference so the cached value cannot be overwritten. Passing true also marks
        /// the interactable disabled, which blocks all interaction until reset or revert; false
        /// never clears that flag.
        /// </summary>
        public void DeactivateCollider(bool _bDisable = false)
        {
            TryCacheLayer();

            if (m_eInteractionType != InteractionType.Trigger)
            {
                int i = gameObject.layer;
                gameObject.CustomEnableCollider(false, ref i);

                if (m_indicator != null)
                {
                    m_indicator.SetTargetActiveState(false);
                }
            }

            if (_bDisable)
            {
                m_bDisabled = _bDisable;
            }
        }

        /// <summary>
        /// Called on each active-state change and at spawn, so the collider follows the
        /// availability setting.
        /// </summary>
        private void CheckInteractableAvailability()
        {
            if (bInteractionAvailable())
            {
                ActivateCollider();
            }
            else
            {
                DeactivateCollider(false);
            }
        }

        /// <summary>
        /// Seconds between valid-entity rechecks. Example with 0.02 s frames: the timer reaches
        /// 0.04, then 0.06, so the check runs every third frame.
        /// </summary>
        private float m_fEntityConditionCheckRate = 0.05f;

        private float m_fEntityConditionCheckTimer;

        /// <summary>
        /// Rechecks every tracked entity against the conditions without block messages. Newly
        /// passing entities join the valid set and get the enter reaction; failing ones go through
        /// OnEntityBecameInvalid. The timer is reset to zero rather than reduced, so leftover time
        /// is dropped.
        /// </summary>
        private void CheckForValidEntitiesInTrigger()
        {
            m_fEntityConditionCheckTimer += Time.deltaTime;
            if (m_fEntityConditionCheckTimer < m_fEntityConditionCheckRate)
            {
                return;
            }

            foreach (Entity entity in m_hashEntitiesInTrigger)
            {
                // Null or destroyed entities are skipped but stay tracked until they exit or are
                // cleared.
                if (entity == null || entity.bDestroyed)
                {
                    continue;
                }
                if (bConditionMet(entity, false))
                {
                    if (m_hashValidEntitiesInTrigger.Contains(entity))
                    {
                        continue;
                    }
                    m_hashValidEntitiesInTrigger.Add(entity);
                    OnValidEntityEnteredTrigger(entity);                    
                }
                else
                {
                    OnEntityBecameInvalid(entity);
                }
            }

            m_fEntityConditionCheckTimer = 0f;
        }

        //Entity became invalid due to not meeting all data conditions         
        private void OnEntityBecameInvalid(Entity _entity)
        {
            // Only entities that were valid are handled. Example: two valid players, one now
            // fails. With ignore-invalid off, the charge is interrupted and that player loses the
            // registration and highlight. With it on, nothing more happens while another valid
            // entity remains.
            if (!m_hashValidEntitiesInTrigger.Contains(_entity))
            {
                return;
            }
            
            m_hashValidEntitiesInTrigger.Remove(_entity);

            if (m_hashValidEntitiesInTrigger.Count == 0 ||
                m_hashValidEntitiesInTrigger.Count > 0 && m_bIgnoreInvalidEntities == false)
            {
                TryInterruptInteractionCharge();

                //During shop state and Inventory screen there's no ui 
                if (_entity.CompareTag("Player"))
                {
                    _entity.SubComponent<EntityInteractionComponent>().UnregisterInteractable(this);

                    if (m_highlightEffect != null)
                    {
                        m_highlightEffect.highlighted = false;
                    }
                }
            }
        }
       
        //Check data conditions before the interactable can be interacted with
        public bool bConditionMet(Entity _interactingEntity, bool _bShowEffectBlockMessage)
        {
            // No condition list means every entity passes. Otherwise the list is evaluated with
            // the mapped condition, and the flag decides whether a block message may be shown.
            return m_conditionList == null ||
                   m_conditionList.bCanApplyEffects(GetCondition(), _interactingEntity,
                       _bShowEffectBlockMessage);
        }

        //Check Apply or DontApply condition
        private EffectApplicationCondition GetCondition()
        {
            // Only AllowInteraction maps to Apply. None and DenyInteraction both map to DontApply.
            return m_eInteractionCondition == InteractionCondition.AllowInteraction
                ? EffectApplicationCondition.Apply
                : EffectApplicationCondition.DontApply;
        }

        #endregion // MonoBehaviour

        #region IInteractable

        /// <summary>
        /// On a button press, a skippable delay is allowed to end early first, then a guarded start
        /// is attempted.
        /// </summary>
        public void IOnInteractionDown(Entity _entity, IInteractable.InteractionFinishedEvent _onFinishedCallback = null)
        {
            TryInterruptDelayState();
            TryStartInteraction(_entity, _onFinishedCallback);
        }

        /// <summary>
        /// Releasing the button interrupts a charge in progress.
        /// </summary>
        public void IOnInteractionUp()
        {
            TryInterruptInteractionCharge();
        }

        /// <summary>
        /// Charge and delay visuals go into the temporary slot and replace the previous temporary
        /// one. Activation and deactivation visuals replace the current one and also hide the
        /// temporary one. Other states leave the visuals untouched.
        /// </summary>
        public void SetVisual(GameObject _goNewVisual, InteractableStateMachine.InteractableState _eInteractableState)
        {
            switch (_eInteractableState)
            {
                case InteractableStateMachine.InteractableState.Charge:
                case InteractableStateMachine.InteractableState.ActivationDelay:
                case InteractableStateMachine.InteractableState.DeactivationDelay:
                    DeactivateVisual(ref m_goTempVisual, _goNewVisual);
                    SetAndEnableVisual(ref m_goTempVisual, _goNewVisual);
                    break;
                case InteractableStateMachine.InteractableState.Activation:
                case InteractableStateMachine.InteractableState.Deactivation:
                    DeactivateVisual(ref m_goCurrentVisual, _goNewVisual);
                    // The temporary visual is hidden unconditionally. If it is the same object as
                    // the new visual, the next line shows it again because it is now inactive.
                    DeactivateVisual(ref m_goTempVisual);
                    SetAndEnableVisual(ref m_goCurrentVisual, _goNewVisual);
                    break;
            }
        }

        /// <summary>
        /// A null new visual leaves the slot and its old reference unchanged.
        /// </summary>
        private void SetAndEnableVisual(ref GameObject r_goVisualToEnable, GameObject _goNewVisual)
        {
            if (_goNewVisual != null)
            {
                r_goVisualToEnable = _goNewVisual;

                if (!r_goVisualToEnable.activeInHierarchy)
                {
                    r_goVisualToEnable.SetActive(true);
                }
            }
        }

        private void DeactivateVisual(ref GameObject _goVisualToDisable, GameObject _goNewVisual = null)
        {
            if (_goVisualToDisable != null)
            {
                // Skipping an object that is also the new visual avoids hiding and re-showing it
                // in the same call.
                if (_goNewVisual != null && _goVisualToDisable == _goNewVisual)
                {
                    return;
                }

                _goVisualToDisable.SetActive(false);
            }
        }

        #endregion // IInteractable

        #region Trigger

        //Records all entities in the trigger, filters this down to valid entities - entities that the interactable is interactable to. 

        private void OnTriggerEnter(Collider other)
        {
            // Colliders without an entity collision handler are ignored, as are defeated or
            // destroyed entities. Anything else is tracked and classified as valid or invalid.
            if (!other.TryGetComponent(out EntityCollisionHandler entityCollisionHandler) ||
                entityCollisionHandler.Entity.bDefeated ||
                entityCollisionHandler.Entity.bDestroyed)
            {
                return;
            }

            if (bValidateAndAddEntity(entityCollisionHandler.Entity))
            {
                OnValidEntityEnteredTrigger(entityCollisionHandler.Entity);
            }
            else
            {
                OnInvalidEntityEnteredTrigger(entityCollisionHandler.Entity);
            }
        }

        /// <summary>
        /// Tracks and validates the entity as a trigger enter would, then runs the valid-entry
        /// reaction.
        /// </summary>
        public void AddValidEntity(Entity _entity)
        {
            bValidateAndAddEntity(_entity);

            OnValidEntityEnteredTrigger(_entity);
        }

        /// <summary>
        /// Untracks the entity as a trigger exit would, then runs the valid-exit reaction.
        /// </summary>
        public void RemoveValidEntity(Entity _entity)
        {
            bWasEntityValid(_entity);
            OnValidEntityExitedTrigger(_entity);
        }
        
        //Check the availability of this interactable
        private bool bInteractionAvailable()
        {
            // Example: WhileActive returns false until the state machine reports active,
            // WhileInactive the reverse, and Never always returns false.
            if ((m_eInteractionAvailability == InteractionAvailability.WhileActive && !m_bInteractableActive) ||
                (m_eInteractionAvailability == InteractionAvailability.WhileInactive && m_bInteractableActive) ||
                (m_eInteractionAvailability == InteractionAvailability.Never))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tracking and validity are separate steps. A null entity, a non-player when players only,
        /// or an already tracked entity is rejected outright. Any other entity is tracked and
        /// watched for collider destruction before the validity check, so a disabled interactable
        /// or a failed condition still leaves it tracked as invalid.
        /// </summary>
        private bool bValidateAndAddEntity(Entity _entity)
        {
            if (_entity == null || (m_bOnlyPlayerInteractionAllowed && !_entity.bIsPlayerEntity) ||
                m_hashEntitiesInTrigger.Contains(_entity))
            {
                return false;
            }

            //Track, for later reference
            m_hashEntitiesInTrigger.Add(_entity);

            //To remove in case the collider is destroyed
            _entity.SubComponent<EntityCollisionHandler>().OnEntityColliderDestroyed += OnEntityColliderDestroyed;

            // The condition check here may show a block message to the entering entity.
            if (m_hashValidEntitiesInTrigger.Contains(_entity) || m_bDisabled || !bConditionMet(_entity, true))
            {
                return false;
            }

            //Add to internal physics list
            m_hashValidEntitiesInTrigger.Add(_entity);
            
            return true;
        }

        /// <summary>
        /// The subscription is dropped first, then the entity is handled as if it had left the
        /// trigger.
        /// </summary>
        private void OnEntityColliderDestroyed(EntityCollisionHandler _collisionHandler)
        {
            _collisionHandler.OnEntityColliderDestroyed -= OnEntityColliderDestroyed;

            ExitEntity(_collisionHandler);
        }


        //Entity in the Trigger meets all data conditions for this interactable
        private void OnValidEntityEnteredTrigger(Entity _enteredEntity)
        {
            //For gravity wells - start immediately
            if (m_eInteractionType == InteractionType.Trigger)
            {
                bool playerCountSatisfied = true;
                if (bOnlyPlayerInteractionAllowed && m_bRequiresAllActivePlayers)
                {
                    // Counts every tracked entity, valid or not, against the game's total player
                    // count.
                    playerCountSatisfied =
                        m_hashEntitiesInTrigger.Count == GameState.GameStateManager.iTotalPlayerCount;
                }

                // The start still passes through TryStartInteraction, so bInteractionAllowed and a
                // running state machine can block it.
                if (bInteractionAvailable() && playerCountSatisfied)
                {
                    TryStartInteraction(_enteredEntity);
                }
            }
            else //For all other interactables - trigger not active unless player interacts with it. 
            {
                // Other types only register with the player's interaction component and turn the
                // highlight on, so a player must press interact. Valid entities that are not
                // players get no reaction here.
                if (_enteredEntity.CompareTag("Player") && bInteractionAllowed)
                {
                    _enteredEntity.SubComponent<EntityInteractionComponent>().RegisterInteractable(this);

                    if (m_highlightEffect != null)
                    {
                        m_highlightEffect.highlighted = true;
                    }
                }
            }
        }

        //Entity entered the trigger, but it does not meet all data conditions for this interactable.
        private void OnInvalidEntityEnteredTrigger(Entity _enteredEntity)
        {
            //For gravity wells - stop charging (dont start interact)
            if (m_eInteractionType == InteractionType.Trigger)
            {
                // With ignore-invalid off, an invalid entity entering stops any charge in
                // progress.
                if (!m_bIgnoreInvalidEntities)
                {
                    TryInterruptInteractionCharge();
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent(out EntityCollisionHandler entityCollisionHandler))
            {
                ExitEntity(entityCollisionHandler);
            }
        }

        /// <summary>
        /// Exit handling depends on whether the entity was in the valid set at the moment it left.
        /// </summary>
        private void ExitEntity(EntityCollisionHandler entityCollisionHandler)
        {
            if (bWasEntityValid(entityCollisionHandler.Entity))
            {
                OnValidEntityExitedTrigger(entityCollisionHandler.Entity);
            }
            else
            {
                OnInvalidEntityExitedTrigger(entityCollisionHandler.Entity);
            }
        }

        /// <summary>
        /// Untracks and unsubscribes the entity, and returns true only if it was also valid. A null
        /// or untracked entity returns false with nothing changed.
        /// </summary>
        private bool bWasEntityValid(Entity _entity)
        {
            if (_entity == null || !m_hashEntitiesInTrigger.Contains(_entity))
            {
                return false;
            }

            //Remove from tracking internal list
            m_hashEntitiesInTrigger.Remove(_entity);

            //Cleanup listeners
            _entity.SubComponent<EntityCollisionHandler>()
                .OnEntityColliderDestroyed -= OnEntityColliderDestroyed;

            //Is this entity valid?
            if (!m_hashValidEntitiesInTrigger.Contains(_entity))
            {
                return false;
            }

            //If this was a valid entity that left the trigger
            m_hashValidEntitiesInTrigger.Remove(_entity);

            return true;
        }

        //Entity that was valid left the interactable trigger. 
        private void OnValidEntityExitedTrigger(Entity _entity)
        {
            if (DEBUG)
            {
                Debug.Log("OnValidEntityExitedTrigger " + name + " " + _entity.name, this);
            }

            // Only DirectOnly interrupts the charge on any valid exit. Trigger types do it further
            // down, once no valid entity remains or the player count no longer matches.
            if (m_eInteractionType == InteractionType.DirectOnly)
            {
                TryInterruptInteractionCharge();
            }

            //During shop state and Inventory screen there's no ui 
            if (_entity.CompareTag("Player"))
            {
                _entity.SubComponent<EntityInteractionComponent>().UnregisterInteractable(this);
            }

            bool playerCountUnsatisfied = false;
            if (bOnlyPlayerInteractionAllowed && m_bRequiresAllActivePlayers)
            {
                playerCountUnsatisfied =
                    m_hashEntitiesInTrigger.Count != GameState.GameStateManager.iTotalPlayerCount;
            }

            // Example: a Trigger type requiring all players, 2 of 2 inside, and one leaves. The
            // tracked count of 1 differs from 2, so it interrupts and deactivates even though a
            // valid entity remains.
            if (m_hashValidEntitiesInTrigger.Count == 0 | playerCountUnsatisfied)
            {
                if (m_eInteractionType == InteractionType.Trigger)
                {
                    TryInterruptInteractionCharge();

                    //Only stop the interactble if it has been started - for gravity wels, single interactable are started on enter
                    if (m_bInteractableActive && !m_bDisabled)
                    {
                        m_interactableStateMachine.DeactivateInteractable();
                    }
                }

                //During shop state and Inventory screen there's no ui 
                if (m_highlightEffect != null)
                {
                    m_highlightEffect.highlighted = false;
                }
            }
        }

        //Entity who is not valid (does not meet all data conditions) left the Trigger. 
        private void OnInvalidEntityExitedTrigger(Entity _entity)
        {
            // When invalid entities block a Trigger type, an invalid one leaving may unblock it,
            // so a guarded start is attempted. For example, a lone remaining valid player now
            // satisfies bInteractionAllowed.
            if ((m_eInteractionType == InteractionType.Trigger && !m_bIgnoreInvalidEntities))
            {
                if (DEBUG)
                {
                    Debug.Log("OnInvalidEntityExitedTrigger " + name + " " + _entity.name, this);
                }

                TryStartInteraction(_entity);
            }
        }

        #endregion // Trigger

        #region Life Cycle

        /// <summary>
        /// Unsubscribe from all remote interactables and clean up. 
        /// </summary>
        private void OnDestroy()
        {
            // Remote subscriptions and line of sight are removed first, then the collider and
            // tracked entities. The state machine is disposed and nulled last, which the null
            // check in TryStartInteraction and the map marker properties handle.
            TryUnsubscribeFromRemoteInteractables();

            IUnregisterLineOfSightObject();

            int iDisabledLayer = 41;
            gameObject.CustomEnableCollider(false, ref iDisabledLayer);
            ClearEntitiesInTrigger();

            m_interactableStateMachine.Dispose();
            m_interactableStateMachine = null;
        }

        /// <summary>
        /// Unregisters this interactable from every valid entity that has an interaction component,
        /// then empties both sets. Invalid entities were never registered, so they need no
        /// unregistering.
        /// </summary>
        private void ClearEntitiesInTrigger()
        {
            foreach (Entity entity in m_hashValidEntitiesInTrigger)
            {
                if (entity == null)
                {
                    continue;
                }

                if (entity.bTryGetSubComponent(out EntityInteractionComponent entityInteractionComponent))
                {
                    entityInteractionComponent.UnregisterInteractable(this);
                }
            }

            m_hashValidEntitiesInTrigger.Clear();
            m_hashEntitiesInTrigger.Clear();
        }

        public void SetActivationPrompt(LocalizedString _prompt)
        {
            // Builds a new LocalizedString from the passed table and entry references instead of
            // holding the passed instance.
            m_localizedActivationPrompt = new LocalizedString(_prompt.TableReference, _prompt.TableEntryReference);
        }

        /// <summary>
        /// Its shown state follows the collider: set at initialization and when activating or
        /// deactivating the collider.
        /// </summary>
        [SerializeField]
        private InteractableIndicator m_indicator;

        #region Indicator

        /// <summary>
        /// Detaches the old indicator before attaching the new one. Passing the current indicator
        /// does nothing, and null just detaches.
        /// </summary>
        public void SetInteractableIndicator(InteractableIndicator _indicator)
        {
            if (m_indicator == _indicator)
            {
                return;
            }

            if (m_indicator != null)
            {
                m_indicator.SetInteractable(null);
            }

            m_indicator = _indicator;
            if (m_indicator != null)
            {
                m_indicator.SetInteractable(this);

                // The same layer comparison as in InitializeOnce decides whether the new indicator
                // starts shown.
                m_indicator.SetTargetActiveState(gameObject.layer == m_iCachedLayer);
            }
        }

        #endregion

        //Helper method when a component contains an array of colliders - such as multi collider gun components
        public static bool bTryGetInteractionComponentFromCollider(Collider _collider,
            out EntityInteractionComponent o_interactionComponent)
        {
            // Fails for colliders without an entity collision handler, for non-player entities and
            // for defeated players. Otherwise it returns whether the entity has an interaction
            // component.
            o_interactionComponent = null;

            if (!_collider.TryGetComponent(out EntityCollisionHandler eCollider) ||
                !eCollider.Entity.bIsPlayerEntity)
            {
                return false;
            }

            //since the hit colliders can be outdated - so cancel if it was a dead enemy that the ray collided with
            if (eCollider.Entity.bDefeated)
            {
                return false;
            }

            return eCollider.Entity.bTryGetSubComponent(out o_interactionComponent);
        }

        #endregion // Life Cycle
        
        #region IMapMarker
        
        public GameObject goOwner => gameObject;

        public MapMarkerType eMapMarkerType
        {
            get
            {
                // The active marker shows while any state other than deactivation is current. The
                // inactive marker shows when no state is current or the deactivation state is.
                if (m_interactableStateMachine.CurrentState != null &&
                    m_interactableStateMachine.CurrentState != m_interactableStateMachine.DeactivationState)
                {
                    return eActiveMapMarker;
                }

                return eInactiveMapMarker;
            }
        }

        /// <summary>
        /// Returns None once OnDestroy has nulled the state machine; otherwise the activation
        /// state's marker.
        /// </summary>
        public MapMarkerType eActiveMapMarker =>
            m_interactableStateMachine == null
                ? MapMarkerType.None
                : m_interactableStateMachine.ActivationState.MapMarkerType;

        public MapMarkerType eInactiveMapMarker =>
            m_interactableStateMachine == null
                ? MapMarkerType.None
                : m_interactableStateMachine.DeactivationState.MapMarkerType;

        #endregion

        #region ILineOfSightObject

        public ILineOfSightObject.LineOfSightObjectType ILineOfSightObjectType =>
            ILineOfSightObject.LineOfSightObjectType.None;

        //Do not expose to inspector. this should only be used by raycaster.
        public Action<ILineOfSightObject, bool> OnLineOfSightVisibilityChanged { get; set; }
        public GameObject IGetParentGameObject() => gameObject;
        public GameObject IGetColliderGameObject() => gameObject;
        public Transform IGetLineOfSightReferencePoint() => transform;

        /// <summary>
        /// Registers now if the manager exists. Otherwise it waits for OnInstanceCreated and
        /// retries. The leading unsubscribe keeps the handler from being added twice.
        /// </summary>
        public void IRegisterLineOfSightObject()
        {
            LineOfSightManager.OnInstanceCreated -= IRegisterLineOfSightObject;
            if (LineOfSightManager.Instance != null)
            {
                LineOfSightManager.Instance.RegisterLineOfSightObject(this);
            }
            else
            {
                LineOfSightManager.OnInstanceCreated += IRegisterLineOfSightObject;
            }
        }

        /// <summary>
        /// Nothing happens when no manager exists; a pending OnInstanceCreated subscription is
        /// removed separately in OnDisable.
        /// </summary>
        public void IUnregisterLineOfSightObject()
        {
            if (LineOfSightManager.Instance != null)
            {
                LineOfSightManager.Instance.UnregisterLineOfSightObject(this);
            }
        }

        private void InitializeAPI()
        {
        }

        public void IOnScreenStateChanged(bool _bIsOnScreen)
        {
        }

        public void IEnableVisuals(bool _bEnable)
        {
        }

        public void IOnPlayerLineOfSightStateChanged(bool _bInLineOfSight)
        {
        }

        #endregion
        
        #region IWaitForInitialize
        
        /// <summary>
        /// Handlers are called once by Initialize and then cleared.
        /// </summary>
        public event IWaitForInitialize.InitializationFunction OnWaitForInitializeDone;

        /// <summary>
        /// Counts as initialized once the game events are set up; ResetInteractable clears this
        /// until TryInitStateMachine runs again.
        /// </summary>
        public bool bInitialized => m_bInitializedGameEvents;
        public GameObject goMilestoneEnabledObject => gameObject;
        
        #endregion

        #region serialized structures
        
        //Interaction availability - When is this interactable available to be interacted with.
        public enum InteractionAvailability
        {
            Always,
            WhileActive,
            WhileInactive,
            Never,
        }

        /// <summary>
        /// Pairs a renderer with whether SetHighlightData should include it as a highlight target.
        /// </summary>
        [System.Serializable]
        public class MeshRendererVfxData
        {
            [SerializeField]
            private MeshRenderer m_meshRenderer;

            public bool bEnableHighlight => m_enableHighlight;
            public MeshRenderer MeshRenderer => m_meshRenderer;

            [SerializeField]
            private bool m_enableHighlight = true;

            /// <summary>
            /// Instances built in code always start with highlight enabled.
            /// </summary>
            public MeshRendererVfxData(MeshRenderer _meshRenderer)
            {
                m_enableHighlight = true;
                m_meshRenderer = _meshRenderer;
            }
        }


        //Interactable input duration - the time required charging
        public enum InputDuration
        {
            Short,
            Medium,
            Long,
            Custom
        }

        //Interactable interactable types - remote only interactables are missing an interactable collider.
        public enum InteractionType
        {
            DirectOnly,
            /// <summary>
            /// RemoteOnly interactables get no generated collider, so only their remote sources can
            /// start them.
            /// </summary>
            RemoteOnly,
            Trigger,
            DirectAndRemote,
            /// <summary>
            /// EffectBased always reports interaction as not allowed, so trigger and input starts
            /// are refused.
            /// </summary>
            EffectBased
        }

        private enum InteractionCondition
        {
            /// <summary>
            /// None is the default. It maps to the DontApply condition, the same as
            /// DenyInteraction.
            /// </summary>
            None,
            AllowInteraction,
            DenyInteraction
        }

        #endregion
    }
}
