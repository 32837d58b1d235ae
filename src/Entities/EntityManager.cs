/*
 * Tracks spawned and scene entities in lists, ticks them every frame and works out whether the
 * player is in combat. SpawnEntity takes an entity from the object pooler, raises the before-spawn
 * event, initializes it, files it into the active list and the player or non-player sub-list, then
 * raises the spawned event. An EntityDestroyedEvent takes it out of those lists again, and
 * RecycleEntity hands it back to the pool that matches its type. Update, LateUpdate and
 * FixedUpdate pass ticks to each active entity and to MicroPropManager. Line-of-sight and aggro
 * notifications fill two sets, and whether those sets are empty decides entering or leaving combat
 * unless a forced state holds it.
 */
using ELLEDEX.Entities.PossessionSystem;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.SceneManagement;
using WelroRix.Extensions;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using LB_ObjectPooling.Unity;
using static ELLEDEX.Entities.EntityDataEnums;
using ELLEDEX.World;
using ELLEDEX.GameConstants;
using ELLEDEX.Entities.Props;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.PlayerProgression;
using ELLEDEX.Keywords;
using ELLEDEX.Entities.Visuals;
using ELLEDEX.GameState;
using ELLEDEX.EntityAffiliations;
using UnityEngine.Assertions;
using ELLEDEX.EntityAbilities.Spells;
using ELLEDEX.EntityStatSystem;

namespace ELLEDEX.Entities
{
    //This class keeps track of all entities in world.
    //It manages generic entity events.
    public class EntityManager : MonoBehaviourSingleton<EntityManager>, IOrderedInitializable
    {
        /// <summary>
        /// Pool prefab for static entities, also used as the pool key when RecycleEntity returns a
        /// StaticEntity.
        /// </summary>
        [SerializeField]
        private Entity p_staticEntity;
        /// <summary>
        /// Pool prefab for core entities, also their pool key when recycling.
        /// </summary>
        [SerializeField]
        private Entity p_agentEntity;

        /// <summary>
        /// Affiliation table that eGetEntityDisposition asks for the disposition between two
        /// affiliations.
        /// </summary>
        [SerializeField]
        private EntityAffiliation m_entityAffiliations;

        /// <summary>
        /// Prefab cloned by GetCursorInstance.
        /// </summary>
        [SerializeField]
        private EntityCursor p_entityCursor;

        /// <summary>
        /// Set by SetEntityRenderersDirty, so any number of renderer changes in one frame raise
        /// only one visibility event in the next Update.
        /// </summary>
        private bool m_bEntityRenderersDirty = false;
        /// <summary>
        /// Built once in OrderedAwake with a null argument and reused for every trigger instead of
        /// being allocated each time.
        /// </summary>
        private AnyEntityRendererEnabledStateChangedEvent m_entityVisibilityChangedEvent;

        /// <summary>
        /// Only entities created through SpawnEntity are added here; InitAddEntities fills just the
        /// active lists.
        /// </summary>
        [DebugWatch]
        private List<Entity> m_liAllEntities = new List<Entity>();
        /// <summary>
        /// Every entity in this list is ticked in Update and FixedUpdate; each one also sits in
        /// exactly one of the two sub-lists below.
        /// </summary>
        [DebugWatch]
        private List<Entity> m_liActiveEntities = new List<Entity>();
        /// <summary>
        /// Active entities whose tag was not "Player" when they were added.
        /// </summary>
        [DebugWatch]
        private List<Entity> m_liActiveNonPlayerEntities = new List<Entity>();
        /// <summary>
        /// Active entities tagged "Player" when they were added.
        /// </summary>
        [DebugWatch]
        private List<Entity> m_liActivePlayerEntities = new List<Entity>();
        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions and removals.
        /// </summary>
        public List<Entity> liActiveEntities => m_liActiveEntities;
        public List<Entity> liActivePlayerEntities => m_liActivePlayerEntities;

       
        public void OrderedAwake(OrderedInitializer.InitializationCallback _finishedCallback)
        {
            // Created before the singleton is registered, so the event object exists before any
            // other code can reach the instance.
            m_entityVisibilityChangedEvent = new AnyEntityRendererEnabledStateChangedEvent(null);

            //Create Singleton instance of this game object
            CreateInstance();//Does not persist for scene activation since it's within subscenes.
            // Tells the ordered initializer to continue; the null check skips this when no
            // callback was passed.
            _finishedCallback?.Invoke();
        }

        /// <summary>
        /// Has no work in the start phase but still invokes the callback so the ordered sequence
        /// can go on.
        /// </summary>
        public void OrderedStart(OrderedInitializer.InitializationCallback _finishedCallback)
        {
            _finishedCallback?.Invoke();
        }

        private void Start() {
            // Destroyed entities drop out of the lists through this handler; the other two
            // handlers reset the combat sets.
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityDestroyedEvent>(OnEntityDestroyed);
            UnityEventManager<WorldEvent>.Instance.AddListener<PortalEnteredEvent>(OnPortalEntered);
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityBecameCompanionEvent>(OnEntityBecameCompanionChanged);

        }

        protected override void OnDestroy()
        {
            // Instance is null-checked because the event managers may already be gone during
            // teardown.
            UnityEventManager<EntityEvent>.Instance?.RemoveListener<EntityDestroyedEvent>(OnEntityDestroyed);
            UnityEventManager<WorldEvent>.Instance?.RemoveListener<PortalEnteredEvent>(OnPortalEntered);
            UnityEventManager<EntityEvent>.Instance?.RemoveListener<EntityBecameCompanionEvent>(OnEntityBecameCompanionChanged);
            base.OnDestroy();
            // Clears static state after the singleton teardown, so a reloaded scene does not keep
            // combat-state handlers or entity statics from this instance.
            ClearStatics();
        }


        /// <summary>
        /// 
        /// UPDATE ENTITIES
        /// 
        /// </summary>
        
        private void Update() {
            // The flag is cleared before triggering, so a SetEntityRenderersDirty call made by a
            // listener schedules one more event next frame.
            if (m_bEntityRenderersDirty) {
                m_bEntityRenderersDirty = false;
                UnityEventManager<EntityEvent>.Instance.TriggerEvent(m_entityVisibilityChangedEvent);

            }
            // Entities are ticked before micro props in every frame.
            UpdateEntities(Time.deltaTime);
            MicroPropManager.UpdateProps(Time.deltaTime);
        }

        
        private void LateUpdate()
        {
            MicroPropManager.LateUpdateProps();
        }

        private void FixedUpdate() {
            FixedUpdateEntities(Time.fixedDeltaTime);
            MicroPropManager.FixedUpdateProps();
        }

        private void UpdateEntities(float _fDeltaTime) {
            // Count is read again on each pass, so entities appended during an update are ticked
            // in the same frame.
            for (int i = 0; i < m_liActiveEntities.Count; i++) {
                m_liActiveEntities[i].OnUpdate(_fDeltaTime);
            }
        }

        private void FixedUpdateEntities(float _fFixedDeltaTime) {
            for (int i = 0; i < m_liActiveEntities.Count; i++) {
                m_liActiveEntities[i].OnFixedUpdate(_fFixedDeltaTime);
            }
        }


        /// <summary>
        /// 
        /// ADD / REMOVE ENTITY
        /// 
        /// </summary>
        
        //Adds all levels scene entities which are enabled on runtime.
        public void InitAddEntities(IList<Entity> _liEntities) {
            // AddEntityToActiveList skips entities that are already active, so passing an entity
            // twice is harmless.
            for (int i = 0; i < _liEntities.Count; i++) {
                AddEntityToActiveList(_liEntities[i]);
            }
        }
        
        /// <summary>
        /// Asks player controllers 0 and 1 in turn; a missing controller counts as not locking, and
        /// the first lock found returns true.
        /// </summary>
        public bool bIsEntityHardLockedByAnyPlayer(Entity _entity) {
            //Check player 0
            PlayerEntityController playerController = EntityPossessionManager.Instance.GetPlayerController(0);
            if (playerController != null && playerController.bIsEntityHardLockedByPlayer(_entity)) return true;

            //Check player 1
            playerController = EntityPossessionManager.Instance.GetPlayerController(1);
            if (playerController != null && playerController.bIsEntityHardLockedByPlayer(_entity)) return true;

            return false;
        }

        /// <summary>
        /// Only sets the flag; the event is raised at the start of the next Update.
        /// </summary>
        public void SetEntityRenderersDirty() {
            m_bEntityRenderersDirty = true;
        }

        public Entity SpawnNestedEntity(EntityDataSheet _dataSheet, Vector3 _v3SpawnPosition, Quaternion _qRotation, Scene _parentScene, EntitySpawnCause _eSpawnCause = EntitySpawnCause.None)
        {
            // Only CoreEntity sheets spawn here, and always Asleep, so SpawnCoreEntity skips agent
            // possession; any other type returns null without spawning anything.
            switch (_dataSheet.eEntityType)
            {
                case EntityDataEnums.EntityType.CoreEntity: return SpawnCoreEntity(_dataSheet, _v3SpawnPosition, _qRotation, EntitySleepMode.Asleep, _parentScene, _eSpawnCause: _eSpawnCause);
                default:                                    return null;
            }
        }

        public Entity SpawnEntity(EntityDataSheet _dataSheet, Transform _tSpawnPoint, Vector3 _v3SpawnOffset, Scene _parentScene, EntityVisualData _visualOverride = null, EntitySpawnCause _eSpawnCause = EntitySpawnCause.None)
        {
            // The offset is added in world space and is not rotated by the spawn point: a point at
            // (2,0,5) with offset (0,1,0) spawns at (2,1,5) using the point's rotation.
            return SpawnEntity(_dataSheet, _tSpawnPoint.position + _v3SpawnOffset, _tSpawnPoint.rotation, _parentScene, _visualOverride, _eSpawnCause);
        }

        public Entity SpawnEntity(EntityDataSheet _dataSheet, Vector3 _v3SpawnPosition, Quaternion _qRotation, Scene _parentScene, EntityVisualData _visualOverride = null, EntitySpawnCause _eSpawnCause = EntitySpawnCause.None)
        {
            // Core entities spawn awake and static entities use their own path; any other type
            // returns null.
            switch (_dataSheet.eEntityType) {
                case EntityDataEnums.EntityType.CoreEntity: return SpawnCoreEntity(_dataSheet, _v3SpawnPosition, _qRotation, EntitySleepMode.NotAsleep, _parentScene, _visualOverride, _eSpawnCause);
                case EntityDataEnums.EntityType.StaticEntity: return SpawnStaticEntity(_dataSheet, _v3SpawnPosition, _qRotation, _parentScene, _visualOverride, _eSpawnCause);
                default: return null;
            }
        }

        private Entity SpawnStaticEntity(EntityDataSheet _dataSheet, Vector3 _v3SpawnPosition, Quaternion _qRotation, Scene _parentScene, EntityVisualData _visualOverride = null, EntitySpawnCause _eSpawnCause = EntitySpawnCause.None)
        {
            Entity entity = SpawnEntity(p_staticEntity, _dataSheet, _v3SpawnPosition, _qRotation, true, true, EntitySleepMode.NotAsleep, _parentScene, _visualOverride, _eSpawnCause: _eSpawnCause);
            // This runs after the spawn events inside SpawnEntity, so listeners of those events
            // run before the layer from the data sheet is applied.
            entity.SetCollisionLayer(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConstants.GetStaticEntityLayer(_dataSheet.StaticEntityLayer));
            return entity;
        }
         
        private Entity SpawnCoreEntity(EntityDataSheet _dataSheet, Vector3 _v3SpawnPosition, Quaternion _qRotation, EntitySleepMode _eEntityUpdateMode, Scene _parentScene, EntityVisualData _visualOverride = null, EntitySpawnCause _eSpawnCause = EntitySpawnCause.None)
        {
            Entity entity = SpawnEntity(p_agentEntity, _dataSheet, _v3SpawnPosition, _qRotation, true, true, _eEntityUpdateMode, _parentScene, _visualOverride, _eSpawnCause);
            
            // Only awake entities without InanimateKeyword are given to the AI agent; nested
            // (asleep) and inanimate ones stay unpossessed here.
            if (_eEntityUpdateMode == EntitySleepMode.NotAsleep && !entity.bHasKeyword<InanimateKeyword>())
            {
                EntityPossessionManager.Instance.AgentPossessEntity(entity);
            }
            
            return entity;
        }

        private Entity SpawnEntity(Entity _prefab, EntityDataSheet _dataSheet, Vector3 _v3SpawnPosition, Quaternion _qRotation,
            bool _bInvokeSpawnEvents, bool _bAddToActiveList, EntitySleepMode _eEntityUpdateMode,
            Scene _parentScene, EntityVisualData _visualOverride = null, EntitySpawnCause _eSpawnCause = EntitySpawnCause.None)
        {
            // The pooler supplies the instance already placed at the given position and rotation;
            // it is not yet initialized with the data sheet.
            Entity entity = UnityObjectPooler.Spawn(_prefab, _v3SpawnPosition, _qRotation);

            if (_bInvokeSpawnEvents) {
                // Fires before Initialize, so listeners get an entity that has not yet received
                // its data sheet.
                BeforeEntitySpawnedEvent onBeforeEntitySpawned = new BeforeEntitySpawnedEvent(entity, _eSpawnCause);
                UnityEventManager<EntityEvent>.Instance.TriggerEvent(onBeforeEntitySpawned);
            }

            // Initialize runs before the list inserts, so the "Player" tag check in
            // AddEntityToActiveList sees the entity after initialization.
            entity.Initialize(_dataSheet, _visualOverride, _eEntityUpdateMode);
            m_liAllEntities.Add(entity);
            if (_bAddToActiveList) AddEntityToActiveList(entity);

            if (_bInvokeSpawnEvents) {
                // Fires last, once the entity is initialized and already listed as active.
                EntitySpawnedEvent onEntitySpawnedEvent = new(entity, _eSpawnCause);
                UnityEventManager<EntityEvent>.Instance.TriggerEvent(onEntitySpawnedEvent);
            }
            return entity;
        }

        /// <summary>
        /// DESPAWNING
        /// </summary>
        public void DespawnAllActiveNonPlayerEntities(EntityDestroyData _destroyData)
        {
            // Goes from the end so that, if DestroyEntity leads to an EntityDestroyedEvent and
            // OnEntityDestroyed removes the entity from this list, the entries not yet visited
            // keep their indices.
            for (int i = m_liActiveNonPlayerEntities.Count -1; i >= 0; i--)
            {
                Entity entity = m_liActiveNonPlayerEntities[i];

                // The Unity null comparison also skips objects that were destroyed but are still
                // referenced.
                if (entity == null)             continue;
                if (entity.bDestroyed)          continue;

                if (entity.DataSheetInstance.bIsCompanion)    continue;//Does not kill player followers.

                entity.DestroyEntity(_destroyData, true);
            }
        }
        
        #region Recycling
        internal void RecycleEntity(Entity _entity)
        {
            // The entity's type picks the pool key; types other than CoreEntity and StaticEntity
            // throw NotImplementedException.
            Entity entityPool = _entity.DataSheet.eEntityType switch
            {
                EntityType.CoreEntity => p_agentEntity,
                EntityType.StaticEntity => p_staticEntity,
                _ => throw new System.NotImplementedException()
            };

            // If the matching prefab field is unassigned, the entity is not handed to the pooler.
            if (entityPool != null) UnityObjectPooler.Recycle(entityPool, _entity);
        }
        #endregion

        public void AddEntityToActiveList(Entity _entity) {
            // Linear Contains check, so an entity already active is not added twice to any list.
            if (!m_liActiveEntities.Contains(_entity))
            {
                m_liActiveEntities.Add(_entity);
                // The tag is read only here, so an entity whose tag changes later stays in the
                // sub-list it first joined.
                if (_entity.CompareTag("Player"))        m_liActivePlayerEntities.Add(_entity);
                else                                     m_liActiveNonPlayerEntities.Add(_entity);
            }
        }
        
        void OnEntityDestroyed(EntityDestroyedEvent _eventArgs)
        {
            RemoveEntityFromActiveList(_eventArgs.m_entitySender);
        }

        private void RemoveEntityFromActiveList(Entity _entity) {
            // Removes from every list; an entity that is in none of them leaves all lists
            // unchanged.
            m_liAllEntities.Remove(_entity);
            m_liActiveEntities.Remove(_entity);
            // Checks the player list first and only falls back to the non-player list when the
            // entity is not found there.
            int iIndex = m_liActivePlayerEntities.IndexOf(_entity);
            if (iIndex >= 0) m_liActivePlayerEntities.RemoveAt(iIndex);
            else m_liActiveNonPlayerEntities.Remove(_entity);
        }

        /// <summary>
        /// 
        /// AFFILIATIONS > DISPOSITION
        /// 
        /// </summary>
        public Disposition eGetEntityDisposition(Entity _entityA, Entity _entityB)
        {
            // Uses each entity's runtime data sheet instance, so affiliation changes made at
            // runtime are respected; the argument order is passed through unchanged.
            return eGetEntityDisposition(_entityA.DataSheetInstance.eAffiliation, _entityB.DataSheetInstance.eAffiliation);
        }
        public Disposition eGetEntityDisposition(Affiliation _eAffiliationA, Affiliation _eAffiliationB)
        {
            return m_entityAffiliations.eGetDisposition(_eAffiliationA, _eAffiliationB);
        }

        /// <summary>
        /// 
        /// COMBAT STATES
        /// 
        /// </summary>
        [DebugWatch]
        private HashSet<Entity> m_hashEntitiesInPlayerLoS = new HashSet<Entity>();
        /// <summary>
        /// Hash sets make repeated enter notifications for the same entity count once, and removing
        /// an entity that is absent has no effect.
        /// </summary>
        [DebugWatch]
        private HashSet<Entity> m_hashEntitiesInAggroState = new HashSet<Entity>();
        public bool bPlayerInCombat => m_bPlayerInCombat;
        [DebugWatch]
        private bool m_bPlayerInCombat = false;
        /// <summary>
        /// While true, bShouldEnterCombat and bShouldExitCombat both return false, so only
        /// ForcePlayerCombatState changes the state.
        /// </summary>
        private bool m_bCombatStateForced = false;
        /// <summary>
        /// Static, so it is cleared in ClearStatics when the manager is destroyed.
        /// </summary>
        public static event System.Action<bool> OnPlayerCombatStateChanged;

        
        public void OnEnemyEntityEnteredPlayerLoS(Entity _entity)
        {
            // Entities with CompanionKeyword never count toward combat.
            if (_entity.bHasKeyword<CompanionKeyword>())
                return;
            
            //Set cache
            m_hashEntitiesInPlayerLoS.Add(_entity);

            //Enter Combat State
            if (bShouldEnterCombat()) EnterCombat();
        }

        /// <summary>
        /// For example, with two enemies in line of sight and none in aggro, the first exit leaves
        /// a count of 1 and combat holds; the second exit empties both sets and leaves combat.
        /// </summary>
        public void OnEnemyEntityExitedPlayerLoS(Entity _entity)
        {
            //Set cache
            m_hashEntitiesInPlayerLoS.Remove(_entity);

            //Exit combat state
            if (bShouldExitCombat()) ExitCombat();
        }

        public void OnEnemyEntityEnterAggroState(Entity _entity)
        {
            if (_entity.bHasKeyword<CompanionKeyword>())
                return;
            
            //Set cache
            m_hashEntitiesInAggroState.Add(_entity);

            //Enter Combat State
            if (bShouldEnterCombat()) EnterCombat();
        }

        public void OnEnemyEntityExitAggroState(Entity _entity)
        {
            //Set cache
            m_hashEntitiesInAggroState.Remove(_entity);

            //Exit combat state
            if (bShouldExitCombat()) ExitCombat();
        }

        /// <summary>
        /// 
        /// SUB METHODS
        /// 
        /// </summary>
        private void OnPortalEntered(PortalEnteredEvent _event)
        {
            // Clears both sets and leaves combat; m_bCombatStateForced is only logged and is not
            // reset here.
            if (m_bPlayerInCombat)
            {
                Debug.LogError("Player was in combat when he entered a portal. This should not happen." +
                    string.Format("m_iEnemyEntitiesInPlayerLoS: {0}", m_hashEntitiesInPlayerLoS.Count) +
                    string.Format("m_iEnemyEntitiesInAggroState {0}", m_hashEntitiesInAggroState.Count) + 
                    string.Format("m_bCombatStateForced : {0}. Restting values to 0.", m_bCombatStateForced));
                m_hashEntitiesInPlayerLoS.Clear();
                m_hashEntitiesInAggroState.Clear();
                ExitCombat();
            }
        }
        
        /// <summary>
        /// Drops the new companion from both sets so it no longer keeps the player in combat, then
        /// checks whether combat can end.
        /// </summary>
        private void OnEntityBecameCompanionChanged(EntityBecameCompanionEvent _event) {
            //Handle this just to prevent any non player entities becoming companions while still 
            // be counted towards combat state
            m_hashEntitiesInPlayerLoS.Remove(_event.m_entitySender);
            m_hashEntitiesInAggroState.Remove(_event.m_entitySender);

            if (bShouldExitCombat()) ExitCombat();
        }

        private bool bShouldEnterCombat()
        {
            // Returning early when already in combat keeps repeated enter notifications from
            // calling EnterCombat again.
            if (m_bPlayerInCombat)              return false;
            if (m_bCombatStateForced)           return false;

            // In the hub, enemies are still recorded in the sets but never start combat from here.
            if (GameStateManager.bInHub)        return false;

            // Either set is enough to start combat, while leaving needs both to be empty.
            return  m_hashEntitiesInPlayerLoS.Count > 0 || 
                    m_hashEntitiesInAggroState.Count > 0;                
        }

        private bool bShouldExitCombat()
        {
            if (!m_bPlayerInCombat)             return false;
            if (m_bCombatStateForced)           return false;

            return m_hashEntitiesInPlayerLoS.Count == 0 && m_hashEntitiesInAggroState.Count == 0;
        }

        private void EnterCombat()
        {
            SetPlayerInCombat(true);
        }

        private void ExitCombat()
        {
            SetPlayerInCombat(false);
        }

        /// <summary>
        /// The forced flag follows the requested state: forcing true locks combat on, and forcing
        /// false unlocks it and leaves combat even if the sets are not empty, until the next enter
        /// notification re-enters.
        /// </summary>
        public void ForcePlayerCombatState(bool _bPlayerInCombat)
        {
            m_bCombatStateForced = _bPlayerInCombat;
            SetPlayerInCombat(_bPlayerInCombat);
        }

        private void SetPlayerInCombat(bool _bPlayerInCombat)
        {
            // Listeners are only called on a real change, so repeated enter or exit calls raise no
            // events.
            if (_bPlayerInCombat == m_bPlayerInCombat)          return;
            m_bPlayerInCombat = _bPlayerInCombat;
            OnPlayerCombatStateChanged?.Invoke(m_bPlayerInCombat);
        }


        #region CLEAR STATICS
        private static void ClearStatics()
        {
            // Dropping every subscriber prevents handlers from a previous scene from being invoked
            // later.
            OnPlayerCombatStateChanged = null;

            Entity.ClearStatics();
            EntityProgressionInitializer.ClearStatics();
        }
        #endregion
        internal EntityCursor GetCursorInstance()
        {
            // Instantiated rather than pooled, then moved into the manager's own scene so it is
            // unloaded along with that scene.
            EntityCursor cursorInstance = Instantiate(p_entityCursor);
            SceneManager.MoveGameObjectToScene(cursorInstance.gameObject, gameObject.scene);
            return cursorInstance;
        }

        #region Entity Agent
        public void EnableAgents()
        {
            // Sets a static flag, so the change applies to every AI agent at once.
            EntityAIAgent.s_bAIEnabled = true;
        }

        public void DisableAgents()
        {
            EntityAIAgent.s_bAIEnabled = false;
        }
        #endregion

        /// <summary>
        /// Passed through to the before-spawn and spawned events so listeners can tell what caused
        /// a spawn.
        /// </summary>
        public enum EntitySpawnCause
        {
            None = 0,
            Shop = 1,
            Effect = 2,
        }
    }
}
