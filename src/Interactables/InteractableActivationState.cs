/*
 * Handles the moment an interactable activates. On entry it marks the interactable active for the
 * interacting entity, shows the activation visual, fires the finish-interaction callback,
 * announces a map marker update and calls OnActivation on each configured game event. It then
 * either hands off to a deactivation state, or settles the interactable itself and stops the state
 * machine. Configured events are set up through InitializeGameEvents, and the drop tables inside
 * any loot-drop events can be read back.
 */
namespace ELLEDEX.Interactables
{
    using System;
    using UnityEngine;
    using World;
    using System.Collections.Generic;
    using ELLEDEX.DropFramework;
    using ELLEDEX.GenericGameEvents;
    using ELLEDEX.DataConditions;
    using ELLEDEX.GameConstants;
    using WelroRix.Singletons;
    using ELLEDEX.Audio;

    [Serializable]
    public class InteractableActivationState : InteractableStateBase
    {
        public MapMarkerType MapMarkerType { get => m_mapMarkerType; }
        public bool bDeactivateAfterActivation { get => m_bDeactivateAfterActivation; }
        public List<GenericGameEventBase> liActivationEvents { get => m_liActivationEvents; }


        [SerializeReference]
        private List<GenericGameEventBase> m_liActivationEvents = new List<GenericGameEventBase>();

        [SerializeField]
        private MapMarkerType m_mapMarkerType;
        [SerializeField]
        private bool m_bDeactivateAfterActivation;

        private float m_fTimeActiveElapsed;
        private bool m_bSetActiveDurationVisuals;

        /// <summary>
        /// Collects, in list order, the drop table of each activation event that is a
        /// DropLootGameEvent and skips other event types. Each call returns a new list, which is
        /// empty when no such event exists.
        /// </summary>
        public List<DropTable> liTryGetDropLootEventDropTable()
        {
            List<DropTable> _liDropTables = new List<DropTable>();
            for (int i = 0; i < m_liActivationEvents.Count; i++)
            {
                if (m_liActivationEvents[i] is DropLootGameEvent _dropLootEvent)
                {
                    _liDropTables.Add(_dropLootEvent.DropTable);
                }
            }

            return _liDropTables;
        }

        /// <summary>
        /// Gives each activation event the interactable's GameObject together with the seed data.
        /// </summary>
        internal void InitializeGameEvents(RandomSeedData _interactableSeedData)
        {
            for (int i = 0; i < m_liActivationEvents.Count; i++)
            {
                m_liActivationEvents[i].Initialize(m_interactable.gameObject, _interactableSeedData);
            }
        }

        protected override void OnEnterState()
        {
            m_bSetActiveDurationVisuals = false;
            m_fTimeActiveElapsed = 0f;
            m_interactable.SetInteractableActiveState(m_interactable.InteractingEntity, true);
            m_interactable.SetVisual(StateData.goStateVisual, InteractableStateMachine.InteractableState.Activation);
            m_interactableStateMachine.InvokeFinishInteractionCallback();
            // Update map marker whenever it's activated.
            MapMarkerConstants.s_MapMarkerObjectUpdated?.Invoke((IMapMarker)m_interactable);
            for (int i = 0; i < m_liActivationEvents.Count; i++)
            {
                // When there is no interacting entity, each event receives null as its first
                // argument.
                GameObject _goInteractingEntity = m_interactableStateMachine.Interactable.InteractingEntity != null ? m_interactableStateMachine.Interactable.InteractingEntity.gameObject : null;
                m_liActivationEvents[i].OnActivation(_goInteractingEntity, m_interactableStateMachine.Interactable.gameObject);
            }

            // With deactivation after activation, the interaction UI is refreshed and control
            // passes straight on. The deactivation delay state is used only when the state machine
            // enables it, and FinishActivation is not called on this path.
            if (m_bDeactivateAfterActivation)
            {
                m_interactable.InvokeInteractionUIUpdate();
                if (m_interactableStateMachine.bEnableDeactivationDelayState)
                {
                    m_interactableStateMachine.EnterState(m_interactableStateMachine.DeactivationDelayState);
                }
                else
                {
                    m_interactableStateMachine.EnterState(m_interactableStateMachine.DeactivationState);
                }
            }
            else
            {
                FinishActivation();
            }
        }

        /// <summary>
        /// Settles an interactable that stays in this state after activation. Unless bStayActive is
        /// set, it is shown and marked as deactivated right away. A single-use interactable has its
        /// collider deactivated with true. Otherwise the collider is turned off when
        /// bDisableOnActivation is set, or the UI is refreshed and the collider turned back on so
        /// it can be used again. The state machine is stopped in every branch.
        /// </summary>
        private void FinishActivation()
        {
            if (!m_interactable.bStayActive)
            {
                m_interactable.SetVisual(m_interactableStateMachine.DeactivationState.StateData.goStateVisual, InteractableStateMachine.InteractableState.Deactivation);
                m_interactable.SetInteractableActiveState(m_interactable.InteractingEntity, false);
            }
            if (m_interactable.bSingleInteraction)
            {
                m_interactable.DeactivateCollider(true);
                m_interactableStateMachine.StopStateMachine();
            }
            else
            {
                if (m_interactable.bDisableOnActivation)
                {
                    m_interactable.DeactivateCollider();
                }
                else
                {
                    m_interactable.InvokeInteractionUIUpdate();
                    m_interactable.ActivateCollider();
                }

                m_interactableStateMachine.StopStateMachine();
            }
        }

        protected override void PlayEnterStateSfx()
        {
            // Any initial inactive loop is stopped before base handling and the activation sounds.
            // The active loop handle is stored on the state machine as CurrentStateLoop.
            m_interactable.TryStopInitialInactiveLoop();
            base.PlayEnterStateSfx();
            
            MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(m_interactable.FXData?.ActivationOneShotSfx, m_interactable.transform.position, m_interactable.transform.rotation, m_interactable.FXData?.Audio3DSettings, m_interactable.FXData);
            m_stateLoopSfx = MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayLoop(m_interactable.FXData?.ActiveLoopSfx, m_interactable.transform.position, m_interactable.transform.rotation, m_interactable.transform, m_interactable.FXData?.Audio3DSettings, m_interactable.FXData);
            m_interactableStateMachine.CurrentStateLoop = m_stateLoopSfx;
        }
    }
}
