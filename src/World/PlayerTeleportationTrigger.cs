/*
 * Teleports the players to a room's spawn points when they step into the trigger volume, and
 * blocks the trigger while combat encounters run. It listens for encounter start and completion
 * events and counts active combat encounters: while that count is above zero, the blocker is shown
 * and the visuals hidden. Entering players are tracked by player id. Once player 1 is inside, and
 * either the game is solo or player 2 is inside too, it copies the spawn points into shared static
 * teleport data and asks EntityPossessionManager to teleport. The tracked players are cleared when
 * the loading screen fades out.
 */
using ELLEDEX.Encounter;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using System;
using UnityEngine;
using WelroRix.Unity.Gizmos;
using ELLEDEX.LoadingScreenSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameState;
using WelroRix.Unity.EventManager;
using WelroRix.Singletons;

namespace ELLEDEX.World
{
    public class PlayerTeleportationTrigger : MonoBehaviour
    {
        [SerializeField, Tooltip("In the dungeon, the spawn data is set during generation.")]
        private WorldRoomSpawnData m_spawnData;

        [SerializeField]
        private GameObject m_goVisuals;

        [SerializeField]
        private GameObject m_goBlocker;

        // Players
        Entity              m_player1 = null;
        /// <summary>
        /// Tracked players are set on enter and cleared on exit or after a teleport; both must be
        /// set in a two-player game before teleporting.
        /// </summary>
        Entity              m_player2 = null;

        public event Action<PlayerTeleportationTrigger> OnPlayerEntered;

        /// <summary>
        /// Number of combat encounters currently running; a counter rather than a flag so
        /// overlapping encounters keep the blocker up until the last one completes.
        /// </summary>
        private int m_iActiveCombatEncounter;
        /// <summary>
        /// Static, so every trigger writes into the same teleport data and each teleport overwrites
        /// it.
        /// </summary>
        private static WorldTeleportationData s_teleportationData;

        /// <summary>
        /// Subscribe to encounter events to trigger the blocker visual on encounter stop
        /// </summary>
        private void Start()
        {
            SetBlockerState(false);
            SetVisualState(true);
            // Listeners are added here and removed in OnDestroy; the null check there covers the
            // event manager being gone first.
            UnityEventManager<EncounterEvent>.Instance.AddListener<EncounterStartedEvent>(OnEncounterStarted);
            UnityEventManager<EncounterEvent>.Instance.AddListener<EncounterCompletedEvent>(OnEncounterCompleted);
        }

        private void OnDestroy()
        {
            if (UnityEventManager<EncounterEvent>.Instance != null)
            {
                UnityEventManager<EncounterEvent>.Instance.RemoveListener<EncounterStartedEvent>(OnEncounterStarted);
                UnityEventManager<EncounterEvent>.Instance.RemoveListener<EncounterCompletedEvent>(OnEncounterCompleted);
            }
        }

        private void OnEncounterStarted(EncounterStartedEvent _event)
        {
            // Non-combat encounters neither change the counter nor toggle the blocker.
            if (_event.m_encounter.eEncounterType != Encounter.Encounter.EncounterType.Combat)
                return;

            m_iActiveCombatEncounter++;
            SetBlockerState(true);
            SetVisualState(false);
        }

        private void OnEncounterCompleted(EncounterCompletedEvent _event)
        {
            if (_event.m_encounter.eEncounterType != Encounter.Encounter.EncounterType.Combat)
                return;

            m_iActiveCombatEncounter--;
            // Only when the last overlapping combat encounter completes, for example after two
            // starts and two completions, are the visuals restored.
            if (m_iActiveCombatEncounter == 0)
            {
                SetBlockerState(false);
                SetVisualState(true);
            }
        }

        void OnTriggerEnter(Collider other)
        {
            // Entering while a teleport is already in progress is ignored, so a player arriving
            // mid-transition cannot start another.
            if (!other.CompareTag("Player") || EntityPossessionManager.bPlayerTeleportationActive)
			{
                return;
			}

            if (other.TryGetComponent(out EntityCollisionHandler collisionHandler))
            {
                // Player id 0 is player 1; any other id is stored as player 2.
                if (collisionHandler.Entity.iPlayerId == 0)
                {
                    m_player1 = collisionHandler.Entity;
                }
                else
                {
                    m_player2 = collisionHandler.Entity;
                }
                
                // We always need player 1
                if(m_player1 != null)
                {
                    // Make sure we are solo or mode and player 2 is not null
                    if( (GameStateManager.iTotalPlayerCount == 1) || (m_player2 != null))
                    {
                        // In a two-player game, the first player to enter waits until the second
                        // enters too, since only then are both slots filled.
                        TriggerMediumTeleport();
                    }
                }
            }
        }
        
        public void TriggerShortTeleport()
        {
            TriggerTeleport(LoadingScreenSystem.TransitionType.Short);
        }

        public void TriggerMediumTeleport()
        {
            TriggerTeleport(LoadingScreenSystem.TransitionType.Medium);
        }

        public void TriggerLongTeleport()
        {
            TriggerTeleport(LoadingScreenSystem.TransitionType.Long);
        }

        private void TriggerTeleport(LoadingScreenSystem.TransitionType _eTransitionType)
        {
            SetTeleportationData();
            // Player-teleported callbacks run through InvokePlayerTeleportedCallbacks, and
            // OnLoadingScreenFadedOut clears the tracked players; both are handed to
            // TeleportPlayers as callbacks.
            EntityPossessionManager.Instance.TeleportPlayers(s_teleportationData, _eTransitionType, true, InvokePlayerTeleportedCallbacks, null, OnLoadingScreenFadedOut);
        }

        private void SetTeleportationData()
        {
            // Positions and rotations are read from the current spawn data at trigger time, so a
            // SetConnection call made before then takes effect.
            s_teleportationData.m_v3TeleportPosP1 = m_spawnData.tPlayer1Spawn.position;
            s_teleportationData.m_v3TeleportPosP1Companion = m_spawnData.tPlayer1CompanionSpawn.position;
            s_teleportationData.m_v3TeleportPosP2 = m_spawnData.tPlayer2Spawn.position;
            s_teleportationData.m_v3TeleportPosP2Companion = m_spawnData.tPlayer2CompanionSpawn.position;

            s_teleportationData.m_qTeleportRotationP1 = m_spawnData.tPlayer1Spawn.rotation;
            s_teleportationData.m_qTeleportRotationP1Companion = m_spawnData.tPlayer1CompanionSpawn.rotation;
            s_teleportationData.m_qTeleportRotationP2 = m_spawnData.tPlayer2Spawn.rotation;
            s_teleportationData.m_qTeleportRotationP2Companion = m_spawnData.tPlayer2CompanionSpawn.rotation;
        }

        void OnTriggerStay(Collider other)
        {
            // We still get OnTriggerStay callbacks even if possessions are disabled (even though coroutines are paused)
            // In certain cases (such as the death popup), the player will be teleported again without this check
            if (EntityPossessionManager.bPlayerTeleportationActive)
                return;

            // Running the enter logic every stay step lets a player who was already inside
            // teleport once the blocking condition ends.
            OnTriggerEnter(other);
        }

        void InvokePlayerTeleportedCallbacks()
        {
            OnPlayerEntered?.Invoke(this);
        }

        private void OnLoadingScreenFadedOut()
        {
            // Clearing both slots makes players arriving later enter again before another
            // teleport.
            m_player1 = null;
            m_player2 = null;
        }

        void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player") || EntityPossessionManager.bPlayerTeleportationActive)
                return;

            // Exiting frees only that player's slot, so in a two-player game the remaining player
            // alone cannot trigger a teleport.
            if (other.TryGetComponent(out EntityCollisionHandler entity))
            {
                // Is player 1
                if (entity.Entity.iPlayerId == 0)
                {
                    m_player1 = null;
                }
                else
                {
                    m_player2 = null;
                }
            }
        }

        /// <summary>
        /// Replaces the spawn points this trigger teleports to.
        /// </summary>
        public void SetConnection(WorldRoomSpawnData _spawnData)
        {
            m_spawnData = _spawnData;
        }

        /// <summary>
        /// Sets the state of the visual gameobject
        /// </summary>
        /// <param name="_bEnable"></param>
        public void SetVisualState(bool _bEnable)
        {
            m_goVisuals.SetActive(_bEnable);
        }

        /// <summary>
        /// Sets the state of the blocker gameobject
        /// </summary>
        /// <param name="_bEnable"></param>
        public void SetBlockerState(bool _bEnable)
        {
            m_goBlocker.SetActive(_bEnable);
        }

        #region Editor Drawing
        void OnDrawGizmos()
        {
            // Shows the player 1 destination in the editor; the helper skips a missing transform.
            DrawToTargetTransform(m_spawnData.tPlayer1Spawn);
        }

        void DrawToTargetTransform(Transform _tTarget)
        {
            if (_tTarget != null)
            {
                var color = Gizmos.color;
                Gizmos.color = Color.green;
                LBGizmos.DrawArrow(transform.position, _tTarget.transform.position);
                // The previous gizmo color is restored so later gizmo drawing is not tinted green.
                Gizmos.color = color;
            }
        }
        #endregion
    }
}
