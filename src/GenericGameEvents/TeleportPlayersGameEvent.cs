/*
 * Teleports the players to the configured room spawn data through the possession manager, either
 * behind a screen transition or without one. When camera blocking is on, a
 * BlockCameraTeleportEvent carrying the interactor is sent before the teleport is requested.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.LoadingScreenSystem;
using ELLEDEX.World;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class TeleportPlayersGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private TransitionType m_eTransitionType = TransitionType.Fade;
        [SerializeField]
        private bool m_bEnableScreenTransition = true;
        [SerializeField]
        private bool m_bBlackScreenTransition = true;

        [Tooltip("If true, the Camera is prevented from teleporting to Players after they have been teleported.")]
        [SerializeField]
        private bool m_bBlockCameraTeleport = false;

        [SerializeField]
        private WorldRoomSpawnData m_spawnData = default;
        
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (m_bBlockCameraTeleport)
            {
                UnityEventManager<GeneralGameEvent>.Instance.TriggerEvent(new BlockCameraTeleportEvent(_goInteractor));
            }

            if(m_bEnableScreenTransition)
            {
                // Transition type and black-screen flag are only used on this path.
                EntityPossessionManager.Instance.TeleportPlayers(m_spawnData, m_eTransitionType, m_bBlackScreenTransition);
            }
            else
            {
                // Immediate teleport; both transition settings are ignored.
                EntityPossessionManager.Instance.TeleportPlayersNoTransition(m_spawnData);
            }
        }
    }
}
