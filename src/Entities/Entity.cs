/*
 * Runs one game entity as a hub over its sub-components: each lifecycle step is passed to them in
 * a fixed order, and this class keeps the shared state they read, such as sleep mode, possession,
 * defeat and destroy flags, time scale, airborne and immaterial flags, and per-player targeting.
 * Initialize builds a runtime data sheet instance, notifies the sub-components, applies innate
 * effect groups and keywords, then sets the sleep state and registers for line of sight. Waking an
 * unpossessed entity asks the possession manager to attach an AI controller. Each frame, OnUpdate
 * runs the controller and then the sub-components with the entity's own scaled delta time. A
 * defeat either applies a defeated effect group or leads to DestroyEntity, which defers teardown
 * and then recycles the object through EntityManager (player entities are destroyed) once no
 * destroy dependencies remain.
 */
using LB_ObjectPooling;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.Extensions;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Audio;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.EntityAbilities.Trajectory;
using ELLEDEX.Entities.EntityMovement;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using static ELLEDEX.Entities.SubComponents.Damage;
using ELLEDEX.Entities.Visuals;
using ELLEDEX.EntityAbilities;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;
using ELLEDEX.LineOfSight;
using ELLEDEX.Keywords;
using ELLEDEX.World;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX.AbilityArea;
using ELLEDEX.AI.Behaviors.Movement;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// Main entity component that owns the sub-component array and implements the targeting, line
    /// of sight, physics, map marker and pooling interfaces. [SelectionBase] makes the Unity scene
    /// view select this object when one of its children is clicked.
    /// </summary>
    [SelectionBase]
    public class Entity : EntityMainComponent<IEntitySubComponent>, IEntityTargetableCondition, ILineOfSightObject, IPhysicsEffectReceiver, IMapMarker, IObjectPoolable
    {
        #region Public properties

        /// <summary>
        /// Set by whichever of DefeatEntity or DestroyEntity runs first. DestroyEntity only fills
        /// it while it is null. DoDestroyGameObject disposes it and clears it.
        /// </summary>
        public EntityDestroyData CachedDestroyData { get; private set; }

        /// <summary>
        /// Becomes true only at the end of Initialize and false again in OnBeforeRecycle. It gates
        /// OnUpdate and the line of sight registration in OnEnable and OnDisable, because that
        /// registration reads DataSheetInstance.
        /// </summary>
        [DebugWatch] public bool bInitialized { get; private set; } = false;
        /// <summary>
        /// Holds the value of the last EnableRenderers call. IEnableVisuals compares against it so
        /// that it skips requests that would not change anything.
        /// </summary>
        [DebugWatch] public bool bRenderersVisible { get; private set; } = true;

        /// <summary>
        /// Changed only through SetSleepState. Each sub-component decides for itself whether it
        /// updates in a given mode, and the controller runs only while the mode is not Asleep.
        /// </summary>
        [DebugWatch] public EntitySleepMode eEntitySleepMode { get; private set; } = EntitySleepMode.NotAsleep;
        [DebugWatch] public bool bSleeping => eEntitySleepMode == EntitySleepMode.Asleep;

        /// <summary>
        /// True from FinishPossess until Unpossess. ClearEntityController on its own nulls the
        /// controllers but leaves this flag unchanged.
        /// </summary>
        [DebugWatch] public bool bIsPossessed { get; private set; } = false;
        /// <summary>
        /// Guards DefeatEntity against running twice. RestoreEntity and OnBeforeRecycle clear it.
        /// The destroy-after-ability coroutine checks it again before it destroys.
        /// </summary>
        [DebugWatch] public bool bDefeated { get; private set; } = false;
        /// <summary>
        /// Set at the start of DestroyEntity, before the deferred teardown, so the update loops and
        /// collision layer changes stop at once and later destroy calls return early.
        /// </summary>
        [DebugWatch] public bool bDestroyed { get; private set; }  = false;
        /// <summary>
        /// Multiplies Time.deltaTime in fDeltaTime, and 1 means normal speed. For example, a scale
        /// of 0.5 with a frame time of 0.02 gives sub-components 0.01.
        /// </summary>
        [DebugWatch] public float fTimeScale { get; private set; } = 1f;
        /// <summary>
        /// Time.time of the most recent defeat, or -1 if the entity has never been defeated.
        /// </summary>
        [DebugWatch] public float fLastTimeDefeated { get; private set; } = -1f;

        /// <summary>
        /// The controller that currently possesses the entity. At most one of
        /// PlayerEntityController and AIEntityController is non-null, because each Possess overload
        /// nulls the other.
        /// </summary>
        public EntityController EntityController { get; private set; }
        public PlayerEntityController PlayerEntityController { get; private set; }
        public AIEntityController AIEntityController { get; private set; }

        public float fDeltaTime => Time.deltaTime * fTimeScale;

        /// <summary>
        /// True only from a reflection until the next frame, when coroResetHasReflected clears it.
        /// </summary>
        public bool bHasReflected { get; private set; } = false;

        /// <summary>
        /// Targeting state per player. OnPlayerTargetingStateChanged writes player id 0 to P1 and
        /// id 1 to P2, and ignores any other id.
        /// </summary>
        internal PlayerTargetingData.TargetingState eTargetingStateP1 { get; private set; }
        internal PlayerTargetingData.TargetingState eTargetingStateP2 { get; private set; }

        /// <summary>
        /// True while either player targets this entity in any state other than None.
        /// </summary>
        internal bool bTargetedByAnyPlayer => eTargetingStateP1 != PlayerTargetingData.TargetingState.None ||
                                              eTargetingStateP2 != PlayerTargetingData.TargetingState.None;

        /// <summary>
        /// True while either player holds a soft or a hard lock on this entity.
        /// </summary>
        internal bool bVisiblyLockedByAnyPlayer => eTargetingStateP1 == PlayerTargetingData.TargetingState.SoftLock || 
                                                   eTargetingStateP2 == PlayerTargetingData.TargetingState.SoftLock ||
                                                   eTargetingStateP1 == PlayerTargetingData.TargetingState.HardLock ||
                                                   eTargetingStateP2 == PlayerTargetingData.TargetingState.HardLock;

        internal bool bHardLockedByAnyPlayer => eTargetingStateP1 == PlayerTargetingData.TargetingState.HardLock ||
                                                eTargetingStateP2 == PlayerTargetingData.TargetingState.HardLock;

        #endregion

        /// <summary>
        /// Static event raised each time the entity comes into a player's line of sight in the
        /// dungeon state, if its data sheet has an encounter stat asset. ClearStatics unsubscribes
        /// every listener.
        /// </summary>
        public static event EntityEncounteredInDungeonEvent OnEntityEncounteredInDungeon;
        public delegate void EntityEncounteredInDungeonEvent(EntityDataSheet _dataSheet);

        /// <summary>
        /// Static callback invoked whenever any entity reflects a projectile or trajectory object.
        /// ClearStatics clears it.
        /// </summary>
        public static Action s_EntityHasReflectedEvent;

        public EntityDataSheet DataSheet => p_dataSheet;
        public EntityConstants EntityConstants => m_entityConstants;

        /// <summary>
        /// Runtime copy built from the data sheet in Initialize. SetEntityDataSheetInstance
        /// replaces it with another sheet's instance, and RevertEntityToOriginal puts the first one
        /// back.
        /// </summary>
        [DebugWatch] public EntityDataSheetInstance DataSheetInstance { get; private set; }
        /// <summary>
        /// Holds the original runtime instance while another data sheet is in use, and is null at
        /// all other times.
        /// </summary>
        public EntityDataSheetInstance CachedEntityDataSheetInstance => m_cachedEntityDataSheetInstance;

        /// <summary>
        /// When false, OnUpdate and OnFixedUpdate return at once. Initialize and FinishPossess set
        /// it back to true.
        /// </summary>
        [DebugWatch] private bool m_bSceneOfEntityLoaded = true;
        public EntityCursor EntityCursor { get; internal set; }

        public EntityCharacterController CharacterController { get; private set; }
        public int iPlayerId => m_iPlayerId;

        /// <summary>
        /// Sequential number given in Awake from the static counter, and -1 before that. Awake runs
        /// once per object, so a pooled entity keeps its ID across reuses. ClearStatics makes
        /// numbering restart at 0.
        /// </summary>
        public int iID { get; private set; } = -1;
        /// <summary>
        /// Read live from the collision handler's object, so it reflects the layer most recently
        /// set through SetCollisionLayer.
        /// </summary>
        public int iLayer => m_collisionHandler.gameObject.layer;

        private static int s_iEntities = 0;

        public Transform tKeywordListAnchor { get; private set; }

        /// <summary>
        /// Falls back to the entity's own transform when there is no visual component.
        /// </summary>
        public Transform tUseAbilityVfxAnchor => m_visualComponent != null ? m_visualComponent.tUseAbilityVfxAnchor : transform;
        /// <summary>
        /// Collider center, which also serves as the ability target anchor and the line of sight
        /// reference point.
        /// </summary>
        public Transform tVisualCenterAnchor => m_collisionHandler.tColliderCenter;
        public Transform tAbilityTargetAnchor => tVisualCenterAnchor;

        /// <summary>
        /// Set through SetSeedData, which also notifies the sub-components.
        /// </summary>
        public RandomSeedData SeedData { get; private set; }

        #region State variables

        /// <summary>
        /// Derived from the airborne source set: true while at least one source is registered.
        /// </summary>
        [DebugWatch] public bool bIsAirborne { get; private set; } = false;
        [DebugWatch] public bool bIsImmaterial { get; private set; } = false;
        [DebugWatch] public bool bIncapacitated { get; private set; } = false;
        [DebugWatch] public bool bIsVulnerable { get; private set; } = false;

        #endregion

        public bool bIsPlayerEntity => m_bIsPlayerEntity;

        /// <summary>
        /// True for entities marked as player entities, and for any entity that a player controller
        /// currently possesses.
        /// </summary>
        public bool bIsPlayerEntityOrControlledByPlayer => bIsPlayerEntity | PlayerEntityController != null;

        public Transform tPhysicsTargetTransform => transform;
        /// <summary>
        /// Line of sight callback required by the interface. DisposeEvents clears it.
        /// </summary>
        public Action<ILineOfSightObject, bool> OnLineOfSightVisibilityChanged { get; set; }
        public ILineOfSightObject.LineOfSightObjectType ILineOfSightObjectType => ILineOfSightObject.LineOfSightObjectType.Entity;
        public GameObject goOwner => gameObject;

        /// <summary>
        /// Read from the static data sheet, not from the runtime instance.
        /// </summary>
        public MapMarkerType eMapMarkerType => DataSheet.MapMarkerType;


        #region Events

        /// <summary>
        /// Raised on every assignment through SetEntityTimeScale, which includes every frame of the
        /// revert lerp.
        /// </summary>
        public event EntityTimeScaleChangedEvent OnEntityTimeScaleChanged;
        public delegate void EntityTimeScaleChangedEvent(float _fTimeScale);

        /// <summary>
        /// Raised by SetEntityAffiliation and also after every runtime data sheet swap or revert.
        /// </summary>
        public event Action<Entity> OnEntityAffiliationChanged;

        public event Action<Projectile> OnEntityHitByProjectile;
        public event Action<TrajectoryObject> OnEntityHitByTrajectory;

        /// <summary>
        /// Raised only after all sub-components have handled the defeat, and before any
        /// self-destruction starts.
        /// </summary>
        public event DestroyEvent OnEntityDefeated;
        public delegate void DestroyEvent(EntityDestroyData _destroyData);

        public event Action<Vector3> OnEntityTeleported;
        public event EntityPossessionEvent OnPossessedStateChanged;
        public delegate void EntityPossessionEvent(bool _bPossessed);

        /// <summary>
        /// Raised after Initialize, on every sleep state change and when destruction completes, so
        /// that holders of this condition re-check bITargetableConditionFulfilled.
        /// </summary>
        public event Action IOnTargetableConditionStateChanged;

        public event Action OnEntityTeleportedByEffect;

        /// <summary>
        /// Unsubscribes from the pause menu event and drops every instance event listener. The ?.
        /// makes the removal do nothing when no event manager instance exists. The static events
        /// are cleared separately in ClearStatics.
        /// </summary>
        private void DisposeEvents()
        {
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance?.RemoveListener<PlayerTogglePauseMenuEvent>(OnToggledPauseMenu);
            OnPossessedStateChanged = null;

            OnEntityTimeScaleChanged = null;

            OnEntityDefeated = null;

            OnEntityAffiliationChanged = null;

            OnEntityHitByProjectile = null;
            OnEntityHitByTrajectory = null;

            OnEntityTeleported = null;

            IOnTargetableConditionStateChanged = null;

            OnLineOfSightVisibilityChanged = null;

            OnEntityTeleportedByEffect = null;
        }
        #endregion

        #region Unity Methods

        /// <summary>
        /// Resets static state shared by all entities: the ID counter, the static state of the
        /// listed helper classes, and the two static events.
        /// </summary>
        internal static void ClearStatics()
        {
            s_iEntities = 0;

            AbilityUsageData.ClearStatics();
            EntityEffectHandler.ClearStatics();
            EntityAbilityResource.ClearStatics();

            EntityVisuals.ClearStatics();

            EntityInteractionComponent.ClearStatics();

            OnEntityEncounteredInDungeon = null;
            s_EntityHasReflectedEvent = null;
        }

        /// <summary>
        /// Assigns the ID right after the base Awake. Initialize uses that ID to build the object
        /// name.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SetID();
        }

        private void SetID()
        {
            iID = s_iEntities;
            s_iEntities += 1; 
        }

        public void SetSceneOfEntityLoadedState(bool _bDependantSceneLoaded)
        {
            m_bSceneOfEntityLoaded = _bDependantSceneLoaded;
        }

        /// <summary>
        /// Re-registers with line of sight only after Initialize, because registration reads
        /// DataSheetInstance, which is not built before that.
        /// </summary>
        private void OnEnable()
        {
            if (bInitialized)
                IRegisterLineOfSightObject();
        }

        private void OnDisable()
        {
            if (bInitialized)
                IUnregisterLineOfSightObject();
        }

        /// <summary>
        /// Gives each sub-component a reference back to this entity so it can reach the shared
        /// state.
        /// </summary>
        protected override void SetMainComponentReferences()
        {
            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].SetMainComponent(this);
        }

        /// <summary>
        /// Unity delivers collision callbacks to this object, and they are forwarded to the
        /// collision handler for processing.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            m_collisionHandler.EntityOnCollisionEnter(collision);
        }

        private void OnCollisionExit(Collision collision)
        {
            m_collisionHandler.EntityOnCollisionExit(collision);
        }

        /// <summary>
        /// Passes the entity's own scaled fDeltaTime to the controller and sub-components, not the
        /// argument it receives. Nothing runs before Initialize, while the scene is unloaded, or
        /// after destruction starts.
        /// </summary>
        public void OnUpdate(float _fDeltaTime)
        {
            if (!bInitialized || !m_bSceneOfEntityLoaded || bDestroyed)
                return;

            // The controller is skipped while asleep. Sub-components decide per sleep mode on
            // their own in HandleSubComponentUpdates.
            if (EntityController != null && !bSleeping)
                EntityController.OnUpdate(fDeltaTime);

            HandleSubComponentUpdates(fDeltaTime);
        }

        /// <summary>
        /// Updates each enabled sub-component that allows the current sleep mode, then resets all
        /// inputs. Input set for this frame is therefore read by the update before it is cleared.
        /// </summary>
        private void HandleSubComponentUpdates(float _fDeltaTime)
        {
            if (bDestroyed)
                return;

            for (int i = 0; i < m_arSubComponents.Length; i++)
            {
                EntitySubComponent subComponent = m_arSubComponents[i];

                if (subComponent.enabled && subComponent.bCanUpdateSubComponentInSleepMode(eEntitySleepMode))
                    subComponent.OnUpdate(_fDeltaTime);
            }

            ResetAllInputs();
        }

        /// <summary>
        /// Unlike OnUpdate, this does not check bInitialized or the sleep mode, and it hands over
        /// the unscaled fixed delta. The controller's fixed update still runs after destruction.
        /// Only the sub-component loop stops.
        /// </summary>
        public void OnFixedUpdate(float _fFixedDelaTime)
        {
            if (!m_bSceneOfEntityLoaded)
                return;

            if (EntityController != null)
                EntityController.OnFixedUpdate(_fFixedDelaTime);

            HandleSubComponentFixedUpdates(_fFixedDelaTime);
        }

        private void HandleSubComponentFixedUpdates(float _fFixedDelaTime)
        {
            if (bDestroyed)
                return;

            for (int i = 0; i < m_arSubComponents.Length; i++)
            {
                if (m_arSubComponents[i].enabled)
                    m_arSubComponents[i].OnFixedUpdate(_fFixedDelaTime);
            }
        }

        /// <summary>
        /// Drops the runtime instance and all event listeners and removes the cursor. OnPoolCulled
        /// also calls it for inactive pooled objects.
        /// </summary>
        private void OnDestroy()
        {
            DataSheetInstance = null;
            DisposeEvents();

            if (EntityCursor != null)
                EntityCursor.DestroyCursor();
        }

        #endregion

        /// <summary>
        /// After the base setup, creates the destroy dependency set and caches the sub-components
        /// used most often. The entity also adds itself as a targetable condition, so targeting
        /// also checks that the queried entity is awake and not destroyed.
        /// </summary>
        protected override void InitSubComponents()
        {
            base.InitSubComponents();

            m_hashDestroyDependencies = new HashSet<IEntityDependency>();

            m_collisionHandler = SubComponent<EntityCollisionHandler>();

            if (bTryGetSubComponent(out EntityTargetable entityTargetable))
                entityTargetable.AddTargetableCondition(this);

            m_inputHandler = SubComponent<EntityInputHandler>();
            m_fxComponent = SubComponent<EntityFXComponent>();
            
            tKeywordListAnchor = SubComponent<EntityKeywordHandler>().tKeywordListAnchor;

            m_visualComponent = SubComponent<EntityVisualComponent>();
            CharacterController = SubComponent<EntityCharacterController>();
        }

        /// <summary>
        /// Stores the seed, logs it, then lets each sub-component react. Sub-components that need a
        /// seed should read it in OnEntitySeedDataSet, not earlier.
        /// </summary>
        public void SetSeedData(RandomSeedData _seedData)
        {
            SeedData = _seedData;

            DebugWriter.AddDebugLine($"SEED-ENTITY-DATA: Set the seed of entity {gameObject.name} from scene {gameObject.scene.name} to {SeedData.iSeed}/{SeedData.strSeedVisual}");

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnEntitySeedDataSet();
        }

        /// <summary>
        /// The order matters. The runtime instance must exist before sub-components run
        /// OnEntityInitialized. Innate effect groups and keywords are applied before
        /// OnAfterEntitySubComponentsInitialized. Sleep state and line of sight registration come
        /// after all sub-components are ready. bInitialized is set only at the end, followed by the
        /// targetable and global initialized events.
        /// </summary>
        public void Initialize(EntityDataSheet _dataSheet, EntityVisualData _visualDataInstanceOverride = null, EntitySleepMode _eEntitySleepMode = EntitySleepMode.NotAsleep)
        {
            p_dataSheet = _dataSheet;

            // The object name carries the ID and the sheet's debug name, for example "12_Entity_"
            // followed by that name.
            name = $"{iID}_Entity_{_dataSheet.strDebugName}";

            InstantiateDataSheet(_visualDataInstanceOverride);

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnEntityInitialized();

            ApplyInnateEffectGroups();
            ApplyInnateKeywords();

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnAfterEntitySubComponentsInitialized();

            SetSceneOfEntityLoadedState(true);
            // A mode other than Asleep here can trigger AI possession inside SetSleepState, if the
            // entity is not already possessed.
            SetSleepState(_eEntitySleepMode);
            IRegisterLineOfSightObject();

            bInitialized = true;

            IOnTargetableConditionStateChanged?.Invoke();

            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new EntityInitializedEvent(this));
        }

        /// <summary>
        /// Builds nothing when no data sheet is set. The optional visual data override replaces the
        /// sheet's visuals in the new instance.
        /// </summary>
        private void InstantiateDataSheet(EntityVisualData _visualDataInstanceOverride = null)
        {
            if (p_dataSheet != null)
                DataSheetInstance = new EntityDataSheetInstance(p_dataSheet, false, false, _visualDataInstanceOverride);
        }

        /// <summary>
        /// Adds each innate keyword from the runtime instance through the keyword handler. A null
        /// list is skipped.
        /// </summary>
        private void ApplyInnateKeywords()
        {
            if (DataSheetInstance.liInnateKeywords != null)
                for (int i = 0; i < DataSheetInstance.liInnateKeywords.Count; i++)
                    SubComponent<EntityKeywordHandler>().AddAndApplyKeyword(DataSheetInstance.liInnateKeywords[i], true);
        }

        /// <summary>
        /// Applies each innate effect group with this entity as both original owner and owner,
        /// marked innate and not contact. Entries with a positive delay are queued on the effect
        /// handler instead. A duration override of 0 is passed when the entry does not override its
        /// duration. Nothing happens without an effect handler.
        /// </summary>
        private void ApplyInnateEffectGroups()
        {
            if (DataSheetInstance.liInnateEffectGroupData != null)
            {
                if (!bTryGetSubComponent(out EntityEffectHandler effectHandler))
                    return;

                for (int i = 0; i < DataSheetInstance.liInnateEffectGroupData.Count; i++)
                {
                    EffectGroupData effectGroupData = DataSheetInstance.liInnateEffectGroupData[i];

                    if (effectGroupData.fApplicationDelay > 0f)
                    {
                        // effectGroupData is declared inside the loop, so each queued delegate
                        // captures its own entry and not the last one.
                        effectHandler.QueueDelayedEffectGroup(this, effectGroupData, 
                            delegate { effectHandler.TryApplyEffectGroup(effectGroupData.EffectGroup, this, this, null, true, false, effectGroupData.bOverrideDuration ? effectGroupData.fDurationOverride : 0,
                                effectGroupData.liChildEffectGroups, effectGroupData.bOverrideDurationType, effectGroupData.eDurationTypeOverride); });
                    }
                    else
                        effectHandler.TryApplyEffectGroup(effectGroupData.EffectGroup, this, this, null, true, false, effectGroupData.bOverrideDuration ? effectGroupData.fDurationOverride : 0, 
                            effectGroupData.liChildEffectGroups, effectGroupData.bOverrideDurationType, effectGroupData.eDurationTypeOverride);
                }
            }
        }

        #region Possession, defeat and destruction

        /// <summary>
        /// Takes the player id from the controller's player and routes that player's input into the
        /// input handler before the shared possession steps run.
        /// </summary>
        internal void Possess(PlayerEntityController _playerEntityController)
        {
            m_iPlayerId = _playerEntityController.rePlayer.id;
            PlayerEntityController = _playerEntityController;
            AIEntityController = null;

            SubComponent<EntityInputHandler>().SetPlayerInputSource(_playerEntityController.rePlayer);

            FinishPossess(_playerEntityController);
        }

        /// <summary>
        /// AI possession uses player id -1 and clears any player controller.
        /// </summary>
        internal void Possess(AIEntityController _aiEntityController)
        {
            m_iPlayerId = -1;
            AIEntityController = _aiEntityController;
            PlayerEntityController = null;

            FinishPossess(_aiEntityController);
        }

        /// <summary>
        /// Common possession steps: mark possessed, set the controller, drop any controller kept by
        /// ClearEntityController, notify sub-components, raise the possession event, then force the
        /// scene-loaded flag and wake the entity. Each call also subscribes to pause menu toggles.
        /// DisposeEvents removes that subscription.
        /// </summary>
        private void FinishPossess(EntityController _entityController)
        {
            bIsPossessed = true;
            EntityController = _entityController;
            m_entityControllerCache = null;

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnPossessEntity(_entityController);

            OnPossessedStateChanged?.Invoke(true);

            SetSceneOfEntityLoadedState(true);
            SetSleepState(EntitySleepMode.NotAsleep);

            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.AddListener<PlayerTogglePauseMenuEvent>(OnToggledPauseMenu);
        }

        /// <summary>
        /// Notifies the sub-components and listeners while the controller references still exist,
        /// and only then clears them.
        /// </summary>
        internal void Unpossess(EntityUnpossessReason _eReason)
        {
            bIsPossessed = false;

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnUnpossessEntity();

            OnPossessedStateChanged?.Invoke(false);

            ClearEntityController(_eReason);
        }

        /// <summary>
        /// For the EntityInanimate reason, the current controller is kept in
        /// m_entityControllerCache. UpdateDataSheetInstance can then pass a data sheet revert to it
        /// while no controller possesses the entity.
        /// </summary>
        internal void ClearEntityController(EntityUnpossessReason _eReason)
        {
            if (_eReason == EntityUnpossessReason.EntityInanimate)
                m_entityControllerCache = EntityController;

            EntityController = null;
            PlayerEntityController = null;
            AIEntityController = null;
        }

        /// <summary>
        /// Forwards the pause state from the pause menu event to every sub-component.
        /// </summary>
        private void OnToggledPauseMenu(PlayerTogglePauseMenuEvent _event)
        {
            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnGamePaused(_event.m_bPaused);
        }

        /// <summary>
        /// Does nothing when the mode is unchanged. Otherwise it notifies the sub-components, may
        /// start AI possession, and raises the targetable event, because the targetable condition
        /// depends on sleeping.
        /// </summary>
        public void SetSleepState(EntitySleepMode _entitySleepMode)
        {
            if (eEntitySleepMode == _entitySleepMode)
                return;

            eEntitySleepMode = _entitySleepMode;

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnSleepStateChanged(eEntitySleepMode);

            // Waking an entity that is not possessed and not inanimate asks the possession manager
            // to give it an AI controller.
            if (!bSleeping && !bIsPossessed && !bHasKeyword<InanimateKeyword>())
                MonoBehaviourSingleton<EntityPossessionManager>.Instance.AgentPossessEntity(this);

            IOnTargetableConditionStateChanged?.Invoke();
        }

        /// <summary>
        /// Moves the root, and the visuals object if one exists, to the same position and rotation.
        /// </summary>
        internal void SetNestedPositionAndRotation(Vector3 _v3Position, Quaternion _qRotation)
        {
            transform.SetPositionAndRotation(_v3Position, _qRotation);
            m_visualComponent.Visuals?.SetPositionAndRotation(_v3Position, _qRotation);
        }

        /// <summary>
        /// Runs once per defeat. It records the data and time, informs the controller, interrupts
        /// any ability in use, raises the before-defeat event, then notifies the sub-components.
        /// Non-self-destroying entities receive the global DefeatedEffectGroup, and then the defeat
        /// events fire. Self-destroying entities are destroyed at once or after their on-defeat
        /// ability. All others go to the defeated handler.
        /// </summary>
        public void DefeatEntity(EntityDestroyData _destroyData)
        {
            if (bDefeated)
                return;

            bDefeated = true;
            CachedDestroyData = _destroyData;
            fLastTimeDefeated = Time.time;

            if (EntityController != null)
                EntityController.OnPossessedEntityDefeated(_destroyData);

            if (bTryGetSubComponent(out EntityAbilityHandler abilityHandler))
                abilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedEntityDefeated);

            InvokeOnBeforeDefeatEvent(_destroyData);

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnEntityDefeated(_destroyData);

            if (!DataSheet.bDestroySelf)
                TryApplyEffectGroup(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConstants.DefeatedEffectGroup, this, this);

            InvokeOnDefeatEvent(_destroyData);

            if (DataSheet.bDestroySelf)
            {
                // When an on-defeat ability can be cast, destruction waits for it in a coroutine
                // instead of happening now.
                if (bCanCastOnDefeatAbility())
                {
                    StartCoroutine(coroTryDestroyAfterAbility());
                    return;
                }

                DestroyEntity(CachedDestroyData);
                return;
            }

            // Entities that do not destroy themselves stay in the world, and the defeated handler
            // takes over from here.
            SubComponent<EntityDefeatedHandler>().OnAfterEntityDefeated(_destroyData);
        }

        /// <summary>
        /// Waits until no ability is in use, then one fixed step and the end of a frame. It
        /// destroys only if the entity is still defeated, so a RestoreEntity call during the wait
        /// cancels the destruction.
        /// </summary>
        private IEnumerator coroTryDestroyAfterAbility()
        {
            EntityAbilityHandler abilityHandler = SubComponent<EntityAbilityHandler>();

            while (abilityHandler.bUsingAbility)
                yield return null;

            yield return new WaitForFixedUpdate();
            yield return new WaitForEndOfFrame();

            if (bDefeated)
                DestroyEntity(CachedDestroyData);
        }

        /// <summary>
        /// The before-defeat event fires ahead of the sub-components' OnEntityDefeated. The null
        /// check lets this run when no event manager instance exists.
        /// </summary>
        private void InvokeOnBeforeDefeatEvent(EntityDestroyData _destroyData)
        {
            if (MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance != null)
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new BeforeEntityDefeatedEvent(this, _destroyData));
        }

        /// <summary>
        /// Instance listeners are called first, then the global EntityDefeatedEvent.
        /// </summary>
        private void InvokeOnDefeatEvent(EntityDestroyData _destroyData)
        {
            OnEntityDefeated?.Invoke(_destroyData);

            if (MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance != null)
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new EntityDefeatedEvent(this, _destroyData));
        }

        /// <summary>
        /// Clears the defeated flag first and reports in the global event whether it was set. Then
        /// the controller and sub-components are notified, and last, health is restored through
        /// either the relative or the absolute method of EntityHealth.
        /// </summary>
        public void RestoreEntity(float _fRestoreHealth, bool _bRelativeHealth, bool _bForceHideHitpointChange = false)
        {
            bool bWasDefeated = bDefeated;
            bDefeated = false;

            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new EntityRestoredEvent(this, bWasDefeated));

            if (EntityController != null)
                EntityController.OnPossessedEntityRestored();

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnEntityRestored();

            if (_bRelativeHealth)
                SubComponent<EntityHealth>().RestoreWithRelativeHealth(_fRestoreHealth, _bForceHideHitpointChange);
            else
                SubComponent<EntityHealth>().RestoreWithAbsoluteHealth(_fRestoreHealth, _bForceHideHitpointChange);
        }

        private void DebugDestroy()
        {
            DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.KillZone));
        }

        /// <summary>
        /// Returns early if already destroyed. It also returns for an entity with the
        /// Indestructible keyword, unless the reason is Delete or SceneUnloaded. Because &amp;&amp;
        /// binds tighter than ||, a KillZone destroy on an indestructible entity is ignored while a
        /// Delete goes through.
        /// </summary>
        public void DestroyEntity(EntityDestroyData _destroyData, bool _bWaitForEndOfFrame = true)
        {
            if (bDestroyed || _destroyData.m_eDestroyReason != EntityDestroyData.DestroyReason.Delete &&
                _destroyData.m_eDestroyReason != EntityDestroyData.DestroyReason.SceneUnloaded && bHasKeyword<IndestructibleKeyword>())
                return;

            // Keeps the earlier destroy data, such as the data set by DefeatEntity, instead of
            // overwriting it.
            if (CachedDestroyData == null)
                CachedDestroyData = _destroyData;

            bDestroyed = true;

            // The collider is turned off at once, so the entity takes no more hits while the
            // actual teardown is deferred.
            m_collisionHandler.EnableCollider(false);

            if (MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance != null)
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new BeforeEntityDestroyedEvent(this, _destroyData));

            if (EntityController != null)
                EntityController.OnBeforeDestroyPossessedEntity(_destroyData);

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnBeforeDestroyEntity(_destroyData);

            // By default the rest of the teardown waits for the end of the frame and a fixed step.
            // Passing false finishes it in this call.
            if (_bWaitForEndOfFrame)
                StartCoroutine(coroDestroyAtEndOfFrame(_destroyData));
            else
                DoDestroyEntity(_destroyData);
        }

        private IEnumerator coroDestroyAtEndOfFrame(EntityDestroyData _destroyData)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForFixedUpdate();

            DoDestroyEntity(_destroyData);
        }

        /// <summary>
        /// Raises the targetable event so that holders drop this entity, raises the destroyed
        /// event, then allows the game object to be destroyed or recycled.
        /// </summary>
        private void DoDestroyEntity(EntityDestroyData _destroyData)
        {
            IOnTargetableConditionStateChanged?.Invoke();

            InvokeOnDestroyEvent(_destroyData);

            m_bCanDestroyGameObject = true;
            TryDestroyGameObject();
        }

        private void InvokeOnDestroyEvent(EntityDestroyData _destroyData)
        {
            if (MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance != null)
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new EntityDestroyedEvent(this, _destroyData));
        }

        /// <summary>
        /// While destroy dependencies remain, the object is only deactivated.
        /// RemoveDestroyDependency finishes the job when the last one is removed.
        /// </summary>
        private void TryDestroyGameObject()
        {
            if (m_hashDestroyDependencies.Count == 0)
                DoDestroyGameObject();
            else
                gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs only after DoDestroyEntity has allowed it. This stops RemoveDestroyDependency from
        /// tearing down an entity whose deferred destroy step has not run yet. Player entities are
        /// destroyed. All others go back to EntityManager's pool if that manager exists.
        /// </summary>
        private void DoDestroyGameObject()
        {
            if (!m_bCanDestroyGameObject)
                return;

            if (CachedDestroyData != null)
            {
                CachedDestroyData.Dispose();
                CachedDestroyData = null;
            }

            if (bIsPlayerEntity)
            {
                Destroy(gameObject);
                return;
            }

            if (MonoBehaviourSingleton<EntityManager>.Instance != null)
                MonoBehaviourSingleton<EntityManager>.Instance.RecycleEntity(this);
        }

        /// <summary>
        /// Checks the queried entity, not this one, and ignores the sender. Sleeping or destroyed
        /// entities cannot be targeted.
        /// </summary>
        public bool bITargetableConditionFulfilled(Entity _entitySender, Entity _entityQuery)
        {
            return !_entityQuery.bSleeping && !_entityQuery.bDestroyed;
        }

        #endregion

        /// <summary>
        /// Returns whether the projectile hit counts. Sleeping entities and immaterial entities
        /// return false. A reflection happens with the Reflective keyword or when forced, and only
        /// for projectiles that can be reflected. It hands the projectile to this entity's ability
        /// handler and also returns false. Otherwise the hit counts.
        /// </summary>
        public bool bOnProjectileHit(Projectile _projectile, Vector3 _v3HitPoint, bool _bForceReflect = false)
        {
            if (bSleeping)
                return false;

            OnEntityHitByProjectile?.Invoke(_projectile);

            if ((bHasKeyword<ReflectiveKeyword>() || _bForceReflect) && _projectile.bCanBeReflected)
            {
                bHasReflected = true;
                s_EntityHasReflectedEvent?.Invoke();

                EntityAbilityHandler entityAbilityHandler = SubComponent<EntityAbilityHandler>();

                PlayReflectFX(_v3HitPoint);
                
                // The reflected projectile is credited to the ability whose active effect group
                // grants the Reflective keyword. This is null when none does, for example on a
                // forced reflect.
                IAbilityGetter reflectAbility = GetSpellOfEffectGroupThatAppliesKeyword<ReflectiveKeyword>();
                _projectile.Reflect(entityAbilityHandler, m_collisionHandler.transform, reflectAbility);
                _projectile.OnProjectileOwnerChanged += entityAbilityHandler.OnProjectileOwnerChanged;

                // The reflected projectile becomes a destroy dependency, which keeps this entity
                // from being recycled while that dependency is registered.
                AddDestroyDependency(_projectile);

                StartCoroutine(coroResetHasReflected());

                return false;
            }

            if (bIsImmaterial)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the original ability of the first active effect group that applies keyword T. It
        /// returns null when no group applies it or the matching group has no usage data.
        /// </summary>
        private IAbilityGetter GetSpellOfEffectGroupThatAppliesKeyword<T>() where T : KeywordBase
        {
            EntityEffectHandler ownerEffectHandler = SubComponent<EntityEffectHandler>();

            for (int i = 0; i < ownerEffectHandler.liActiveEffectGroupInstances.Count; i++)
            {
                EntityEffectGroup activeEffectGroup = ownerEffectHandler.liActiveEffectGroupInstances[i];

                if (activeEffectGroup.bAppliesKeyword<T>())
                    return activeEffectGroup.AbilityUsageData?.IOriginalAbility;
            }

            return null;
        }

        /// <summary>
        /// Trajectory hits always return false. A reflection here does not check whether the object
        /// can be reflected and does not check immaterial state. Otherwise it mirrors the
        /// projectile path, passing the hit point to Reflect.
        /// </summary>
        public bool bOnTrajectoryObjectHit(TrajectoryObject _trajectoryObject, Vector3 _v3HitPoint, bool _bForceReflect = false)
        {
            if (bSleeping)
                return false;

            OnEntityHitByTrajectory?.Invoke(_trajectoryObject);

            if (bHasKeyword<ReflectiveKeyword>() || _bForceReflect)
            {
                bHasReflected = true;
                s_EntityHasReflectedEvent?.Invoke();

                EntityAbilityHandler entityAbilityHandler = SubComponent<EntityAbilityHandler>();

                PlayReflectFX(_v3HitPoint);

                IAbilityGetter reflectAbility = GetSpellOfEffectGroupThatAppliesKeyword<ReflectiveKeyword>();
                _trajectoryObject.Reflect(entityAbilityHandler, m_collisionHandler.transform, _v3HitPoint, reflectAbility);
                _trajectoryObject.OnTrajectoryOwnerChanged += entityAbilityHandler.OnTrajectoryOwnerChanged;

                AddDestroyDependency(_trajectoryObject);

                StartCoroutine(coroResetHasReflected());
            }

            return false;
        }

        /// <summary>
        /// Waits exactly one frame, so bHasReflected stays true only for the frame of the
        /// reflection.
        /// </summary>
        private IEnumerator coroResetHasReflected()
        {
            yield return null;
            bHasReflected = false;
        }

        /// <summary>
        /// Plays the global reflect sound and spawns the reflect particle system at the hit point
        /// under this transform.
        /// </summary>
        private void PlayReflectFX(Vector3 _v3HitPoint)
        {
            MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.FXConstants.SfxReflect,
                _parent: MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.FXConstants);

            GameplayVFXHelper.SpawnParticleSystem(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.FXConstants.VfxReflect, transform, _v3HitPoint, true);
        }

        /// <summary>
        /// An on-defeat ability is cast only if the runtime sheet has one, the entity is possessed,
        /// and no prevention condition currently holds.
        /// </summary>
        internal bool bCanCastOnDefeatAbility()
        {
            return DataSheetInstance.OnDefeatAbility != null && bIsPossessed && !bOnDefeatAbilityPrevented;
        }

        /// <summary>
        /// Prevention applies only when conditions are configured and they evaluate true for this
        /// entity.
        /// </summary>
        private bool bOnDefeatAbilityPrevented => DataSheetInstance.OnDefeatPreventionCondition.bHasConditions && DataSheetInstance.OnDefeatPreventionCondition.bUpdateConditionStates(this, null);

        /// <summary>
        /// Stops a running revert lerp first. Otherwise its next frame would overwrite the new
        /// scale.
        /// </summary>
        internal void SetTimeScale(float _fTimeScale)
        {
            if (m_coroRevertTimeScale != null)
                MonoBehaviourSingletonLazy<Coroutiner>.Instance.StopCoroutine(ref m_coroRevertTimeScale);

            SetEntityTimeScale(_fTimeScale);
        }

        /// <summary>
        /// The coroutine runs on the shared Coroutiner, not on this entity, and the handle is
        /// stored by reference so that SetTimeScale can stop it.
        /// </summary>
        internal void RevertTimeScaleToDefault()
        {
            MonoBehaviourSingletonLazy<Coroutiner>.Instance.StartCoroutine(ref m_coroRevertTimeScale, coroRevertTimeScaleToDefault());
        }

        IEnumerator m_coroRevertTimeScale = null;
        /// <summary>
        /// Lerps from the current scale back to 1 over fRevertTimeScaleLerpDuration of unscaled
        /// time, and paused frames do not advance it. For example, starting at 0.2 with a duration
        /// of 1, after 0.5 s the scale is 0.6. Mathf.Lerp clamps its factor, so the last step lands
        /// on exactly 1.
        /// </summary>
        private IEnumerator coroRevertTimeScaleToDefault()
        {
            float fTime = 0f;
            float fStartValue = fTimeScale;
            while (fTime < m_entityConstants.fRevertTimeScaleLerpDuration)
            {
                if (!GameStateManager.bGamePaused)
                {
                    fTime += Time.unscaledDeltaTime;
                    SetEntityTimeScale(Mathf.Lerp(fStartValue, 1f, fTime / m_entityConstants.fRevertTimeScaleLerpDuration));
                }

                yield return null;
            }

            m_coroRevertTimeScale = null;
        }

        /// <summary>
        /// Single place where the time scale changes, so the change event fires on every
        /// assignment.
        /// </summary>
        private void SetEntityTimeScale(float _fTimeScale)
        {
            fTimeScale = _fTimeScale;
            OnEntityTimeScaleChanged?.Invoke(fTimeScale);
        }

        /// <summary>
        /// Updates the runtime instance and the visuals, ends the AI agent's retargeting cooldown,
        /// then raises the instance event and the global affiliation event.
        /// </summary>
        public void SetEntityAffiliation(EntityDataEnums.Affiliation _eAffiliation)
        {
            DataSheetInstance.SetAffiliation(_eAffiliation);
            m_visualComponent.Visuals?.OnEntityAffiliationChanged(_eAffiliation);

            if (bTryGetSubComponent(out EntityAIAgent aiAgent))
                aiAgent.FinishRetargetingCooldown();

            OnEntityAffiliationChanged?.Invoke(this);
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new EntityAffiliationChangedEvent(this, _eAffiliation));
        }

        /// <summary>
        /// Returns the trick affiliation only when asked for it and the instance has one. Otherwise
        /// it returns the real affiliation.
        /// </summary>
        public EntityDataEnums.Affiliation eGetAffiliation(bool _bUseTrickAffiliation = false)
        {
            if (_bUseTrickAffiliation && DataSheetInstance.bHasTrickAffiliation)
                return DataSheetInstance.eTrickAffiliation;

            return DataSheetInstance.eAffiliation;
        }

        /// <summary>
        /// Override list of (pattern, priority) pairs, kept sorted by priority with the highest
        /// first. Entry 0 is the active pattern, and the data sheet's pattern applies when the list
        /// is empty.
        /// </summary>
        [DebugWatch]
        List<(EntityMovementPattern,int)> m_liMovementPatternOverrides = new List<(EntityMovementPattern, int)>();
        /// <summary>
        /// Null patterns are ignored and the same pair can be added more than once. The active
        /// pattern changes only when the new entry lands at the front.
        /// </summary>
        public void AddMovementPatternOverride(EntityMovementPattern _movementPattern, int _iPriority = 0)
        {
            if (_movementPattern == null)
                return;

            // The list is sorted by priority, highest first. The new entry goes before the first
            // entry of equal or lower priority, so the newest wins a tie; if none is found, it
            // goes at the end. Example: with priorities [5, 2], adding 3 inserts at 1 and the
            // active pattern stays the same.
            int iNewActiveMovementPatternIndex = m_liMovementPatternOverrides.FindIndex(0, entry => entry.Item2 <= _iPriority);
            if (iNewActiveMovementPatternIndex < 0)
                iNewActiveMovementPatternIndex = m_liMovementPatternOverrides.Count;
            m_liMovementPatternOverrides.Insert(iNewActiveMovementPatternIndex, (_movementPattern, _iPriority));

            if (iNewActiveMovementPatternIndex == 0)
                SetActiveMovementPattern(_movementPattern);
        }

        /// <summary>
        /// Applies the given default pattern only when no override exists. Otherwise the front
        /// override stays active, so overrides survive a data sheet swap.
        /// </summary>
        private void UpdateActiveMovementPattern(EntityMovementPattern _movementPattern)
        {
            if (m_liMovementPatternOverrides.Count == 0)
                SetActiveMovementPattern(_movementPattern);
            else
                SetActiveMovementPattern(m_liMovementPatternOverrides[0].Item1);
        }

        /// <summary>
        /// Writes the pattern to the runtime instance and, when a character controller exists, to
        /// the controller too.
        /// </summary>
        private void SetActiveMovementPattern(EntityMovementPattern _movementPattern)
        {
            DataSheetInstance.SetMovementPattern(_movementPattern);

            if (CharacterController != null)
            {
                CharacterController.SetMovementPattern(_movementPattern);
            }
        }

        /// <summary>
        /// Removes the first entry that matches both pattern and priority. For example, with
        /// [(A,5),(B,2)], removing (A,5) makes B active, while removing (A,3) finds nothing and
        /// changes nothing. Removing a non-front entry leaves the active pattern as it is.
        /// </summary>
        public void RemoveMovementPatternOverride(EntityMovementPattern _movementPattern, int _iPriority = 0)
        {
            if (_movementPattern == null)
                return;

            (EntityMovementPattern, int) removedPattern = (_movementPattern, _iPriority);
            int iCurrentActiveMovementPatternIndex = m_liMovementPatternOverrides.IndexOf(removedPattern);

            if (iCurrentActiveMovementPatternIndex < 0)
                return;

            m_liMovementPatternOverrides.RemoveAt(iCurrentActiveMovementPatternIndex);

            if (iCurrentActiveMovementPatternIndex == 0)
            {
                if (m_liMovementPatternOverrides.Count > 0)
                    SetActiveMovementPattern(m_liMovementPatternOverrides[0].Item1);
                else
                    RevertMovementPatternToDefault();
            }
        }

        /// <summary>
        /// Restores the static data sheet's MovementPattern. It does not use PlayerMovementPattern
        /// here.
        /// </summary>
        private void RevertMovementPatternToDefault()
        {
            DataSheetInstance.SetMovementPattern(p_dataSheet.MovementPattern);

            if (CharacterController != null)
                CharacterController.SetMovementPattern(DataSheetInstance.MovementPattern);
        }

        /// <summary>
        /// The friction mode is applied by the collision handler.
        /// </summary>
        public void SetMovementFriction(EntityCharacterController.FrictionMode _eFrictionMode)
        {
            m_collisionHandler.SetFrictionMode(_eFrictionMode);
        }

        public void ApplyRbMovementForce(Vector3 _v3LocalForce, ForceMode _eForceMode)
        {
            m_collisionHandler.ApplyRbMovementForce(_v3LocalForce, _eForceMode);
        }

        public void AddRbTorque(Vector3 _v3Torque, ForceMode _eForceMode)
        {
            m_collisionHandler.AddTorque(_v3Torque, _eForceMode);
        }

        public void AddExternalAttractor(Transform _tAttractor, float _fAttractionForce)
        {
            CharacterController.AddExternalAttractor(_tAttractor, _fAttractionForce);
        }

        public void RemoveExternalAttractor(Transform _tAttractor, float _fAttractionForce)
        {
            CharacterController.RemoveExternalAttractor(_tAttractor, _fAttractionForce);
        }

        public void ResetMovement()
        {
            if (CharacterController != null)
                CharacterController.ResetMovementDirection();
        }

        /// <summary>
        /// Called after every sub-component update. An entity without an input handler skips it.
        /// </summary>
        public void ResetAllInputs()
        {
            if (m_inputHandler != null)
                m_inputHandler.ResetAllInputs();
        }

        public void InvokeTeleportedByEffectEvent()
        {
            OnEntityTeleportedByEffect?.Invoke();
        }

        /// <summary>
        /// Moves through the character movement, then reports the target position to listeners.
        /// </summary>
        public void Teleport(Vector3 _v3Position, Quaternion _qRotation)
        {
            CharacterController.CharacterMovement.Teleport(_v3Position, _qRotation);
            OnEntityTeleported?.Invoke(_v3Position);
        }

        /// <summary>
        /// Ignored once destruction has started. Ground detection is refreshed so that it uses the
        /// new layer.
        /// </summary>
        public void SetCollisionLayer(LayerMask _layerMask)
        {
            if (bDestroyed) return;
            m_collisionHandler.SetCollisionLayer(_layerMask);

            if(CharacterController != null)
            {
                CharacterController.CharacterMovement.RefreshGroundDetectionCollisionLayer();
            }
        }

        /// <summary>
        /// Looks up the weight entry by the enum's integer value. The rigidbody mass is set even
        /// when bSetWeight reports no change, and the event fires only on a change.
        /// </summary>
        public void SetWeight(EntityWeight.Weight _eWeight)
        {
            bool bWeightChanged = DataSheetInstance.bSetWeight(m_entityConstants.arWeights[(int)_eWeight]);

            CharacterController.CharacterMovement.cachedRigidbody.mass = DataSheetInstance.Weight.fMass;

            if (bWeightChanged)
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new EntityWeightChangedEvent(this, DataSheetInstance.Weight));
        }

        /// <summary>
        /// The runtime instance picks the next heavier index, and the mass follows the resulting
        /// weight. Returns whether the weight changed.
        /// </summary>
        public bool IncreaseWeight()
        {
            bool bWeightChanged = DataSheetInstance.bSetWeight(m_entityConstants.arWeights[DataSheetInstance.iIncreaseWeight()]);

            CharacterController.CharacterMovement.cachedRigidbody.mass = DataSheetInstance.Weight.fMass;

            if (bWeightChanged)
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new EntityWeightChangedEvent(this, DataSheetInstance.Weight));

            return bWeightChanged;
        }

        /// <summary>
        /// Same as IncreaseWeight with the next lighter index.
        /// </summary>
        public bool DecreaseWeight()
        {
            bool bWeightChanged = DataSheetInstance.bSetWeight(m_entityConstants.arWeights[DataSheetInstance.iDecreaseWeight()]);

            CharacterController.CharacterMovement.cachedRigidbody.mass = DataSheetInstance.Weight.fMass;

            if (bWeightChanged)
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new EntityWeightChangedEvent(this, DataSheetInstance.Weight));

            return bWeightChanged;
        }

        /// <summary>
        /// Sets the size of the entity to a new size.
        /// </summary>
        /// <param name="_eNewSize"> The new size to set. </param>
        /// <param name="_ePreviousSize"> The previous size. </param>
        public float fSetSize(EntityDataEnums.Size _eNewSize, EntityDataEnums.Size _ePreviousSize)
        {
            // The size is stored in the runtime instance first, then the size component scales
            // from its current size. The returned value is the ratio from fGetSizeFactor.
            DataSheetInstance.SetSize(_eNewSize);

            SubComponent<EntitySizeComponent>().ScaleToSizeFromCurrent(_eNewSize);
            return fGetSizeFactor(_eNewSize, _ePreviousSize);
        }

        /// <summary>
        /// Ratio of the configured scales for the two sizes. For example, new 1.5 over previous 1.0
        /// gives 1.5, and the reverse gives about 0.667.
        /// </summary>
        public float fGetSizeFactor(EntityDataEnums.Size _eNewSize, EntityDataEnums.Size _ePreviousSize)
        {
            return m_entityConstants.EntitySize.DictSizeAndScale[_eNewSize] / m_entityConstants.EntitySize.DictSizeAndScale[_ePreviousSize];
        }

        /// <summary>
        /// Increase the size of the entity by one step.
        /// </summary>
        /// <returns> The scale factor of the size increase. 1 if nothing changed. </returns>
        public float fIncreaseSize()
        {
            // When the instance cannot grow any further, nothing is scaled and the factor is 1.
            if (!DataSheetInstance.bIncreaseSize())
                return 1f;

            SubComponent<EntitySizeComponent>().ScaleToSizeFromCurrent(DataSheetInstance.eSize);

            // Divides by the scale of the enum value one below the new size, so the sizes must be
            // consecutive enum values. For example, scales 1.0 then 1.25 give 1.25.
            float fScaleFactor = m_entityConstants.EntitySize.DictSizeAndScale[DataSheetInstance.eSize] / m_entityConstants.EntitySize.DictSizeAndScale[DataSheetInstance.eSize - 1];

            Debug.Log("Scaling by a factor of " + fScaleFactor);

            return fScaleFactor;
        }

        /// <summary>
        /// Decrease the size of the entity by one step.
        /// </summary>
        /// <returns> The factor by which the entity is scaled. </returns>
        public float fDecreaseSize()
        {
            if (!DataSheetInstance.bDecreaseSize())
                return 1f;

            SubComponent<EntitySizeComponent>().ScaleToSizeFromCurrent(DataSheetInstance.eSize);

            // Divides by the scale of the next larger enum value. For example, 1.0 after 1.25
            // gives 0.8.
            float fScaleFactor = m_entityConstants.EntitySize.DictSizeAndScale[DataSheetInstance.eSize] / m_entityConstants.EntitySize.DictSizeAndScale[DataSheetInstance.eSize + 1];

            Debug.Log("Scaling by a factor of " + fScaleFactor);

            return fScaleFactor;
        }

        /// <summary>
        /// Checks the runtime instance's tags, which can differ from the static sheet's tags after
        /// a data sheet swap.
        /// </summary>
        public bool bDataSheetInstanceHasTag(EntityTag _tag)
        {
            return DataSheetInstance.liEntityTags.Contains(_tag);
        }

        /// <summary>
        /// Checks the static data sheet's tags, which stay the same through data sheet swaps.
        /// </summary>
        public bool bDataSheetHasTag(EntityTag _tag)
        {
            return DataSheet.liEntityTags.Contains(_tag);
        }

        public bool bHasAnyMapMarker()
        {
            return DataSheet.MapMarkerType != MapMarkerType.None;
        }

        public bool bHasMapMarker(MapMarkerType _eMapMarkerType)
        {
            return DataSheet.MapMarkerType == _eMapMarkerType;
        }

        /// <summary>
        /// The keyword methods from here on forward to EntityKeywordHandler.
        /// </summary>
        public void AddKeywordBlocker<TKeyword>(TKeyword _blockedKeywordBase, EntityKeywordEffectData _blockerSource) where TKeyword : KeywordBase
        {
            SubComponent<EntityKeywordHandler>().AddKeywordBlocker(_blockedKeywordBase, _blockerSource);
        }

        public void RemoveKeywordBlocker<TKeyword>(TKeyword _keywordBase) where TKeyword : KeywordBase
        {
            SubComponent<EntityKeywordHandler>().RemoveKeywordBlocker(_keywordBase);
        }

        public void OnKeywordEffectApplied(EntityKeywordEffectImplementation _keywordEffectImplementation)
        {
            SubComponent<EntityKeywordHandler>().OnKeywordEffectApplied(_keywordEffectImplementation);
        }

        public void OnKeywordEffectRemoved(EntityKeywordEffectImplementation _keywordEffectImplementation, EntityEffectRemovalData _effectGroupRemovalData)
        {
            SubComponent<EntityKeywordHandler>().OnKeywordEffectRemoved(_keywordEffectImplementation, _effectGroupRemovalData);
        }

        public bool bHasAnyKeywordOfList<T>(IList<T> _liKeywords) where T : KeywordBase
        {
            return SubComponent<EntityKeywordHandler>().bHasAnyKeywordOfList(_liKeywords);
        }

        public bool bHasKeyword<T>(T _keyword) where T : KeywordBase
        {
            return SubComponent<EntityKeywordHandler>().bHasActiveKeyword<T>(_keyword);
        }

        /// <summary>
        /// Asks the keyword handler whether any active keyword of type T exists. DestroyEntity,
        /// SetSleepState and the reflection and friction paths depend on this.
        /// </summary>
        public bool bHasKeyword<T>() where T : KeywordBase
        {
            return SubComponent<EntityKeywordHandler>().bHasActiveKeyword<T>();
        }

        public bool bHasMoreThanOneKeywordOfTypeActive<T>() where T : KeywordBase
        {
            return SubComponent<EntityKeywordHandler>().bHasMoreThanOneKeywordOfTypeActive<T>();
        }

        /// <summary>
        /// The effect methods from here on forward to EntityEffectHandler.
        /// </summary>
        public void RemoveAllEffectGroupsOfOwner(EntityEffectRemovalData _effectGroupRemovalData, Entity _owner)
        {
            SubComponent<EntityEffectHandler>().RemoveAllEffectGroupsOfOwner(_effectGroupRemovalData, _owner);
        }

        public bool bHasEffectGroup(EntityEffectGroup _effectGroupSO)
        {
            return SubComponent<EntityEffectHandler>().bHasEffectGroup(_effectGroupSO);
        }

        public bool bHasEffectGroupOtherPlayer(EntityEffectGroup _effectGroupSO, int _iPlayerID)
        {
            return SubComponent<EntityEffectHandler>().bHasEffectGroupOfOtherPlayer(_effectGroupSO, _iPlayerID);
        }

        public bool bHasEffectGroupInTimeline(EntityEffectGroup _effectGroupSO)
        {
            return SubComponent<EntityEffectHandler>().bHasEffectGroupInTimeline(_effectGroupSO);
        }

        public bool bHasEffectGroupInTimelineWithTimeRestriction(EntityEffectGroup _effectGroupSO, float _fMaxTime)
        {
            return SubComponent<EntityEffectHandler>().bHasEffectGroupInTimelineWithTimeRestriction(_effectGroupSO, _fMaxTime);
        }

        public bool bHasEffectGroupOfTypeInTimeline(EntityEffectDataEnums.EffectType _eEffectType)
        {
            return SubComponent<EntityEffectHandler>().bHasEffectGroupOfTypeInTimeline(_eEffectType);
        }

        public bool bHasEffectGroupOfTypeInTimelineWithTimeRestriction(EntityEffectDataEnums.EffectType _eEffectType, float _fMaxTime)
        {
            return SubComponent<EntityEffectHandler>().bHasEffectGroupOfTypeInTimelineWithTimeRestriction(_eEffectType, _fMaxTime);
        }

        public bool bHasSpecificAbilityInTimeline(IAbilityGetter _ability)
        {
            return SubComponent<EntityEffectHandler>().bHasSpecificAbilityInTimeline(_ability);
        }

        public bool bIsAnyEffectOfTypeActive(EntityEffectDataEnums.EffectType _eEffectType, bool _bIgnoreExploitEffects)
        {
            return SubComponent<EntityEffectHandler>().bIsAnyEffectOfTypeActive(_eEffectType, _bIgnoreExploitEffects);
        }

        public bool bHasEffectGroupWithSubType(EntityEffectGroup.EffectGroupSubType _subType)
        {
            return SubComponent<EntityEffectHandler>().bHasEffectGroupWithSubType(_subType);
        }

        public bool bHasEffectOfTypeWithEffectGroupOfSubType(EntityEffectDataEnums.EffectType _effectType, EntityEffectGroup.EffectGroupSubType _effectGroupSubType)
        {
            return SubComponent<EntityEffectHandler>().bHasEffectOfTypeWithEffectGroupSubType(_effectType, _effectGroupSubType);
        }

        public void RemoveEffectGroupsWithKeyword(KeywordBase _keyword, EntityEffectRemovalData _effectGroupRemovalData)
        {
            SubComponent<EntityEffectHandler>().RemoveEffectGroupsWithKeyword(_keyword, _effectGroupRemovalData);
        }

        public void RemoveEffectGroupsThatAppliesKeyword<T>(EntityEffectRemovalData _effectGroupRemovalData) where T : KeywordBase
        {
            SubComponent<EntityEffectHandler>().RemoveEffectGroupsThatAppliesKeyword<T>(_effectGroupRemovalData);
        }

        public void RemoveEffectGroupsWithKeywords(List<KeywordBase> _liKeywords, EntityEffectRemovalData _effectGroupRemovalData)
        {
            SubComponent<EntityEffectHandler>().RemoveEffectGroupsWithKeywords(_liKeywords, _effectGroupRemovalData);
        }

        public void RemoveEffectGroupsWithDamageType(DamageType _eDamageType, EntityEffectRemovalData _effectGroupRemovalData)
        {
            SubComponent<EntityEffectHandler>().RemoveEffectGroupsWithDamageType(_eDamageType, _effectGroupRemovalData);
        }

        public void RemoveAllEffectGroups(EntityEffectRemovalData _effectGroupRemovalData, EntityEffectGroup _ignoreEffectGroup = null, bool _bInstanct = false, bool _bSkipInnate = false)
        {
            SubComponent<EntityEffectHandler>().RemoveAllEffectGroups(_effectGroupRemovalData, _ignoreEffectGroup, _bInstanct, _bSkipInnate);
        }

        public void RemoveEffectGroupsWithEffectType(EntityEffectDataEnums.EffectType _eEffectType, EntityEffectRemovalData _effectGroupRemovalData)
        {
            SubComponent<EntityEffectHandler>().RemoveEffectGroupsWithEffectType(_eEffectType, _effectGroupRemovalData);
        }

        /// <summary>
        /// Forwards every argument unchanged. The defaults mean no ability area, not innate, not
        /// contact, no duration override, no child groups, and a Temporary duration type when the
        /// type is overridden.
        /// </summary>
        public EntityEffectGroup TryApplyEffectGroup(EntityEffectGroup _effectGroup, Entity _originalEntityOwner, Entity _entityOwner, AbilityAreaObject _abilityAreaOwner = null,
            bool _bIsInnate = false, bool _bIsContact = false, float _fDurationOverride = 0f, List<EntityEffectGroup> _liChildEffectGroups = null,
            bool _bOverrideDurationType = false, EntityEffectDataEnums.DurationType _eDurationTypeOverride = EntityEffectDataEnums.DurationType.Temporary)
        {
            return SubComponent<EntityEffectHandler>().TryApplyEffectGroup(_effectGroup, _originalEntityOwner, _entityOwner, _abilityAreaOwner, _bIsInnate, _bIsContact, _fDurationOverride,
                _liChildEffectGroups, _bOverrideDurationType, _eDurationTypeOverride);
        }

        public void RemoveEffectGroup(EntityEffectGroup _effectGroupSO, EntityEffectRemovalData _removalData)
        {
            SubComponent<EntityEffectHandler>().RemoveEffectGroup(_effectGroupSO, _removalData);
        }

        public void RemoveEffectGroupInstance(EntityEffectGroup _effectGroupInstance, EntityEffectRemovalData _removalData)
        {
            SubComponent<EntityEffectHandler>().RemoveEffectGroupInstance(_effectGroupInstance, _removalData);
        }

        public void AddContactEffectGroup(ContactEffectGroupData _contactEffectGroupData)
        {
            SubComponent<EntityEffectHandler>().AddContactEffectGroup(_contactEffectGroupData);
        }

        public void RemoveContactEffectGroup(ContactEffectGroupData _contactEffectGroupData)
        {
            SubComponent<EntityEffectHandler>().RemoveContactEffectGroup(_contactEffectGroupData);
        }

        /// <summary>
        /// Entities without a targetable component can never be targeted.
        /// </summary>
        public bool bCanBeTargetedByEntity(Entity _entitySender)
        {
            if (!bTryGetSubComponent(out EntityTargetable entityTargetable))
                return false;

            return entityTargetable.bCanBeTargetedByEntity(_entitySender);
        }

        /// <summary>
        /// Records the previous hard-lock state first, so the visuals receive both the old and the
        /// new state. Visuals and wall fade are refreshed even for player ids other than 0 and 1,
        /// which change nothing.
        /// </summary>
        internal void OnPlayerTargetingStateChanged(int _iPlayerId, PlayerTargetingData.TargetingState _eTargetingState)
        {
            bool bWasHardLocked = bHardLockedByAnyPlayer;

            if (_iPlayerId == 0)
                eTargetingStateP1 = _eTargetingState;
            else if (_iPlayerId == 1)
                eTargetingStateP2 = _eTargetingState;

            if (m_visualComponent.Visuals != null)
                m_visualComponent.Visuals.OnPlayerTargetingStateChanged(bWasHardLocked, bHardLockedByAnyPlayer);

            // Lets the collision handler re-evaluate whether this entity can fade walls now that
            // the targeting has changed.
            m_collisionHandler.CanTriggerWallFadeChanged();
        }

        #region External access

        #region Set entity state

        public void SetVulnerableState(bool _bVulnerable)
        {
            bIsVulnerable = _bVulnerable;
        }

        /// <summary>
        /// Does nothing for entities without a health component.
        /// </summary>
        public void EnableGodMode(bool _bEnabled)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
            {
                entityHealth.EnableGodMode(_bEnabled);
                return;
            }
        }

        public void DebugTakeUnmodifiedDamage(float _fDamage, DamageType _eDamageType, EntityHealth.HealthType _eHealthType)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.DebugTakeUnmodifiedDamage(_fDamage, _eDamageType, _eHealthType);
        }

        /// <summary>
        /// Without a health component, any damage destroys the entity, with destroy data built from
        /// the damage effect.
        /// </summary>
        public void TakeDamage(float _fDamage, float _fDamageMultiplier, EntityDamageEffectImplementation _damageEffectImplementation, float _fTickRate = 0f)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.TryTakeDamage(_fDamage, _fDamageMultiplier, _damageEffectImplementation, _fTickRate);
            else
                DestroyEntity(new EntityDestroyData(_damageEffectImplementation));
        }

        public void ModifyHealth(float _fValue)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.ModifyHealth(_fValue);
        }

        public void ModifyHealthByEffect(float _fValue, EntityHitpointEffectImplementation _hitpointEffectImplementation)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.ModifyHealthByEffect(_fValue, _hitpointEffectImplementation);
        }

        public void ModifyMaxHealth(float _fValue)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.ModifyMaxHealth(_fValue);
        }

        public void ModifyShield(float _fValue)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.ModifyCurrentShield(_fValue);
        }

        public void ModifyInitialShieldHealth(float _fValue)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.ModifyInitialShieldHealth(_fValue);
        }

        public void ResetEntityHealth(EntityHealth.HealthType _eHealthType = EntityHealth.HealthType.All)
        {
            if (bTryGetSubComponent(out EntityHealth cEntityHealth))
                cEntityHealth.ResetEntityHealth(_eHealthType);
        }

        public void SetRelativeHealth(float _fRelativeHealth)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.SetRelativeHealth(_fRelativeHealth);
        }

        /// <summary>
        /// Reads the runtime instance directly. It returns 0 without an instance or when max health
        /// is 0. For example, 30 of 120 gives 0.25.
        /// </summary>
        public float fGetRelativeHealth()
        {
            if (DataSheetInstance == null || DataSheetInstance.fMaxHealth == 0f)
                return 0f;

            return DataSheetInstance.fHealth / DataSheetInstance.fMaxHealth;
        }

        public void SetImperviousToAllDamageTypes(bool _bImpervious)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.SetImperviousToAllDamageTypes(_bImpervious);
        }

        public void SetUndamageable(bool _bUndamageable)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.SetUndamageable(_bUndamageable);
        }

        public void SetResilient(bool _bResilient)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.SetIsResilient(_bResilient);
        }

        public void AddDamageMultiplierAllDamageTypes(float _fMultiplier)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.AddDamageMultiplierAllDamageTypes(_fMultiplier);
        }

        public void AddDamageMultipliers(float _fMultiplier, params DamageType[] _arDamageTypes)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.AddDamageMultipliers(_fMultiplier, _arDamageTypes);
        }

        public void AddDamageMultiplier(float _fMultiplier, DamageType _eDamageType)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.AddDamageMultiplier(_fMultiplier, _eDamageType);
        }

        public void RemoveDamageMultiplierAllDamageTypes(float _fMultiplier)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.RemoveDamageMultiplierAllDamageTypes(_fMultiplier);
        }

        public void RemoveDamageMultipliers(float _fMultiplier, params DamageType[] _arDamageTypes)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.RemoveDamageMultipliers(_fMultiplier, _arDamageTypes);
        }

        public void RemoveDamageMultiplier(float _fMultiplier, DamageType _eDamageType)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.RemoveDamageMultiplier(_fMultiplier, _eDamageType);
        }

        /// <summary>
        /// Without a collision handler the modifier is 1, so physics effects apply unchanged.
        /// </summary>
        public float fGetPhysicsEffectModifier()
        {
            if (!bTryGetSubComponent(out EntityCollisionHandler collisionHandler))
                return 1f;

            return collisionHandler.fGetPhysicsEffectMultiplier();
        }

        public void SetIsEmpowered(bool _bIsEmpowered)
        {
            SubComponent<EntityDamageDealer>().SetIsEmpowered(_bIsEmpowered);
        }

        public void SetInvincible(bool _bInvincible)
        {
            if (bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.SetInvincible(_bInvincible);
        }

        /// <summary>
        /// With a damage dealer the damage goes through it. Without one, the target takes the
        /// damage directly with the effect's potency multiplier and the given tick rate.
        /// </summary>
        public void DealDamageToEntity(float _fDamage, EntityDamageEffectImplementation _damageEffect, Entity _entityTarget, float _fTickRate = 0f)
        {
            if (bTryGetSubComponent(out EntityDamageDealer entityDamageDealer))
                entityDamageDealer.DealDamageToEntity(_fDamage, _damageEffect, _entityTarget);
            else
                _entityTarget.TakeDamage(_fDamage, _damageEffect.GetPotencyDamageMultiplier(), _damageEffect, _fTickRate);
        }        

        public void OverrideVisual(EntityVisualData _visualData, bool _bRevertedVisualOverride)
        {
            if (bTryGetSubComponent(out EntityVisualComponent entityVisualComponent))
                entityVisualComponent.OverrideVisual(_visualData, _bRevertedVisualOverride);
        }

        /// <summary>
        /// Spawns the particle system parented to the collider center and registers it with the FX
        /// component.
        /// </summary>
        internal AutoRecycleParticleSystem SpawnCenterParentedVFX(AutoRecycleParticleSystem _prefab)
        {
            AutoRecycleParticleSystem arpsFx = GameplayVFXHelper.SpawnParticleSystem(_prefab, tVisualCenterAnchor);
            m_fxComponent.OnSpawnParentedVFX(arpsFx);
            return arpsFx;
        }

        /// <summary>
        /// Same as SpawnCenterParentedVFX, but the effect is scaled by the collider size.
        /// </summary>
        internal AutoRecycleParticleSystem SpawnScaledCenterParentedVFX(AutoRecycleParticleSystem _prefab)
        {
            AutoRecycleParticleSystem arpsFx = GameplayVFXHelper.SpawnScaledParticleSystem(_prefab, tVisualCenterAnchor, m_collisionHandler.v3ColliderSize);
            m_fxComponent.OnSpawnParentedVFX(arpsFx);
            return arpsFx;
        }

        /// <summary>
        /// Spawns at the use-ability anchor, parented unless told otherwise, and registers the
        /// effect with the visual component.
        /// </summary>
        internal AutoRecycleParticleSystem SpawnUseAbilityVfx(AutoRecycleParticleSystem _prefab, bool _bParented = true)
        {
            AutoRecycleParticleSystem arpsFx = GameplayVFXHelper.SpawnParticleSystem(_prefab, tUseAbilityVfxAnchor, _bParented);
            m_visualComponent.OnSpawnUseAbilityFX(arpsFx);
            return arpsFx;
        }

        internal AutoRecycleParticleSystem SpawnOneShotUseAbilityVfx(AutoRecycleParticleSystem _prefab, bool _bParented = true)
        {
            AutoRecycleParticleSystem arpsFx = GameplayVFXHelper.SpawnParticleSystem(_prefab, tUseAbilityVfxAnchor, _bParented);
            m_visualComponent.OnSpawnUseAbilityFX(arpsFx);
            return arpsFx;
        }

        /// <summary>
        /// The head look-at goes to the visual component and the body look-at goes to the character
        /// controller. Each part is applied only when its flag is set.
        /// </summary>
        public void SetLookAtTarget(Transform _tLookAt, bool _bHeadLookAt = true, bool _bBodyLookAt = false)
        {
            if (_bHeadLookAt)
                SubComponent<EntityVisualComponent>().SetLookAtTarget(_tLookAt);

            if (_bBodyLookAt)
                CharacterController.SetLookAtTarget(_tLookAt);
        }

        #endregion

        /// <summary>
        /// The flag is stored even when there are no visuals. The entity manager is told about the
        /// renderer change only when visuals exist.
        /// </summary>
        public void EnableRenderers(bool _bEnable)
        {
            bRenderersVisible = _bEnable;

            if (m_visualComponent.Visuals != null)
            {
                m_visualComponent.Visuals.EnableRenderers(_bEnable);
                MonoBehaviourSingleton<EntityManager>.Instance.SetEntityRenderersDirty();
            }
        }

        /// <summary>
        /// The first swap keeps the original instance, with its size reset to the static sheet's
        /// size, so later swaps still revert to it. The new instance takes over the old
        /// affiliation, max health and health. For example, 40 of 100 health stays 40 of 100.
        /// Innate effect groups are then applied unless the new instance disables them.
        /// </summary>
        public void SetEntityDataSheetInstance(EntityDataSheet _entityDataSheet, bool _bIsTransform = false)
        {
            if (m_cachedEntityDataSheetInstance == null)
            {
                m_cachedEntityDataSheetInstance = DataSheetInstance;
                m_cachedEntityDataSheetInstance.SetSize(DataSheet.eSize);
            }

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnBeforeRuntimeEntityDataSheetChanged(_entityDataSheet, m_cachedEntityDataSheetInstance, false);
            
            DataSheetInstance = new EntityDataSheetInstance(_entityDataSheet, bIsPlayerEntity, bIsPlayerEntity, null);
            DataSheetInstance.SetAffiliation(m_cachedEntityDataSheetInstance.eAffiliation);
            DataSheetInstance.SetMaxHealth(m_cachedEntityDataSheetInstance.fMaxHealth);
            DataSheetInstance.SetHealth(m_cachedEntityDataSheetInstance.fHealth);
            UpdateDataSheetInstance(_entityDataSheet, m_cachedEntityDataSheetInstance, false, false);
        }

        /// <summary>
        /// Sends the change to the controller, or to the controller kept by ClearEntityController
        /// when reverting with no controller, then to the sub-components. After that it updates the
        /// movement pattern and mass, reapplies innate effects and keywords, and runs the
        /// after-change hooks and events.
        /// </summary>
        private void UpdateDataSheetInstance(EntityDataSheet _entityDataSheet, EntityDataSheetInstance _oldDataSheetInstance, bool _bRevertToOriginal, bool _bIsTransform = false)
        {
            // The controller kept by ClearEntityController is used only on a revert while nothing
            // possesses the entity, and it is used at most once.
            if (m_entityControllerCache != null & _bRevertToOriginal && EntityController == null)
            {
                m_entityControllerCache.OnRuntimeEntityDataSheetChanged(_entityDataSheet, DataSheetInstance, _bRevertToOriginal, this);
                m_entityControllerCache = null;
            }

            if (EntityController != null)
                EntityController.OnRuntimeEntityDataSheetChanged(_entityDataSheet, DataSheetInstance, _bRevertToOriginal, this);

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnRuntimeEntityDataSheetChanged(_entityDataSheet, DataSheetInstance, _oldDataSheetInstance, _bRevertToOriginal);

            // Player entities use the sheet's player pattern when one is set. Active overrides
            // still take precedence inside UpdateActiveMovementPattern.
            EntityMovementPattern movementPattern = bIsPlayerEntity && _entityDataSheet.PlayerMovementPattern != null ? _entityDataSheet.PlayerMovementPattern : _entityDataSheet.MovementPattern;
            UpdateActiveMovementPattern(movementPattern);

            CharacterController.CharacterMovement.cachedRigidbody.mass = DataSheetInstance.Weight.fMass;

            // Innate effect groups are skipped on reverts, which pass true for the transform flag,
            // and when the new instance disables them. Innate keywords are always reapplied.
            if (!_bIsTransform && !DataSheetInstance.bDontApplyInnateEffectGroupsOnTransform)
                ApplyInnateEffectGroups();

            ApplyInnateKeywords();

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnAfterRuntimeEntityDataSheetChanged(_entityDataSheet, DataSheetInstance, _oldDataSheetInstance, _bRevertToOriginal);

            OnEntityAffiliationChanged?.Invoke(this);
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new EntityRuntimeDataSheetChangedEvent(this, _entityDataSheet, DataSheetInstance));
        }

        /// <summary>
        /// Does nothing unless a swap is active. The replaced instance goes to the sub-components
        /// as the old instance, and the cache is cleared so that the next swap stores a fresh
        /// original.
        /// </summary>
        public void RevertEntityToOriginal()
        {
            if (m_cachedEntityDataSheetInstance == null)
                return;

            EntityDataSheetInstance entityDataSheetInstance;
            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnBeforeRuntimeEntityDataSheetChanged(p_dataSheet, m_cachedEntityDataSheetInstance, true);
            
            entityDataSheetInstance = DataSheetInstance;
            DataSheetInstance = m_cachedEntityDataSheetInstance;
            UpdateDataSheetInstance(p_dataSheet, entityDataSheetInstance, true, true);
            m_cachedEntityDataSheetInstance = null;
        }

        /// <summary>
        /// Only the first transmutation stores the original material, so a revert returns to the
        /// material from before all transmutations.
        /// </summary>
        public void TransmuteEntityMaterial(EntityMaterialData _entityMaterialData)
        {
            if (m_cachedEntityMaterialData == null)
                m_cachedEntityMaterialData = DataSheetInstance.MaterialData;

            SubComponent<EntityMaterialComponent>().SetMaterialData(_entityMaterialData);
        }

        /// <summary>
        /// Does nothing when no transmutation is active, and clears the cache afterwards.
        /// </summary>
        public void RevertEntityMaterialTransmutation()
        {
            if (m_cachedEntityMaterialData == null)
                return;

            SubComponent<EntityMaterialComponent>().SetMaterialData(m_cachedEntityMaterialData);
            m_cachedEntityMaterialData = null;
        }

        public void AddRigidbodyConstraints(RigidbodyConstraints _eRigidbodyConstraints)
        {
            m_collisionHandler.AddRigidbodyConstraints(_eRigidbodyConstraints);
        }

        public void RemoveRigidbodyConstraints(RigidbodyConstraints _eRigidbodyConstraints)
        {
            m_collisionHandler.RemoveRigidbodyConstraints(_eRigidbodyConstraints);
        }

        /// <summary>
        /// Entities without AI data in their runtime instance ignore behaviour presets.
        /// </summary>
        public void ApplyAIBehaviourPresetValues(AIBehaviourPreset _behaviourPreset)
        {
            if (DataSheetInstance.EntityAIDataInstance == null)
                return;

            DataSheetInstance.EntityAIDataInstance.ApplyBehaviourPresetValues(_behaviourPreset);
        }

        /// <summary>
        /// Within this class, graph 0 is used while grounded, 1 while airborne and 2 while
        /// immaterial. Entities without an AI agent ignore the call.
        /// </summary>
        public void SetWalkableGraph(int _iShiftValue)
        {
            if (bTryGetSubComponent(out EntityAIAgent agent))
                agent.AgentPath.SetWalkableGraph(_iShiftValue);
        }

        #region Destroy dependencies

        /// <summary>
        /// Objects that must be released before a destroyed entity can be recycled, such as
        /// reflected projectiles. The set is created in InitSubComponents.
        /// </summary>
        [DebugWatch]
        HashSet<IEntityDependency> m_hashDestroyDependencies;

        /// <summary>
        /// Adding the same dependency twice has no effect.
        /// </summary>
        public void AddDestroyDependency(IEntityDependency _IDependency)
        {
            if (!m_hashDestroyDependencies.Contains(_IDependency))
                m_hashDestroyDependencies.Add(_IDependency);
        }

        /// <summary>
        /// When the last dependency of an entity that is being destroyed is removed, the teardown
        /// finishes. DoDestroyGameObject still waits for the deferred destroy step to allow it.
        /// </summary>
        public void RemoveDestroyDependency(IEntityDependency _IDependency)
        {
            if (m_hashDestroyDependencies.Contains(_IDependency))
            {
                m_hashDestroyDependencies.Remove(_IDependency);

                if (bDestroyed && m_hashDestroyDependencies.Count == 0)
                    DoDestroyGameObject();
            }
        }

        #endregion

        /// <summary>
        /// Set by DoDestroyEntity and cleared on recycle. It keeps dependency removal from
        /// destroying an entity before its deferred destroy step.
        /// </summary>
        [DebugWatch]
        private bool m_bCanDestroyGameObject;

        /// <summary>
        /// Controller kept when the entity becomes inanimate. Possession clears it, and a data
        /// sheet revert uses it once.
        /// </summary>
        public EntityController m_entityControllerCache;

        /// <summary>
        /// Marks player entities. They are destroyed instead of recycled and are never registered
        /// for line of sight.
        /// </summary>
        [SerializeField]
        private bool m_bIsPlayerEntity = false;

        /// <summary>
        /// Shared tuning data used here for layers, weights, size scales, the defeated effect and
        /// the time scale revert duration.
        /// </summary>
        [SerializeField]
        private EntityConstants m_entityConstants;

        /// <summary>
        /// Static data sheet passed to Initialize. Data sheet swaps leave it unchanged, and
        /// recycling clears it.
        /// </summary>
        [DebugWatch]
        private EntityDataSheet p_dataSheet;

        private EntityInputHandler m_inputHandler;

        private EntityDataSheetInstance m_cachedEntityDataSheetInstance;
        private EntityMaterialData m_cachedEntityMaterialData;

        private EntityFXComponent m_fxComponent;
        private EntityVisualComponent    m_visualComponent;
        private EntityCollisionHandler m_collisionHandler;

        /// <summary>
        /// Player id from the last player possession. AI possession sets it to -1.
        /// </summary>
        private int m_iPlayerId = -1;

        #endregion Var

        #region Resource Functions

        public void ModifyMaxMana(int _iValue)
        {
            if (bTryGetSubComponent(out EntityAbilityResource entityAbilityResource))
                entityAbilityResource.ModifyMaxMana(_iValue);
        }

        public void ModifyManaRecovery(int _iValue)
        {
            if (bTryGetSubComponent(out EntityAbilityResource entityAbilityResource))
                entityAbilityResource.ModifyManaRecovery(_iValue);
        }

        /// <summary>
        /// A negative amount passes true as the handler's second argument, and a positive one
        /// passes false.
        /// </summary>
        public void GainResource(int _iGainResource)
        {
            if (bTryGetSubComponent(out EntityAbilityResource entityAbilityResource))
                entityAbilityResource.ModifyResource(_iGainResource, _iGainResource < 0 ? true : false);
        }

        /// <summary>
        /// Only a player controller can change ability tiers. Other controllers ignore the call.
        /// </summary>
        public void ModifyAbilityTier(string _strAbilityToModifyGuid, int _iAmount)
        {
            if (EntityController is PlayerEntityController playerEntityController)
                playerEntityController.ModifyAbilityTier(_strAbilityToModifyGuid, _iAmount);
        }        

        #endregion Modifier Functions

        #region Physics Functions

        /// <summary>
        /// Sources that currently keep the entity airborne. The entity counts as airborne while at
        /// least one is registered.
        /// </summary>
        [DebugWatch] private HashSet<object> m_hashAirborneSources = new HashSet<object>();

        /// <summary>
        /// The airborne state changes only when the set goes from empty to non-empty. For example,
        /// after two sources are added and one removed, the entity stays airborne.
        /// </summary>
        public void AddAirborneSource(IGravityBlocker _iGravityBlocker)
        {
            m_hashAirborneSources.Add(_iGravityBlocker);

            m_collisionHandler.AddGravityBlocker(_iGravityBlocker);

            bool bAirborneState = m_hashAirborneSources.Count > 0;
            if (bAirborneState != bIsAirborne)
                OnAirborneStateChanged(bAirborneState);
        }

        /// <summary>
        /// Each source is also removed from the collision handler's gravity blockers. The entity
        /// lands only once the set is empty.
        /// </summary>
        public void RemoveAirborneSource(IGravityBlocker _iGravityBlocker)
        {
            m_hashAirborneSources.Remove(_iGravityBlocker);

            m_collisionHandler.RemoveGravityBlocker(_iGravityBlocker);

            bool bAirborneState = m_hashAirborneSources.Count > 0;
            if (bAirborneState != bIsAirborne)
                OnAirborneStateChanged(bAirborneState);
        }

        /// <summary>
        /// Updates the animator and, unless immaterial (which keeps its own layer and graph), the
        /// collision layer and walkable graph. Friction switches to air friction. On landing it
        /// switches to ground friction unless the Slippery keyword is active, in which case the
        /// current friction is kept.
        /// </summary>
        private void OnAirborneStateChanged(bool _bIsAirborne)
        {
            bIsAirborne = _bIsAirborne;

            SubComponent<EntityAnimation>().SetBool(EntityAnimatorParameters.s_iAirborneAnimParam, bIsAirborne);

            if(!bIsImmaterial)
            {
                SetCollisionLayer(bIsAirborne ? m_entityConstants.AirborneLayer : m_entityConstants.GroundedLayer);
                SetWalkableGraph(bIsAirborne ? 1 : 0);
            }

            if (bIsAirborne)
                SetMovementFriction(EntityCharacterController.FrictionMode.AirFriction);
            else if (!bHasKeyword<SlipperyKeyword>())
                SetMovementFriction(EntityCharacterController.FrictionMode.GroundFriction);

            CharacterController.OnAirborneStateChanged(bIsAirborne);
        }

        /// <summary>
        /// Immaterial uses its own layer and walkable graph 2. Leaving the state restores the
        /// airborne or grounded layer.
        /// </summary>
        public void SetImmaterial(bool _bImmaterial)
        {
            if (bIsImmaterial == _bImmaterial)
                return;

            bIsImmaterial = _bImmaterial;

            if(bIsImmaterial)
            {
                SetCollisionLayer(m_entityConstants.ImmaterialLayer);
                SetWalkableGraph(2);
            }
            else
            {
                SetCollisionLayer(bIsAirborne ? m_entityConstants.AirborneLayer : m_entityConstants.GroundedLayer);
                // Leaving the immaterial state sets the walkable graph for the current airborne
                // state, like OnAirborneStateChanged.
                SetWalkableGraph(bIsAirborne ? 1 : 0);
            }
        }

        /// <summary>
        /// When the entity becomes incapacitated, the AI agent also drops its current target.
        /// </summary>
        public void SetIncapacitated(bool _bIncapacitated)
        {
            if (_bIncapacitated == bIncapacitated)
                return;

            bIncapacitated = _bIncapacitated;

            if (bTryGetSubComponent(out EntityAnimation animation))
                animation.SetBool(EntityAnimatorParameters.s_iIncapacitatedAnimParam, bIncapacitated);

            if(bIncapacitated && bTryGetSubComponent(out EntityAIAgent agent))
                agent.SetEntityTarget(null);
        }

        #endregion Physics Functions

        #region ILineOfSightObject

        /// <summary>
        /// Only core entities that are not player entities register. The visual data's flag decides
        /// whether they stay visible while out of line of sight.
        /// </summary>
        public void IRegisterLineOfSightObject()
        {
            if (DataSheetInstance.bIsCoreEntity && !bIsPlayerEntity)
            {
                MonoBehaviourSingleton<LineOfSightManager>.Instance.RegisterLineOfSightObject(this, DataSheetInstance.VisualDataSO.bDontHideWhileNotInLos);
            }
        }

        /// <summary>
        /// Works when the line of sight manager no longer exists.
        /// </summary>
        public void IUnregisterLineOfSightObject()
        {
            if (DataSheetInstance.bIsCoreEntity && !bIsPlayerEntity && MonoBehaviourSingleton<LineOfSightManager>.Instance != null)
            {
                MonoBehaviourSingleton<LineOfSightManager>.Instance.UnregisterLineOfSightObject(this);
            }
        }

        public Transform IGetLineOfSightReferencePoint()
        {
            return tVisualCenterAnchor;
        }

        /// <summary>
        /// Only core entities report on-screen changes, through a global event.
        /// </summary>
        public void IOnScreenStateChanged(bool _bIsOnScreen)
        {
            switch (DataSheet.eEntityType)
            {
                case EntityDataEnums.EntityType.CoreEntity:
                    MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new CoreEntityOnScreenChangedEvent(this, _bIsOnScreen));
                    break;
                case EntityDataEnums.EntityType.StaticEntity:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Skips requests that would not change visibility. Only entities whose static affiliation
        /// is Enemy can be hidden. For initialized enemies that trigger combat and are not
        /// companions, the entity manager is told when they enter or leave player line of sight.
        /// </summary>
        public void IEnableVisuals(bool _bEnable)
        {
            if (_bEnable == bRenderersVisible)
                return;

            if (!_bEnable && DataSheet.eAffiliation != EntityDataEnums.Affiliation.Enemy)
                return;

            EnableRenderers(_bEnable);

            if (DataSheet.eAffiliation == EntityDataEnums.Affiliation.Enemy)
            {
                if (bInitialized && !DataSheet.bDontTriggerCombat)
                {
                    if (DataSheetInstance.bIsCompanion)
                        return;

                    if (_bEnable)
                        MonoBehaviourSingleton<EntityManager>.Instance.OnEnemyEntityEnteredPlayerLoS(this);
                    else
                        MonoBehaviourSingleton<EntityManager>.Instance.OnEnemyEntityExitedPlayerLoS(this);
                }
            }
        }

        public GameObject IGetColliderGameObject()
        {
            return m_collisionHandler.gameObject;
        }

        public GameObject IGetParentGameObject()
        {
            return gameObject;
        }

        /// <summary>
        /// When the entity comes into sight and rendering is not blocked, it may raise the
        /// encounter event, shows itself, and flashes if hostile to the player. Otherwise it hides
        /// only when the line of sight manager says it should be hidden.
        /// </summary>
        public void IOnPlayerLineOfSightStateChanged(bool _bInLineOfSight)
        {
            if (_bInLineOfSight && !m_visualComponent.bRenderVisibilityBlocked)
            {
                if (DataSheet.UniquelyEncounteredInDungeonStatSO != null && GameStateManager.eGameState == GameStateManager.GameState.Dungeon)
                    OnEntityEncounteredInDungeon?.Invoke(DataSheet);

                IEnableVisuals(true);

                if (MonoBehaviourSingleton<EntityManager>.Instance.eGetEntityDisposition(DataSheetInstance.eAffiliation, EntityDataEnums.Affiliation.Player) == EntityDataEnums.Disposition.Hostile)
                    m_visualComponent.Visuals?.StartHostileLineOfSightVisibleFlash();
            }
            else
            {
                if (MonoBehaviourSingleton<LineOfSightManager>.Instance.bShouldEntityBeHidden(this))
                {
                    IEnableVisuals(false);
                }
            }
        }

        /// <summary>
        /// Blocking hides the renderers at once. Unblocking shows them only when the entity is on
        /// screen and in some player's line of sight.
        /// </summary>
        public void SetRenderVisibilityBlocked(bool _bBlocked)
        {
            m_visualComponent.SetRenderVisibilityBlocked(_bBlocked);

            // Force visibility state
            if (_bBlocked)
            {
                EnableRenderers(!_bBlocked);
            }
            else
            {
                // Instantly make renderer visible again after wall/visibility blocker is gone
                if (MonoBehaviourSingleton<LineOfSightManager>.Instance.bIsLineOfSightObjectOnScreen(this) && MonoBehaviourSingleton<LineOfSightManager>.Instance.bIsObjectInAnyPlayerLineOfSight(this))
                {
                    EnableRenderers(!_bBlocked);
                }
            }
        }

        #endregion ILineOfSightObject

        #region IObjectPoolable Members

        /// <summary>
        /// Forwards the pool's pre-spawn step to every sub-component.
        /// </summary>
        public void OnBeforeSpawn()
        {
            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnBeforeSpawn();
        }

        /// <summary>
        /// Unregisters from line of sight while DataSheetInstance still exists, lets the
        /// sub-components reset, then resets the flags, data sheet references, targeting states and
        /// movement overrides so the pooled object starts clean.
        /// </summary>
        public void OnBeforeRecycle()
        {
            IUnregisterLineOfSightObject();

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].OnBeforeRecycle();

            bInitialized = false;
            bDefeated = false;
            bDestroyed = false;
            bRenderersVisible = true;

            m_bCanDestroyGameObject = false;

            p_dataSheet = null;

            if (DataSheetInstance != null)
            {
                DataSheetInstance.Dispose();
                DataSheetInstance = null;
            }

            m_cachedEntityDataSheetInstance = null;
            m_cachedEntityMaterialData = null;

            eTargetingStateP1 = PlayerTargetingData.TargetingState.None;
            eTargetingStateP2 = PlayerTargetingData.TargetingState.None;

            m_liMovementPatternOverrides.Clear();

            bValidateRecyclingState();

            for (int i = 0; i < m_arSubComponents.Length; i++)
                m_arSubComponents[i].bValidateRecyclingState();
        }

        /// <summary>
        /// Runs the OnDestroy cleanup for inactive objects that the pool removes.
        /// </summary>
        public void OnPoolCulled()
        {
            if (!gameObject.activeInHierarchy)
                OnDestroy();
        }

        /// <summary>
        /// True only when there are no destroy dependencies, the entity is not possessed, airborne,
        /// immaterial or incapacitated, and the cursor is not snapped to an entity.
        /// </summary>
        private bool bValidateRecyclingState()
        {
            return m_hashDestroyDependencies.Count == 0 &&
                !bIsPossessed && !bIsAirborne && !bIsImmaterial && !bIncapacitated &&
                (EntityCursor == null || EntityCursor.CurrentSnapTargetEntity == null);
        }

        #endregion IObjectPoolable Members


        /// <summary>
        /// Does nothing when the companion state is unchanged. Companions block visual pool
        /// culling, and wall fade eligibility is re-evaluated.
        /// </summary>
        internal void SetCompanion(bool _bIsCompanion)
        {
            if (DataSheetInstance.bIsCompanion == _bIsCompanion)
                return;

            DataSheetInstance.bIsCompanion = _bIsCompanion;

            if (_bIsCompanion)
                SubComponent<EntityVisualComponent>().BlockVisualPoolCulling();
            else
                SubComponent<EntityVisualComponent>().UnblockVisualPoolCulling();

            m_collisionHandler.CanTriggerWallFadeChanged();
        }

        /// <summary>
        /// Does nothing for entities without a nesting component.
        /// </summary>
        public void AttachDynamicEntity(Entity _entity, EntitySleepMode _eEntitySleepMode)
        {
            if (!bTryGetSubComponent(out EntityNestingComponent nestingComponent))
                return;

            nestingComponent.AttachDynamicEntity(_entity, _eEntitySleepMode);
        }

        /// <summary>
        /// Detaches by the target's data sheet, not by the instance passed in.
        /// </summary>
        public void DetachNestedEntityOfDataSheet(Entity _entityTarget)
        {
            if (!bTryGetSubComponent(out EntityNestingComponent nestingComponent))
                return;

            nestingComponent.DetachNestedEntityOfDataSheet(_entityTarget.DataSheet);
        }

        /// <summary>
        /// Returns null when the entity has no nesting component.
        /// </summary>
        public List<Entity> DetachAllDynamicEntities()
        {
            if (!bTryGetSubComponent(out EntityNestingComponent nestingComponent))
                return null;

            return nestingComponent.DetachAllDynamicEntities();
        }
    }
}
