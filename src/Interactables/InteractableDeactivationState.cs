/*
 * Implements the state that turns an interactable off. On entry it marks the interactable
 * inactive, shows the deactivation visual, reports the interaction finished and notifies map
 * markers. It then fires each configured deactivation game event with the interacting entity's
 * object as caller. For repeatable interactables it re-enables the collider and refreshes the
 * prompt UI. In every case it then stops the state machine, so this state never receives updates.
 */
using System;
using System.Collections.Generic;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Audio;
using ELLEDEX.GameConstants;
using ELLEDEX.GenericGameEvents;
using ELLEDEX.World;
using UnityEngine;

namespace ELLEDEX.Interactables
{
    [Serializable]
    public class InteractableDeactivationState : InteractableStateBase
    {
        /// <summary>
        /// `SerializeReference` lets the list hold different `GenericGameEventBase` subclasses.
        /// </summary>
        [SerializeReference] private List<GenericGameEventBase> m_liDeactivationEvents = new List<GenericGameEventBase>();
        [SerializeField] private MapMarkerType m_mapMarkerType;

        public MapMarkerType MapMarkerType => m_mapMarkerType;

        /// <summary>
        /// Each event is bound to this interactable's object and seed data; this must happen before
        /// the state is entered, since `OnActivation` is called on every entry.
        /// </summary>
        internal void InitializeGameEvents(RandomSeedData _interactableSeedData)
        {
            for (int i = 0; i < m_liDeactivationEvents.Count; i++)
            {
                m_liDeactivationEvents[i].Initialize(m_interactable.gameObject, _interactableSeedData);
            }
        }

        protected override void OnEnterState()
        {
            m_interactable.SetInteractableActiveState(m_interactable.InteractingEntity, false);
            m_interactable.SetVisual(StateData.goStateVisual, InteractableStateMachine.InteractableState.Deactivation);
            
            // Invokes and clears the finish callback; if a deactivation delay state already
            // invoked it, it is null here and nothing runs.
            m_interactableStateMachine.InvokeFinishInteractionCallback();
            MapMarkerConstants.s_MapMarkerObjectUpdated?.Invoke(m_interactable);

            for (int i = 0; i < m_liDeactivationEvents.Count; i++)
            {
                // Caller is null when no entity is interacting, such as when the machine resets
                // the interactable itself.
                var caller = m_interactableStateMachine.Interactable.InteractingEntity != null
                    ? m_interactableStateMachine.Interactable.InteractingEntity.gameObject
                    : null;

                m_liDeactivationEvents[i].OnActivation(caller, m_interactableStateMachine.Interactable.gameObject);
            }
            
            // Single-use interactables stop here without re-enabling the collider, so they cannot
            // be interacted with again.
            if (m_interactable.bSingleInteraction)
            {
                m_interactableStateMachine.StopStateMachine();
                return;
            }
            
            m_interactable.ActivateCollider();
            m_interactable.InvokeInteractionUIUpdate();
            
            // `StopStateMachine` calls `ExitState` on this state, which is still the machine's
            // current state, and leaves the machine idle with no current state.
            m_interactableStateMachine.StopStateMachine();
        }
        
        protected override void PlayEnterStateSfx()
        {
            base.PlayEnterStateSfx();
            
            MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(m_interactable.FXData?.DeactivationOneShotSfx, m_interactable.transform.position, m_interactable.transform.rotation, m_interactable.FXData?.Audio3DSettings, m_interactable.FXData);
            
            // Plays the inactive loop rather than a deactivation-specific loop.
            m_stateLoopSfx = MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayLoop(m_interactable.FXData?.InactiveLoopSfx, m_interactable.transform.position, m_interactable.transform.rotation, m_interactable.transform, m_interactable.FXData?.Audio3DSettings, m_interactable.FXData);
            
            m_interactableStateMachine.CurrentStateLoop = m_stateLoopSfx;
        }
    }
}
