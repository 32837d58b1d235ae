/*
 * Spawns, tracks and respawns the player entities and their companions from a single scene
 * singleton. OrderedStart spawns player one, has the possession manager possess every listed
 * entity and spawns companions, then subscribes to entity defeat, restore and destroy events. A
 * list sorted by player index and an entity-to-index dictionary hold the live players, while an
 * alive counter falls on defeat and rises on spawn or revival. When the counter reaches zero, stat
 * tracking stops and, after the respawn delay, all-defeated listeners receive
 * RespawnAllPlayerEntities as a callback, which replaces every player body and its companion.
 */
using System;
using System.Collections.Generic;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using ELLEDEX.CharacterCreation;
using ELLEDEX.CharacterCreation.Character;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Entities.Visuals;
using ELLEDEX.GameConstants;
using ELLEDEX.InputUtils;
using ELLEDEX.LoadingScreenSystem;
using ELLEDEX.SaveLoad;
using ELLEDEX.SceneManagement;
using ELLEDEX.StatTrackingSystem;
using ELLEDEX.World;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace ELLEDEX.Entities
{
    public class PlayerEntitySpawner : MonoBehaviourSingleton<PlayerEntitySpawner>, IOrderedInitializable
    {
        /// <summary>
        /// Prefab cloned for every player body; player one and player two both come from it and
        /// differ only in visual configuration.
        /// </summary>
        [SerializeField] private Entity p_playerEntity = null;
        /// <summary>
        /// Seconds waited after the last player falls before the all-defeated event is raised.
        /// </summary>
        [SerializeField] private float m_fRespawnTime = 3;
        [SerializeField] private bool m_bSpawnAtStart = true;
        [SerializeField] private EntityDataSheet m_playerDataSheet;
        /// <summary>
        /// Passed to the save system as the fallback configuration and to LoadConfiguration as the
        /// default for missing parts.
        /// </summary>
        [SerializeField] private CharacterCustomizationSaveData m_defaultMaleCharacterConfiguration;

        [SerializeField] private Texture m_skinColorTexture = null;

        private EntitySpawnedEvent m_entitySpawnedEvent = null;
        private BeforeEntitySpawnedEvent m_beforeEntitySpawnedEvent = null;

        /// <summary>
        /// Maps each live player entity to its player index; membership here is how the event
        /// handlers recognise a player.
        /// </summary>
        private Dictionary<Entity, int> m_dictActiveEntityPlayers = new Dictionary<Entity, int>();
        /// <summary>
        /// Player entities ordered by player index, so position i is the body of player i as long
        /// as indices are contiguous from zero.
        /// </summary>
        private List<Entity> m_liPlayerEntitiesSorted = new List<Entity>();
        private int  m_iRespawnPlayersCache = 0;
        /// <summary>
        /// Raised once per spawn and revival, lowered once per defeat; reaching zero triggers the
        /// all-defeated flow.
        /// </summary>
        private int  m_iPlayersAlive = 0;
        
        public bool bAllPlayersDefeated { get; private set; }
        /// <summary>
        /// A one-shot switch: RespawnPlayerEntity reads it for the arrival effect and then sets it
        /// back to true, so setting it false affects one respawn only.
        /// </summary>
        public bool bUseSpecialPlayerRespawnFx { get; set; } = true;

        public CharacterCustomizationSaveData PlayerOneCharacterConfig => m_playerOneCharacterConfig;
        private CharacterCustomizationSaveData m_playerOneCharacterConfig = null;

        public CharacterCustomizationSaveData PlayerTwoCharacterConfig => m_playerTwoCharacterConfig;
        private CharacterCustomizationSaveData m_playerTwoCharacterConfig = null;

        /// <summary>
        /// Takes precedence over both the cached and the saved player one configuration when set.
        /// </summary>
        public static CharacterCustomizationSaveData s_playerOneDebugOverrideCharacterConfig = null;

        /// <summary>
        /// When set, supplies the hub positions for player one and player two; otherwise
        /// SpawnPlayerEntity uses the world origin.
        /// </summary>
        public static WorldRoomSpawnData? PlayerHubSpawnData { get; set; } = null;
        
        public delegate void PlayerEntitySpawnedEvent(int _iPlayerId, Entity _entity);
        public static event PlayerEntitySpawnedEvent OnPlayerEnititySpawned = null;

        public static event Action s_OnBeforeAllPlayersDefeatedEvent = null;
        public static event Action<UnitySceneManager.SceneOperationFinishedEvent> s_OnAllPlayersDefeatedEvent = null;
        public static event Action s_OnBeforePlayersRespawned = null;
        
        #region INITIALIZATION & DEINITIALIZATION

        public void OrderedAwake(OrderedInitializer.InitializationCallback _finishedCallback)
        {
            _finishedCallback?.Invoke();
        }
        
        public void OrderedStart(OrderedInitializer.InitializationCallback _finishedCallback)
        {
            // Cache the skin colors to the utility class at start.
            // Well, actually new entities can be spawned during the initialization process of entity data sheets, so we need the cache before we initialize the first entity
            CharacterCustomizationItemContainer.SetSkinColorTexture(m_skinColorTexture);
            
            // Runs before the listeners below are registered, so this spawner does not receive the
            // events raised by the initial spawn.
            if (m_bSpawnAtStart)
            {
                InitSpawnPlayerEntities();
            }

            UnityEventManager<EntityEvent>.Instance.AddListener<EntityRestoredEvent>(OnEntityRestored);
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityDefeatedEvent>(OnEntityDefeated);
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityDestroyedEvent>(OnEntityDestroyed);

            // Registered once, so returning to the main menu tears the players down a single time
            // per subscription.
            UnityEventManager<PlayerEvent>.Instance.AddListenerOnce<BackToMainMenuEvent>(OnBackToMainMenu);
            
            RewiredControllerManager.Instance.PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet.Gameplay, false);
            
            _finishedCallback?.Invoke();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Static events and the hub spawn data outlive this instance, so they are reset here
            // to drop subscribers bound to the old scene.
            OnPlayerEnititySpawned = null;
            s_OnBeforeAllPlayersDefeatedEvent = null;
            s_OnBeforePlayersRespawned = null;
            s_OnAllPlayersDefeatedEvent = null;
            PlayerHubSpawnData = null;

            // The event manager may no longer exist when this object is torn down, so listeners
            // are removed only if it is still there.
            if (UnityEventManager<EntityEvent>.Instance != null)
            {
                UnityEventManager<EntityEvent>.Instance.RemoveListener<EntityRestoredEvent>(OnEntityRestored);
                UnityEventManager<EntityEvent>.Instance.RemoveListener<EntityDefeatedEvent>(OnEntityDefeated);
                UnityEventManager<EntityEvent>.Instance.RemoveListener<EntityDestroyedEvent>(OnEntityDestroyed);
            }
        }

        private void OnBackToMainMenu(BackToMainMenuEvent _event)
        {
            DestroyAll();
        }

        private void DestroyAll()
        {
            // Walks backwards so the remaining indices stay valid if destroying an entity removes
            // it from the list through OnEntityDestroyed.
            for (int i = m_liPlayerEntitiesSorted.Count - 1; i >= 0; i--)
            {
                m_liPlayerEntitiesSorted[i].DestroyEntity(new EntityDestroyData(), true);
            }
        }
        
        #endregion
        
        #region SPAWNING
        
        private void InitSpawnPlayerEntities()
        {
            SpawnPlayerEntity(0, true);
            InitPossessPlayerEntities();
            SpawnPlayerCompanion();
        }

        private EntityDataSheet[] m_arPlayerCompanions;
        
        public void TryCachePlayerCompanions()
        {
            // Snapshots each player's companion data sheet by player index so SpawnPlayerCompanion
            // can recreate the same companions after the bodies change.
            m_arPlayerCompanions = new EntityDataSheet[m_liPlayerEntitiesSorted.Count];

            for (int i = 0; i < m_liPlayerEntitiesSorted.Count; i++)
            {
                m_arPlayerCompanions[i] = m_liPlayerEntitiesSorted[i]?.PlayerEntityController?.CompanionDataSheet;
            }
        }

        public void DespawnPlayerCompanion()
        {
            for (int i = 0; i < m_liPlayerEntitiesSorted.Count; i++)
            {
                m_liPlayerEntitiesSorted[i].PlayerEntityController.ReleaseEntityCompanion();
            }
        }
        
        public void SpawnPlayerCompanion()
        {
            for (int i = 0; i < m_liPlayerEntitiesSorted.Count; i++)
            {
                // A cache made by TryCachePlayerCompanions is used per index, so its length is
                // expected to match the current player count.
                if (m_arPlayerCompanions != null)
                {
                    TrySpawnCompanionOfPlayer(i, m_arPlayerCompanions[i]);                    
                }
                else
                {
                    TrySpawnCompanionOfPlayer(i);
                }
            }

            // The cache is consumed by one spawn pass; later passes read the companion sheet from
            // the player controller again.
            m_arPlayerCompanions = null;
        }

        private void TrySpawnCompanionOfPlayer(int _iPLayerID, EntityDataSheet _companionCache = null)
        {
            Entity playerEntity = m_liPlayerEntitiesSorted[_iPLayerID];

            // A player without a controller or a companion sheet gets no companion, even when a
            // cached sheet is passed in.
            if (playerEntity == null || playerEntity.PlayerEntityController == null || playerEntity.PlayerEntityController.CompanionDataSheet == null)
            {
                return;
            }

            // The cached sheet wins over the controller's current one; the companion is placed
            // relative to the player's transform with a fixed offset and in the player's scene.
            Entity playerCompanion = MonoBehaviourSingleton<EntityManager>.Instance.SpawnEntity(_companionCache != null ? _companionCache : playerEntity.PlayerEntityController.CompanionDataSheet, playerEntity.transform, new Vector3(-2, 0, -2), playerEntity.gameObject.scene);
            // The player is passed as both arguments after the effect group, tying the companion
            // effect group to its owner.
            playerCompanion.TryApplyEffectGroup(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EffectConstants.CompanionEffectGroup, playerEntity, playerEntity);
        }
        
        public void InitPossessPlayerEntities()
        {
            for (int i = 0; i < m_liPlayerEntitiesSorted.Count; i++)
            {
                // Possession follows list order, so player index i takes the entity at position i.
                MonoBehaviourSingleton<EntityPossessionManager>.Instance.PlayerPossessEntity(i, m_liPlayerEntitiesSorted[i]);
            }

            // Passes false, so the first spawn plays the arrival effect without the respawn
            // variant.
            StartCoroutine(coroPlayTeleportArrivalFxAfterLoadingScreen(false));
        }

        public void SpawnCoopPlayerEntity()
        {
            SpawnCoopPlayerEntity(Vector3.zero);
        }

        /// <summary>
        /// Always spawns as player index 1, possesses the new body for that player and plays only
        /// that player's arrival effect with sound.
        /// </summary>
        public void SpawnCoopPlayerEntity(Vector3 _v3WorldPosition, bool _bDisableRenderers = true)
        {
            Entity coopPlayer = SpawnPlayerEntity(1, _v3WorldPosition, _bDisableRenderers);
            MonoBehaviourSingleton<EntityPossessionManager>.Instance.PlayerPossessEntity(1, coopPlayer);
            StartCoroutine(coroPlayTeleportArrivalFxAfterLoadingScreen(1, true));
        }
        
        private Entity SpawnPlayerEntity(int _iPlayer, bool _bDisableRenderers = true)
        {
            Vector3 v3SpawnPosition = Vector3.zero;

            // Index 0 takes the first hub spawn point; any other index takes the second.
            if (PlayerHubSpawnData.HasValue)
            {
                v3SpawnPosition = _iPlayer == 0 ? PlayerHubSpawnData.Value.tPlayer1Spawn.position : PlayerHubSpawnData.Value.tPlayer2Spawn.position;
            }

            return SpawnPlayerEntity(_iPlayer, v3SpawnPosition, _bDisableRenderers);
        }

        private Entity SpawnPlayerEntity(int _iPlayer, Vector3 _v3WorldPosition, bool _bDisableRenderers)
        {
            // The clone is moved into this spawner's scene so the players live and unload with it
            // rather than with whichever scene is active.
            Entity playerEntity = Object.Instantiate(p_playerEntity, _v3WorldPosition, Quaternion.identity);
            SceneManager.MoveGameObjectToScene(playerEntity.gameObject, gameObject.scene);
            // The before-spawned event fires ahead of Initialize, so its listeners see the entity
            // before the data sheet is applied.
            TriggerBeforeSpawnedEvent(playerEntity, _iPlayer);
            playerEntity.Initialize(m_playerDataSheet);

            if (_iPlayer == 0)
            {
                LoadPlayerOneVisualConfiguration(playerEntity, _bDisableRenderers);
            }
            else
            {
                LoadPlayerTwoVisualConfiguration(playerEntity, _bDisableRenderers);
            }

            // Clamping keeps Insert in range: with an empty list, player index 1 is inserted at
            // position 0 instead of throwing.
            m_liPlayerEntitiesSorted.Insert(Mathf.Min(_iPlayer, m_liPlayerEntitiesSorted.Count), playerEntity);
            m_dictActiveEntityPlayers.Add(playerEntity, _iPlayer);

            // A fresh body always counts as alive; after a full respawn of two players the counter
            // goes from 0 back to 2.
            m_iPlayersAlive++;
            
            EntityManager.Instance.AddEntityToActiveList(playerEntity);
            TriggerSpawnedEvent(playerEntity, _iPlayer);
            
            return playerEntity;
        }

        private void LoadPlayerOneVisualConfiguration(Entity _playerEntity, bool _bDisableRenderers)
        {
            CustomizableCharacter customizableCharacter = _playerEntity.SubComponent<EntityVisualComponent>().Visuals.GetComponent<CustomizableCharacter>();

            // The callback picks the debug override first, then the configuration cached by an
            // earlier spawn, then the loaded one, and caches its choice so later respawns reuse
            // it.
            SaveLoadManager.LoadPlayerCharacterConfiguration(m_defaultMaleCharacterConfiguration, 0, config =>
            {
                CharacterCustomizationSaveData overrideConfig = s_playerOneDebugOverrideCharacterConfig ?? m_playerOneCharacterConfig ?? config;
                
                m_playerOneCharacterConfig = overrideConfig;
                customizableCharacter.LoadConfiguration(overrideConfig, true, m_defaultMaleCharacterConfiguration);
            });

            CharacterEntityVisuals characterEntityVisuals = _playerEntity.SubComponent<EntityVisualComponent>().Visuals as CharacterEntityVisuals;
            
            // Unsubscribes itself on first call, so the renderer check runs for one renderer
            // initialisation of this body only.
            void OnRenderersInitialized()
            {
                characterEntityVisuals.OnRenderersInitialized -= OnRenderersInitialized;

                if (_bDisableRenderers)
                {
                    _playerEntity.EnableRenderers(false);
                }
            }

            characterEntityVisuals.OnRenderersInitialized += OnRenderersInitialized;
        }
        
        private void LoadPlayerTwoVisualConfiguration(Entity _playerEntity, bool _bDisableRenderers)
        {
            CustomizableCharacter customizableCharacter = _playerEntity.SubComponent<EntityVisualComponent>().Visuals.GetComponent<CustomizableCharacter>();

            SaveLoadManager.LoadPlayerCharacterConfiguration(m_defaultMaleCharacterConfiguration, 1, config =>
            {
                // Player two has no debug override; the cache is cleared in OnCoopModeStopped, so
                // the next co-op session loads from the save again.
                CharacterCustomizationSaveData overrideConfig = m_playerTwoCharacterConfig ?? config;

                m_playerTwoCharacterConfig = overrideConfig;
                customizableCharacter.LoadConfiguration(overrideConfig, true, m_defaultMaleCharacterConfiguration);
            });

            CharacterEntityVisuals characterEntityVisuals = _playerEntity.SubComponent<EntityVisualComponent>().Visuals as CharacterEntityVisuals;
            
            void OnRenderersInitialized()
            {
                characterEntityVisuals.OnRenderersInitialized -= OnRenderersInitialized;

                if (_bDisableRenderers)
                {
                    _playerEntity.EnableRenderers(false);
                }
            }

            characterEntityVisuals.OnRenderersInitialized += OnRenderersInitialized;
        }

        internal void OnCoopModeStopped()
        {
            // When co-op ends the second player no longer counts: a living player two leaves the
            // alive count, so with 2 alive it becomes 1, and with player one defeated it drops to
            // 0 and all players are defeated.
            foreach (KeyValuePair<Entity, int> playerEntry in m_dictActiveEntityPlayers)
            {
                if (playerEntry.Value != 1 || playerEntry.Key.bDefeated)
                    continue;

                m_iPlayersAlive--;
                if (m_iPlayersAlive == 0)
                    OnAllPlayersDefeated();
                // Player two has one body; the loop ends before listeners' changes could reach it.
                break;
            }
            // Clearing the cached look makes the next player two spawn load its configuration
            // anew.
            m_playerTwoCharacterConfig = null;
        }

        #endregion
        
        /// <summary>
        /// One event object is reused and mutated for every spawn, so a listener that keeps a
        /// reference sees it overwritten by the next spawn.
        /// </summary>
        private void TriggerBeforeSpawnedEvent(Entity agentEntity, int _iRewiredPlayer)
        {
            if (m_beforeEntitySpawnedEvent == null)
            {
                m_beforeEntitySpawnedEvent = new BeforeEntitySpawnedEvent(agentEntity, EntityManager.EntitySpawnCause.None, _iRewiredPlayer);
            }
            else
            {
                m_beforeEntitySpawnedEvent.m_entitySender = agentEntity;
                m_beforeEntitySpawnedEvent.m_iRewiredPlayer = _iRewiredPlayer;
            }

            UnityEventManager<EntityEvent>.Instance.TriggerEvent(m_beforeEntitySpawnedEvent);
        }
        
        private void TriggerSpawnedEvent(Entity _playerEntity, int _iRewiredPlayer)
        {
            if (m_entitySpawnedEvent == null)
            {
                m_entitySpawnedEvent = new EntitySpawnedEvent(_playerEntity, EntityManager.EntitySpawnCause.None, _iRewiredPlayer);
            }
            else
            {
                m_entitySpawnedEvent.m_entitySender = _playerEntity;
                m_entitySpawnedEvent.m_iRewiredPlayer = _iRewiredPlayer;
            }

            // The static delegate runs before the event manager broadcast, so its subscribers
            // react first.
            OnPlayerEnititySpawned?.Invoke(_iRewiredPlayer, _playerEntity);
            
            UnityEventManager<EntityEvent>.Instance.TriggerEvent(m_entitySpawnedEvent);
        }

        private void OnEntityDefeated(EntityDefeatedEvent _event)
        {
            if (m_dictActiveEntityPlayers.ContainsKey(_event.m_entitySender))
            {
                DebugHelper.Log($"Player {_event.m_entitySender.iPlayerId} defeated.", LogPrefix.Entity, null);
                // Only registered players count; a defeat of any other entity leaves the counter
                // untouched.
                m_iPlayersAlive--;

                if (m_iPlayersAlive == 0)
                {
                    OnAllPlayersDefeated();
                }
            }
        }

        private void OnAllPlayersDefeated()
        {
            DebugHelper.Log("All Players defeated.", LogPrefix.Entity, null);
            
            bAllPlayersDefeated = true;
            
            StatTracker.Instance.StopTracking(false, false);
            
            s_OnBeforeAllPlayersDefeatedEvent?.Invoke();
            m_iRespawnPlayersCache = m_liPlayerEntitiesSorted.Count;
            StartCoroutine(coroAwaitRespawnDelay(m_fRespawnTime));
        }

        private System.Collections.IEnumerator coroAwaitRespawnDelay(float _fDelay)
        {
            yield return new WaitForSeconds(_fDelay);
            s_OnAllPlayersDefeatedEvent?.Invoke(new UnitySceneManager.SceneOperationFinishedEvent(RespawnAllPlayerEntities));
        }

        private void OnEntityRestored(EntityRestoredEvent _event)
        {
            // A restore counts only if the player was defeated, which keeps every increment here
            // paired with an earlier decrement.
            if (!m_dictActiveEntityPlayers.ContainsKey(_event.m_entitySender) || !_event.m_bWasDefeated)
            {
                return;
            }
            
            DebugHelper.Log($"Player {_event.m_entitySender.iPlayerId} revived.", LogPrefix.Entity, null);
            m_iPlayersAlive++;
        }
        
        private void OnEntityDestroyed(EntityDestroyedEvent _event)
        {
            if (m_dictActiveEntityPlayers.ContainsKey(_event.m_entitySender)) 
            {
                m_dictActiveEntityPlayers.Remove(_event.m_entitySender);
                m_liPlayerEntitiesSorted.Remove(_event.m_entitySender);
            }
        }

        /// <summary>
        /// Reached only through the callback handed to all-defeated listeners; nothing else in this
        /// class calls it.
        /// </summary>
        private void RespawnAllPlayerEntities()
        {
            s_OnBeforePlayersRespawned?.Invoke();
            // With two players, i=1 destroys player two and RespawnPlayerEntity inserts at Min(1,
            // count) to put the new body back at position 1; i=0 then does the same for player
            // one, provided destruction removes each body from the list first.
            for (int i = m_liPlayerEntitiesSorted.Count - 1; i >= 0; i--)
            {
                // destroy existing
                m_liPlayerEntitiesSorted[i].DestroyEntity(new EntityDestroyData(EntityDestroyData.DestroyReason.AllPlayersDefeated), true);
                // spawn new
                RespawnPlayerEntity(i);
            }

            // Companions are spawned after all bodies exist, using a cache if
            // TryCachePlayerCompanions was called beforehand.
            SpawnPlayerCompanion();
            
            // Requests the fade-out with the respawn transition once the new bodies and companions
            // are in place.
            LoadingScreen.RequestFadeOut(TransitionType.RespawnTransition);
        }

        private void RespawnPlayerEntity(int _iPlayer)
        {
            // Uses the hub spawn points when set, so respawned players return to those positions.
            Entity newEntity = SpawnPlayerEntity(_iPlayer);

            if (newEntity != null)
            {
                MonoBehaviourSingleton<EntityPossessionManager>.Instance.PlayerPossessEntity(_iPlayer, newEntity);
                MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(_iPlayer).PlayerArtifactData.ReapplyImprintedArtifact();
            }

            // The defeated flag is cleared by each respawned player, not once per pass.
            bAllPlayersDefeated = false;

            StartCoroutine(coroPlayTeleportArrivalFxAfterLoadingScreen(bUseSpecialPlayerRespawnFx));

            // Restores the default so a false value set before this respawn does not carry over to
            // the next.
            bUseSpecialPlayerRespawnFx = true;
        }
               
        /// <summary>
        /// Polls once per frame until the loading screen hides, then plays the arrival effect for
        /// the players through the possession manager.
        /// </summary>
        private System.Collections.IEnumerator coroPlayTeleportArrivalFxAfterLoadingScreen(bool _bPlayerRespawn)
        {
            // This is just for the sake that when first spawning the players, the arrival fx is played AFTER the loading screen, as it is directly shown on play
            while (LoadingScreen.bLoadingScreenVisible)
            {
                yield return null;
            }
            
            MonoBehaviourSingleton<EntityPossessionManager>.Instance.PlayPlayerTeleportArrivalFx(_bPlayerRespawn);
        }
        
        /// <summary>
        /// Same wait, but plays the effect on a single player's controller, looked up only after
        /// the loading screen is gone.
        /// </summary>
        private System.Collections.IEnumerator coroPlayTeleportArrivalFxAfterLoadingScreen(int _iPlayer, bool _bPlaySfx)
        {
            // This is just for the sake that when first spawning the players, the arrival fx is played AFTER the loading screen, as it is directly shown on play
            while (LoadingScreen.bLoadingScreenVisible)
            {
                yield return null;
            }

            MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(_iPlayer).PlayTeleportArrivalFx(_bPlaySfx);
        }
    }
}
