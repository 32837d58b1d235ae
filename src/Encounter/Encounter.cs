/*
 * Runs an encounter through Inactive, Active and Completed, polling its conditions every
 * LateUpdate once initialization has run, either from the core scene initializer callback or from
 * SetSeedData. When the start conditions pass, it builds the optional ability handler, forces
 * combat if configured, switches state, plays a sound, fires the start game events, blocks
 * teleporting for combat encounters, starts the behaviour tree and broadcasts an
 * EncounterStartedEvent. Completion needs both the data conditions and the runtime entity
 * conditions, and it undoes those steps in mirrored order. Each state change notifies subscribers
 * and the map marker system, and may interrupt or start the encounter ability.
 */
using LB_ObjectPooling.Unity;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Audio;
using ELLEDEX.Encounter.DataConditions;
using ELLEDEX.Entities;
using static ELLEDEX.Entities.EntityDataEnums;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.EntityAbilities.Trajectory;
using ELLEDEX.GenericGameEvents;
using ELLEDEX.GameConstants;
using ELLEDEX.LoadingScreenSystem;
using ELLEDEX.World;
using ELLEDEX.Entities.PossessionSystem;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static ELLEDEX.Entities.SubComponents.EntityAbilityHandler;

namespace ELLEDEX.Encounter
{
    /// <summary>
    /// Tracks the state of an encounter based on its start and completion conditions and activates the related events.
    /// </summary>
    public class Encounter : SerializedMonoBehaviour, IMapMarker
    {
        /// <summary>
        /// Only Combat and Secret change behaviour in this class: Combat enables forced combat and
        /// teleport blocking, and Secret can hide the map marker.
        /// </summary>
        public enum EncounterType
        {
            Generic,
            Combat,
            Puzzle,
            Secret,
            Dialogue,
        }

        public enum CombatEncounterSubType
        {
            Regular,
            Challenge,
        }

        /// <summary>
        /// The state only moves forward here: Initialize sets Inactive, passing start conditions
        /// set Active, and FinishEncounter sets Completed, after which LateUpdate stops polling.
        /// </summary>
        public enum EncounterState
        {
            Inactive,
            Active,
            Completed,
        }
        #region Encounter Variables
        [SerializeField]
        private EncounterType m_eEncounterType = default;
        [SerializeField]
        private CombatEncounterSubType m_eCombatEncounterSubType = default;
        /// <summary>
        /// Has effect only when the encounter type is Combat, checked in TryForceCombatState.
        /// </summary>
        [SerializeField]
        private bool m_bForceCombatDuringEncounter = default;
        /// <summary>
        /// True while this encounter holds the player in forced combat, so FinishEncounter and
        /// OnDestroy know to release it.
        /// </summary>
        private bool m_bForcingPlayerCombat = default;

        [Title("Start & End Conditions")]
        [SerializeField]
        private EncounterDataConditionList m_startEncounterCondition = new EncounterDataConditionList();
        [SerializeField]
        private List<GenericGameEventBase> m_liEncounterStartEvents = new List<GenericGameEventBase>();

        [SerializeField]
        private EncounterBehaviour m_encounterBehaviour = new EncounterBehaviour();

        [SerializeField]
        private EncounterDataConditionList m_completionEncounterCondition = new EncounterDataConditionList();
        /// <summary>
        /// Must report met alongside the completion data conditions before the encounter can
        /// finish; OnEntityBecameCompanion feeds it.
        /// </summary>
        [SerializeField]
        private EncounterRuntimeEntityConditionList m_runtimeEntityCompletionConditions = new EncounterRuntimeEntityConditionList();
        [SerializeField]
        private List<GenericGameEventBase> m_liEncounterCompletionEvents = new List<GenericGameEventBase>();

        [Title("Start Event Ability")]
        [SerializeField]
        private bool m_bHasAbilityHandler = default;
        [SerializeField]
        private AbilityBase m_abilityToCast = default;
        [SerializeField]
        private Transform m_tSelfTransform = default;
        [SerializeField]
        private Transform m_tTargetTransform = default;
        [SerializeField]
        private EntityDataEnums.Affiliation m_encounterAffiliation = default;
        /// <summary>
        /// Only Active or Completed can trigger a cast, because only those transitions pass through
        /// UpdateEncounterState; Initialize sets Inactive directly.
        /// </summary>
        [SerializeField]
        private EncounterState m_eStateToInvokeAbility = default;
        [DebugWatch]
        private EncounterAbilityHandler m_abilityHandler = default;

        #endregion
        /// <summary>
        /// Gets the type of the encounter.
        /// </summary>
        public EncounterType eEncounterType => m_eEncounterType;
        /// <summary>
        /// If <see cref="EncounterType"/> is <see cref="EncounterType.Combat"/>, returns the sub type
        /// </summary>
        public CombatEncounterSubType eCombatEncounterSubType => m_eCombatEncounterSubType;
        [Watch]
        public EncounterState eEncounterState { get; private set; }
        /// <summary>
        /// Gets the <see cref="ELLEDEX.Entities.EntityDataEnums.Affiliation"/> of entites that will be activated with abilities / used on this encounter.
        /// </summary>
        public EntityDataEnums.Affiliation EncounterAffiliation => m_encounterAffiliation;

        public event Action<Encounter> OnEncounterStateChanged = default;

        public GameObject goOwner => gameObject;
        /// <summary>
        /// Marker last registered with the map system; None means not yet registered, which lets
        /// UpdateEncounterState register the first non-None marker.
        /// </summary>
        private MapMarkerType eLastMapMarker = MapMarkerType.None;
        [SerializeField]
        private MapMarkerType m_eInactiveMapMarker = default;
        [SerializeField]
        private MapMarkerType m_eActiveMapMarker = default;
        [SerializeField]
        private MapMarkerType m_eCompletedMapMarker = default;
        public MapMarkerType eMapMarkerType => eGetMapMarker();

        /// <summary>
        /// Completed and any other value fall through to the completed marker.
        /// </summary>
        private MapMarkerType eGetMapMarker()
        {
            switch (eEncounterState)
            {
                case EncounterState.Inactive:
                    return m_eInactiveMapMarker;
                case EncounterState.Active:
                    return m_eActiveMapMarker;
                default:
                    return m_eCompletedMapMarker;
            }
        }

        [SerializeField]
        private Audio.AudioClipData m_encounterStartClipData = default;
        [SerializeField]
        private Audio.AudioClipData m_encounterCompleteClipData = default;

        [SerializeField]
        private AudioClip m_encounterStartClip = default;
        [SerializeField]
        private AudioClip m_encounterCompleteClip = default;

        /// <summary>
        /// Set by DisableInitialization so the scene-init callback does nothing and SetSeedData
        /// becomes the path that initializes.
        /// </summary>
        private bool m_bDisableEncounterInit = default;
        /// <summary>
        /// Stays null until SetSeedData, and while null InitEvents skips the game events.
        /// </summary>
        private GameConstants.RandomSeedData EncounterSeedData = default;

        /// <summary>
        /// Copies the serialized raw clips into the clip data objects that are played at start and
        /// completion.
        /// </summary>
        private void CopyAudioClipToAudioData()
        {
            m_encounterStartClipData.m_audioClip = m_encounterStartClip;
            m_encounterCompleteClipData.m_audioClip = m_encounterCompleteClip;
        }

        /// <summary>
        /// Initialization waits until CoreSceneInitializer reports that it has initialized.
        /// </summary>
        private void Start() => OrderedInitializer<CoreSceneInitializer>.AddInitializedListener(TryInitialize);
        public void DisableInitialization() => m_bDisableEncounterInit = true;
        /// <summary>
        /// Stores the seed before Initialize so InitEvents can pass it to every start and
        /// completion event; it runs regardless of m_bDisableEncounterInit.
        /// </summary>
        public void SetSeedData(GameConstants.RandomSeedData _seedData)
        {
            EncounterSeedData = _seedData;
            DebugWriter.AddDebugLine($"SEED-ENCOUNTER: Initializing game events of encounter {gameObject.name} with seed {EncounterSeedData.iSeed}/{EncounterSeedData.strSeedVisual}");

            Initialize();
        }

        private void TryInitialize()
        {
            if (m_bDisableEncounterInit)
                return;

            Initialize();
        }

        private void Initialize()
        {
            // Reset without UpdateEncounterState, so no listeners, marker update or ability run
            // for this state.
            eEncounterState = EncounterState.Inactive;
            InitConditions();
            InitEvents();
            ActivateMapMarker();
        }

        private void ActivateMapMarker()
        {
            // With no marker for the current state nothing is registered; UpdateEncounterState
            // registers later when a state with a marker is reached.
            if (eGetMapMarker() == MapMarkerType.None) return;

            eLastMapMarker = eGetMapMarker();
            MapMarkerConstants.s_MapMarkerObjectInitialized?.Invoke(this, false);
        }

        /// <summary>
        /// Releases forced combat, frees conditions and the ability handler, and drops the teleport
        /// blocker if destroyed mid-combat; the null-conditional skips removal when no possession
        /// manager exists.
        /// </summary>
        private void OnDestroy()
        {
            if (m_bForcingPlayerCombat)
                TryForceCombatState(false);

            m_runtimeEntityCompletionConditions.Dispose();
            m_startEncounterCondition.Dispose();
            m_completionEncounterCondition.Dispose();
            DisposeAbilityHandler();

            if (eEncounterState == EncounterState.Active && m_eEncounterType == EncounterType.Combat)
                MonoBehaviourSingleton<EntityPossessionManager>.Instance?.RemoveTeleportBlocker(this);
        }

        private void InitConditions()
        {
            m_startEncounterCondition.InitializeConditions(this);
            m_completionEncounterCondition.InitializeConditions(this);
            m_runtimeEntityCompletionConditions.Initialize(this);
        }

        private void InitEvents()
        {
            if (EncounterSeedData == null)
                return;

            for (int i = 0; i < m_liEncounterStartEvents.Count; i++)
                m_liEncounterStartEvents[i].Initialize(gameObject, EncounterSeedData);
            
            for (int i = 0; i < m_liEncounterCompletionEvents.Count; i++)
                m_liEncounterCompletionEvents[i].Initialize(gameObject, EncounterSeedData);
        }

        /// <summary>
        /// The ability handler ticks even after completion so a cast started on completion plays
        /// out. While the loading screen is visible an Active encounter is not checked for
        /// completion, but an Inactive one can still start.
        /// </summary>
        private void LateUpdate()
        {
            m_abilityHandler?.OnUpdate(Time.deltaTime);

            if (eEncounterState == EncounterState.Completed)
                return;
            if (LoadingScreen.bLoadingScreenVisible && eEncounterState == EncounterState.Active)
                return;

            TryUpdateEncounterState();
        }

        private void TryUpdateEncounterState()
        {
            if (eEncounterState == EncounterState.Inactive)                
            {
                // Conditions advance their timers before they are evaluated this frame.
                m_startEncounterCondition.OnUpdate(Time.deltaTime, this);

                if (m_startEncounterCondition.bUpdateConditionStates(this))
                {
                    // The handler must exist before UpdateEncounterState, which may interrupt or
                    // start its ability, and combat is forced before state listeners run.
                    TryCreateAbilityHandler();
                    TryForceCombatState(true);
                    UpdateEncounterState(EncounterState.Active);

                    if (MonoBehaviourSingleton<GameplaySFXHelper>.Instance != null)
                    {
                        MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(m_encounterStartClipData, null, this);
                    }

                    ActivateGameEvents(m_liEncounterStartEvents);

                    if (m_eEncounterType == EncounterType.Combat)
                        MonoBehaviourSingleton<EntityPossessionManager>.Instance.AddTeleportBlocker(this);
                    TryStartEncounterBehaviour();
                    TriggerEncounterEvent(new EncounterStartedEvent(this));
                }
            }
            else if (eEncounterState == EncounterState.Active)                
            {  
                m_completionEncounterCondition.OnUpdate(Time.deltaTime, this);

                // Short-circuit: runtime entity conditions are only checked once the data
                // conditions pass.
                if (m_completionEncounterCondition.bUpdateConditionStates(this) && m_runtimeEntityCompletionConditions.bConditionsMet())
                {
                    FinishEncounter();

                    if (MonoBehaviourSingleton<GameplaySFXHelper>.Instance != null)
                    {
                        MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(m_encounterCompleteClipData, null, this);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the encounter is Combat with forcing enabled; if no EntityManager
        /// exists it returns before setting m_bForcingPlayerCombat, so nothing is released later.
        /// </summary>
        private void TryForceCombatState(bool _bCombatState)
        {
            if (m_eEncounterType == EncounterType.Combat)
            {
                if (m_bForceCombatDuringEncounter)
                {
                    if (MonoBehaviourSingleton<EntityManager>.Instance == null)
                        return;

                    m_bForcingPlayerCombat = _bCombatState;
                    MonoBehaviourSingleton<EntityManager>.Instance.ForcePlayerCombatState(_bCombatState);
                }
            }
        }

        private void TryStartEncounterBehaviour() => m_encounterBehaviour.StartBehaviour();

        private void TryStopEncounterBehaviour() => m_encounterBehaviour.StopBehaviour();

        /// <summary>
        /// Logs, stores the new state and notifies subscribers, then updates the map marker and
        /// finally interrupts any running cast before possibly starting the ability for this state.
        /// </summary>
        private void UpdateEncounterState(EncounterState _eNewEncounterState)
        {
            DebugHelper.Log($"Encounter state of {name} changed from {eEncounterState} to {_eNewEncounterState}", LogPrefix.Encounter);
            eEncounterState = _eNewEncounterState;
            OnEncounterStateChanged?.Invoke(this);

            MapMarkerType eNewMapMarker = eGetMapMarker();
            // Example: inactive marker None, active marker set; on Active the marker is registered
            // once, eLastMapMarker becomes the active marker, and later states only send updates.
            if (eLastMapMarker == MapMarkerType.None && eNewMapMarker != MapMarkerType.None)
            {
                // A hidden secret encounter skips the marker registration and update, but not the
                // ability steps.
                if (m_eEncounterType == EncounterType.Secret && !MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.MapMarkerConstants.SecretMapMarkerActive)
                {
                    TryInterruptAbilityHandler();
                    TryInvokeEncounterAbility();
                    return;
                }

                MapMarkerConstants.s_MapMarkerObjectInitialized?.Invoke(this, false);
                eLastMapMarker = eNewMapMarker;
            }

            MapMarkerConstants.s_MapMarkerObjectUpdated?.Invoke(this);

            // Interrupting first ends a cast from the previous state before a new one may start.
            TryInterruptAbilityHandler();
            TryInvokeEncounterAbility();
        }

        /// <summary>
        /// Creates an ability handler if <c>m_bHasAbilityHandler</c> is set to true.
        /// </summary>
        private void TryCreateAbilityHandler()
        {
            if (m_bHasAbilityHandler)
            {
                m_abilityHandler = new EncounterAbilityHandler(this);
                m_abilityHandler.SetAbilityAndTimings(m_abilityToCast);
                m_abilityHandler.SetSelfTransform(m_tSelfTransform);
                m_abilityHandler.SetTargetTransform(m_tTargetTransform);
            }
        }

        /// <summary>
        /// Invoke encounter ability if <c>EncounterState</c> is same as the serialized state where the ability should invoke.
        /// </summary>
        private void TryInvokeEncounterAbility()
        {
            if (m_bHasAbilityHandler && eEncounterState == m_eStateToInvokeAbility)
                m_abilityHandler.StartStateMachine();
        }

        private void TryInterruptAbilityHandler()
        {
            if (m_bHasAbilityHandler && m_abilityHandler.bInCastSequence)
                m_abilityHandler.IInterruptAbility(FinishUsingAbilityMode.FinishedAbility);
        }

        private void DisposeAbilityHandler()
        {
            if(m_abilityHandler != null)
            {
                m_abilityHandler.Dispose();
                m_abilityHandler = null;
            }
        }

        /// <summary>
        /// State switches first so subscribers, markers and any completion ability see Completed
        /// before combat release, completion events and the behaviour stop.
        /// </summary>
        private void FinishEncounter()
        {
            UpdateEncounterState(EncounterState.Completed);

            if (m_bForcingPlayerCombat)
                TryForceCombatState(false);

            ActivateGameEvents(m_liEncounterCompletionEvents);

            // Matches the blocker added when a Combat encounter became Active.
            if (m_eEncounterType == EncounterType.Combat)
                MonoBehaviourSingleton<EntityPossessionManager>.Instance.RemoveTeleportBlocker(this);

            TryStopEncounterBehaviour();
            TriggerEncounterEvent(new EncounterCompletedEvent(this, true));
            // Runtime entity conditions are disposed here and again in OnDestroy, so their Dispose
            // runs twice. The ability handler lives on until OnDestroy, so an ability invoked on
            // completion still runs.
            m_runtimeEntityCompletionConditions.Dispose();
        }

        private void ActivateGameEvents(List<GenericGameEventBase> _liGameEvents)
        {
            // Each event gets this encounter's GameObject as both arguments.
            for (int i = 0; i < _liGameEvents.Count; i++)
                _liGameEvents[i].OnActivation(gameObject, gameObject);            
        }

        /// <summary>
        /// Broadcasts through the singleton event manager for EncounterEvent.
        /// </summary>
        private void TriggerEncounterEvent(EncounterEvent _event) => MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance.TriggerEvent(_event);

        /// <summary>
        /// Forwarded so runtime entity conditions can track entities that turn into companions.
        /// </summary>
        public void OnEntityBecameCompanion(Entity _entity) => m_runtimeEntityCompletionConditions.OnEntityBecameCompanion(_entity);
    }
}
