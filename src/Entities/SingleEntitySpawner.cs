/*
 * Spawns one entity from a data sheet at this object's pose, follows it through defeat, restore
 * and destruction, and can respawn it after a delay. Spawning starts from Initialize once
 * CoreSceneInitializer calls back, or from SetSeedData, which first derives a seed for the entity
 * and predetermines its drops. In the dungeon the spawner registers as scene dependant, so
 * unloading its scene freezes, hides and stops the AI of the entity and loading reverses this;
 * companions are left alone. Entity event listeners are added on each spawn and removed, together
 * with the public callbacks, on a destroy that is not a scene unload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Entities.Visuals;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;
using ELLEDEX.Keywords;
using ELLEDEX.SceneManagement;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using EffectGroup = ELLEDEX.Entities.Effects.EffectGroup;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// ExecuteAlways makes Awake and OnDestroy run in edit mode too, which is why OnDestroy checks
    /// for play mode while the fixed update subscription is paired in both modes.
    /// </summary>
    [ExecuteAlways]
    [SelectionBase, MovedFrom(false, null, "EntitySystem.Debug")]
    public class SingleEntitySpawner : MonoBehaviour, ISceneDependantBehaviour
    {
        #region Enums

        /// <summary>
        /// Only Random changes the visual inside SpawnEntity; for the other values the spawner uses
        /// m_currentVisualData as it stands.
        /// </summary>
        public enum VisualSelectionType
        {
            Base,
            Variant,
            Random
        }

        #endregion

        #region Inspector Members

        [SerializeField] private EntityDataSheet m_dataSheet;
        [SerializeField] private bool m_bCopySpawnerPositionAndRotation;
        [SerializeField] private VisualSelectionType m_eVisualSelectionType;
        [SerializeField] private EntityVisualData m_visualVariant;
        /// <summary>
        /// Visual passed to EntityManager.SpawnEntity; overwritten by random selection or
        /// SetVisualVariantExternal before a spawn.
        /// </summary>
        [SerializeField, HideInInspector] private EntityVisualData m_currentVisualData;
        private bool m_bRefreshSpawnerPreview = false;

        /// <summary>
        /// Passed to EntityManager.SpawnEntity together with this transform; the teleport on each
        /// fixed update does not add it.
        /// </summary>
        [SerializeField] private Vector3 m_v3SpawnOffset;
        [SerializeField] private bool m_bSpawnOnStart = true;

        /// <summary>
        /// When set, a destroy for any reason other than a scene unload schedules SpawnEntity after
        /// m_fRespawnDelay; BlockRespawn clears it.
        /// </summary>
        [SerializeField] private bool m_bRespawnEntity;
        [SerializeField] private float m_fRespawnDelay;

        [SerializeField] private bool m_bOverrideEntityAffiliation;

        [SerializeField] private EntityDataEnums.Affiliation m_eOverrideAffiliation = EntityDataEnums.Affiliation.PlayerAlly;

        [SerializeField] private bool m_bAddEntityTierOffset;
        /// <summary>
        /// Passed to ModifyEntityTier on the spawned entity's data sheet instance, only when
        /// m_bAddEntityTierOffset is set.
        /// </summary>
        [SerializeField] private int m_iEntityTierOffset;

        [SerializeField, Tooltip("If true, prevents the registration of the " +
                                 "to-be-spawned-entity by the single entity spawner as scene dependant. Depedenancy" +
                                 " work as follow: When the dependant scene is unloaded, the entity will be 'disabled'. " +
                                 "When the dependant scene is loaded, the entity will be 'enabled'. " +
                                 "Should be false for single entity spawner in the dungeon that spawn on start. " +
                                 "Can be true in the dungeon for some cases: F.e. tutorial rooms, which can not be " +
                                 "exited unless the entity is defeated")]
        private bool m_bDontRegisterSceneDependantBehaviour;

        /// <summary>
        /// Checked in SpawnEntity against the first active player entity; a list without conditions
        /// lets spawning proceed.
        /// </summary>
        [SerializeField] private EntityDataConditionList m_spawnConditions = new EntityDataConditionList();

        #endregion

        #region Members

        public bool bSpawnOnStart { get { return m_bSpawnOnStart; } }
        
        [DebugWatch] public Entity SpawnedEntity { get; private set; }
        public bool bEntityDefeated { get; private set; }
        public bool bEntityDestroyed { get; private set; }

        /// <summary>
        /// Public callbacks fired only for this spawner's entity; DisposeEvents sets all three to
        /// null, so subscribers must add themselves again after a respawn.
        /// </summary>
        public Action EntityDefeatedEvent;
        public Action EntityRestoredEvent;
        public Action EntityDestroyedEvent;

        public EntityDataSheet DataSheet { get => m_dataSheet; }
        
        /// <summary>
        /// Set at registration from m_bSpawnOnStart and consumed by the next SpawnEntity, which
        /// then starts the entity in the unloaded state.
        /// </summary>
        private bool m_bSpawnEntityAsDependantSceneUnloaded;
        private bool m_bDependantSceneLoaded;
        /// <summary>
        /// Records whether FreezePosition was added by OnDependantSceneUnloaded, so
        /// DisposeSpawnedEntity removes it before the entity is released.
        /// </summary>
        private bool m_bAddedRigidbodyConstraint;

        /// <summary>
        /// Spawner seed from SetSeedData, also used for random visuals; m_entitySeedData is derived
        /// from it for the entity itself.
        /// </summary>
        private RandomSeedData m_seedData;
        private RandomSeedData m_entitySeedData;

        private bool m_bBlockSpawnOnStart = false;

        /// <summary>
        /// Kept so BlockRespawn can stop a pending respawn.
        /// </summary>
        private Coroutine m_respawnCoroutine;
        #endregion

        #region Unity Methods

        /// <summary>
        /// In play mode this drops listeners and the entity; in both modes it removes the fixed
        /// update hook that Awake added.
        /// </summary>
        void OnDestroy()
        {
            if (Application.IsPlaying(gameObject))
            {
                DisposeEvents();
                if (SpawnedEntity != null)
                {
                    DisposeSpawnedEntity();
                }
            }

            if (m_bCopySpawnerPositionAndRotation)
            {
                // Unsubscribes under the same flag that Awake subscribed with.
                EntityCollisionManager.OnFixedUpdate -= TeleportEntityOnFixedUpdate;
            }
            
        }

        void Awake()
        {
            TryRegisterSceneDependantBehaviour();

            if (m_bCopySpawnerPositionAndRotation)
            {
                // Keeps the entity pinned to the spawner's pose each time EntityCollisionManager
                // raises OnFixedUpdate.
                EntityCollisionManager.OnFixedUpdate += TeleportEntityOnFixedUpdate;
            }
        }

        void Start()
        {
            // Spawning waits for the core scene initializer instead of happening in Start
            // directly.
            CoreSceneInitializer.AddInitializedListener(Initialize);
        }

        private void TeleportEntityOnFixedUpdate()
        {
            if (SpawnedEntity != null)
            {
                // Teleports through the character controller's movement using the spawner's own
                // position and rotation; m_v3SpawnOffset is not applied here.
                SpawnedEntity.SubComponent<EntityCharacterController>().CharacterMovement.Teleport(transform.position, transform.rotation);
            }
        }

        #endregion

        #region Spawning

        private void DisposeSpawnedEntity()
        {
            // Undoes the freeze from OnDependantSceneUnloaded so the entity is not released while
            // still frozen.
            if (m_bAddedRigidbodyConstraint)
            {
                SpawnedEntity.RemoveRigidbodyConstraints(RigidbodyConstraints.FreezePosition);
                m_bAddedRigidbodyConstraint = false;
            }

            // Destroy function is called from DLC behaviour when going to main menu, so entity may be destroyed, if thats the caase dont call destroy, since that may cause issues down the line
            if (!bEntityDestroyed && !SpawnedEntity.DataSheetInstance.bIsCompanion)
            {
                // Companions and already-destroyed entities are only released, not destroyed; when
                // OnBeforeEntityDestroyed calls this, bEntityDestroyed is already true, so
                // DestroyEntity is not called a second time.
                SpawnedEntity.DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.SceneUnloaded), true);
            }

            // Clearing the reference is what allows SpawnEntity to spawn again.
            SpawnedEntity = null;
        }

        private void TryRegisterSceneDependantBehaviour()
        {
            if (m_bDontRegisterSceneDependantBehaviour)
            {
                return;
            }

            // if in play mode and not registered add this object to the scene dependant behaviour collection
            // registering it before, would mean, that when the level is first loaded, the dependant scenes are not loaded
            // therefore it would be marked as unloaded
            // it needs to be registered if the scene in which this is is loaded in the editor, otherwise it wont get booted correctly
            if (GameStateManager.eGameState == GameStateManager.GameState.Dungeon)
            {
                // The null-conditional invoke means nothing is registered if no handler is
                // attached to the static event.
                ISceneDependantBehaviour.s_registerSceneDependantObjectEvent?.Invoke(this);
            }
        }

        public void OnSceneDependantBehaviourRegistered()
        {
            // Only spawners that spawn on start mark their first entity to begin unloaded; see the
            // end of SpawnEntity.
            m_bSpawnEntityAsDependantSceneUnloaded = m_bSpawnOnStart;
        }

        public void OnDependantSceneLoaded()
        {
            // Recorded even when there is no entity to update.
            m_bDependantSceneLoaded = true;

            // only revive the entity when there is one to revive or the entity is not a companion
            if (SpawnedEntity == null || SpawnedEntity.bHasKeyword<CompanionKeyword>())
            {
                return;
            }
            
            // Reverses each step of OnDependantSceneUnloaded except the removed effect groups,
            // which are not restored.
            SpawnedEntity.RemoveRigidbodyConstraints(RigidbodyConstraints.FreezePosition);
            m_bAddedRigidbodyConstraint = false;
            SpawnedEntity.EnableRenderers(true);
            if (SpawnedEntity.bTryGetSubComponent(out EntityAIAgent aiAgent))
            {
                aiAgent.m_bLocalAIEnabled = true;
            }
            SpawnedEntity.SetSceneOfEntityLoadedState(true);
        }

        public void OnDependantSceneUnloaded()
        {
            m_bDependantSceneLoaded = false;

            // only revive the entity when there is one to revive or the entity is not a companion
            if (SpawnedEntity == null || SpawnedEntity.bHasKeyword<CompanionKeyword>())
            {
                return;
            }
            // Effect groups are removed with RemovedByEffect as the reason before the entity is
            // frozen and hidden.
            SpawnedEntity.RemoveAllEffectGroups(new EffectGroup.EntityEffectRemovalData(EffectGroup.EntityEffectRemovalData.RemovalReason.RemovedByEffect), null, false, true);

            // FreezePosition, disabled renderers and disabled local AI leave the entity in place
            // but inert until the scene loads again.
            SpawnedEntity.AddRigidbodyConstraints(RigidbodyConstraints.FreezePosition);
            m_bAddedRigidbodyConstraint = true;
            SpawnedEntity.EnableRenderers(false);
            if (SpawnedEntity.bTryGetSubComponent(out EntityAIAgent aiAgent))
            {
                aiAgent.m_bLocalAIEnabled = false;
            }
            SpawnedEntity.SetSceneOfEntityLoadedState(false);
        }

        public void DisableSpawnOnStart()
        {
            // Only Initialize reads this flag; SpawnEntity called directly, from SetSeedData or
            // from a respawn ignores it.
            m_bBlockSpawnOnStart = true; 
            DebugWriter.AddDebugLine("SEED-SES: Disabled spawn on start for single entity spawner " + gameObject.name);
        }

        public void SetSeedData(RandomSeedData _seedData, bool _bOnlyInitialize)
        {
            m_seedData = _seedData;
            // Based on this spawners seed, create another seed for the entity to be spawned
            m_entitySeedData = new RandomSeedData(m_seedData.RandomInstance.Next(), m_seedData.strSeedVisual);
            
            DebugWriter.AddDebugLine($"SEED-SES: Setting seed of single entity spawner {gameObject.name} to: {m_seedData.iSeed}/{m_seedData.strSeedVisual}");
            
            DebugWriter.AddDebugLine($"SEED-SES: Created seed for entity {m_dataSheet.strDebugName} that will be spawned by SES {gameObject.name} to: {m_entitySeedData.iSeed}/{m_entitySeedData.strSeedVisual}");
            DebugWriter.AddDebugLine($"SEED-SES: Invoking TryPretermineDrops() of DropManager for {m_dataSheet.strDebugName} and seed {m_entitySeedData.iSeed}/{m_entitySeedData.strSeedVisual}");
            
             // Predetermine the drop information for this entity based on the same calculation as if the entity had died
             // By setting the RNG of the drop manager to the appropriate method.
             // We have to do this here since the drop manager is a nondeterministic class and it will be called on restart in the original environment state
            MonoBehaviourSingleton<DropManager>.Instance.TryPredetermineDrops(m_dataSheet, m_entitySeedData);
            
            // With _bOnlyInitialize the seeds and drops are prepared now, and a later SpawnEntity
            // call uses the stored entity seed.
            if (!_bOnlyInitialize)
            {
                SpawnEntity();
            }
        }

        private void SetEntitySeed()
        {
            // Spawners never given seed data reach this branch, and no seed is set on the entity.
            if (m_entitySeedData == null)
            {
                DebugWriter.AddDebugLine($"SEED-SES: CAUTION: (INTENTIONAL) MISSING SEED FOR ENTITY {SpawnedEntity.gameObject.name} SPAWNED BY SES {this.gameObject.name}. ");
                return;
            }
            
            DebugWriter.AddDebugLine($"SEED-SES: Setting seed of entity {SpawnedEntity.gameObject.name} spawned by SES {this.gameObject.name} to: {m_entitySeedData.iSeed}/{m_entitySeedData.strSeedVisual}");
            SpawnedEntity.SetSeedData(m_entitySeedData);
        }

        private void Initialize()
        {
            if (m_bSpawnOnStart && !m_bBlockSpawnOnStart)
            {
                SpawnEntity();
            }
        }

        public void SpawnEntity()
        {
            if (m_dataSheet == null)
            {
                Debug.LogWarning("Entity Spawner does not have a DataSheet set!", this);
                return;
            }

            // A second spawn is refused while the reference is held; DisposeSpawnedEntity is what
            // clears it.
            if (SpawnedEntity != null)
            {
                Debug.LogWarning("Entity Spawner attempted to spawn an entity while it still had an active one.", this);
                return;
            }

            bool bSpawnConditionsMet = true;

            if (m_spawnConditions.bHasConditions)
            {
                // Conditions are evaluated with the first entry of the active player list as the
                // target.
                Entity playerEntity = MonoBehaviourSingleton<EntityManager>.Instance.liActivePlayerEntities[0];
                
                bSpawnConditionsMet = m_spawnConditions.bUpdateConditionStates(playerEntity, null);
            }

            if(!bSpawnConditionsMet)
            {
                return;
            }

            // Listeners are added before the entity exists, and added again on every spawn that
            // passes the checks above.
            StartEventListener();

            // Reset so the flags describe the new entity, not the previous one.
            bEntityDefeated = false;
            bEntityDestroyed = false;

            // Check for random variants
            if (m_eVisualSelectionType == VisualSelectionType.Random)
            {
                SelectRandomVisualVariant();
            }

            // Spawn entity
            SpawnedEntity = MonoBehaviourSingleton<EntityManager>.Instance.SpawnEntity(m_dataSheet, transform, m_v3SpawnOffset, gameObject.scene, m_currentVisualData, EntityManager.EntitySpawnCause.None);
            // The null check covers EntityManager returning no entity.
            if (m_bOverrideEntityAffiliation && SpawnedEntity != null)
            {
                SpawnedEntity.SetEntityAffiliation(m_eOverrideAffiliation);
            }

            if (m_bAddEntityTierOffset && SpawnedEntity != null)
            {
                SpawnedEntity.DataSheetInstance.ModifyEntityTier(m_iEntityTierOffset);
            }
            
            // Call this after everything else has been set to its correct value
            SetEntitySeed();

            // Set only by OnSceneDependantBehaviourRegistered and cleared right after, so only the
            // first spawn after registration starts unloaded.
            if (m_bSpawnEntityAsDependantSceneUnloaded)
            {
                // defaults to loaded state so it has to be manually unloaded for disabled spawn entities
                OnDependantSceneUnloaded();
                m_bSpawnEntityAsDependantSceneUnloaded = false;
            }
        }

        private void DestroySpawnedEntity()
        {
            if (SpawnedEntity == null)
            {
                return;
            }

            // Goes through DefeatEntity with the SpecialEffect reason rather than destroying the
            // entity directly.
            SpawnedEntity.DefeatEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.SpecialEffect));
        }

        public void SetVisualVariantExternal(int _iVariantIndex)
        {
            // Only the upper bound is clamped: with 3 variants, index 5 becomes 2. Unlike random
            // selection, index 0 here is the first variant, not the base visual.
            _iVariantIndex = Mathf.Min(_iVariantIndex, m_dataSheet.liVisualVariants.Count - 1);
            m_currentVisualData = m_dataSheet.liVisualVariants[_iVariantIndex];
        }

        private void SelectRandomVisualVariant()
        {
            RandomSeedData randomInstance;
            // Reusing the spawner seed ties the visual pick to that seed; unseeded spawners ask
            // RandomSeedManager for an instance.
            if (m_seedData != null)
            {
                randomInstance = m_seedData;
            }
            else
            {
                randomInstance = RandomSeedManager.Instance?.RequestRandomInstance("SingleEntitySpawner", 0);
            }

            int iVariantCount = m_dataSheet.liVisualVariants.Count;
            // The upper bound of Next is exclusive, so with 3 variants the result is 0 to 3, and 2
            // picks liVisualVariants[1].
            int iVariantIndex = randomInstance.RandomInstance.Next(0, iVariantCount + 1); // 0 = default variant, 1+ = variant
            m_currentVisualData = iVariantIndex == 0 ? m_dataSheet.VisualDataSO : m_dataSheet.liVisualVariants[iVariantIndex - 1];
            
            DebugWriter.AddDebugLine($"SEED-SES: SES {gameObject.name} set the random visual for to-be-spawned entity {m_dataSheet.strDebugName} to {m_currentVisualData.name} .Seed used was {randomInstance.iSeed}/{randomInstance.strSeedVisual}");
        }

        public void BlockRespawn()
        {
            // Clearing the flag stops future destroys from scheduling a respawn.
            if (m_bRespawnEntity)
            {
                m_bRespawnEntity = false;
            }

            if (m_respawnCoroutine != null)
            {
                // Also cancels a respawn already waiting out its delay.
                StopCoroutine(m_respawnCoroutine);
            }
        }
        #endregion

        #region Event Handling

        private void OnEntityDefeated(EntityDefeatedEvent _event)
        {
            // Only events whose sender is the current SpawnedEntity count.
            if (_event.m_entitySender == SpawnedEntity)
            {
                bEntityDefeated = true;
                EntityDefeatedEvent?.Invoke();
            }
        }

        private void OnEntityRestored(EntityRestoredEvent _event)
        {
            if (_event.m_entitySender == SpawnedEntity)
            {
                bEntityDefeated = false;
                EntityRestoredEvent?.Invoke();
            }
        }

        private void OnBeforeEntityDestroyed(BeforeEntityDestroyedEvent _event)
        {
            if (_event.m_entitySender == SpawnedEntity)
            {
                // The flag is set before DisposeSpawnedEntity so that it skips calling
                // DestroyEntity again, and the callback runs while SpawnedEntity still refers to
                // the entity.
                bEntityDestroyed = true;
                EntityDestroyedEvent?.Invoke();
                DisposeSpawnedEntity();

                // if the entity was destroyed because the scene was unloaded do not remove the events or respawn it
                if (_event.m_destroyData.m_eDestroyReason != EntityDestroyData.DestroyReason.SceneUnloaded)
                {
                    // Listeners and public callbacks are dropped here; the next SpawnEntity adds
                    // the listeners again.
                    DisposeEvents();

                    if (m_bRespawnEntity)
                    {
                        // The coroutine runs on this component, so deactivating or destroying the
                        // spawner stops the respawn.
                        m_respawnCoroutine = StartCoroutine(RespawnEntityAfterDelay());
                    }
                }
            }
        }

        private void StartEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityRestoredEvent>(OnEntityRestored);
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityDefeatedEvent>(OnEntityDefeated);
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<BeforeEntityDestroyedEvent>(OnBeforeEntityDestroyed);
        }

        private void DisposeEvents()
        {
            // When the manager instance is null, only the public callbacks are cleared.
            if (MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance != null)
            {
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityRestoredEvent>(OnEntityRestored);
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityDefeatedEvent>(OnEntityDefeated);
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<BeforeEntityDestroyedEvent>(OnBeforeEntityDestroyed);
            }

            EntityDefeatedEvent = null;
            EntityRestoredEvent = null;
            EntityDestroyedEvent = null;
        }

        private IEnumerator RespawnEntityAfterDelay()
        {
            // WaitForSeconds uses scaled time, so a timeScale of zero holds the respawn.
            yield return new WaitForSeconds(m_fRespawnDelay);

            // Spawn conditions are checked again; if they fail, no further attempt is scheduled.
            SpawnEntity();
        }

        #endregion
    }
}
