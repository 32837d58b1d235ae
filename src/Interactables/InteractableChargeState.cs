/*
 * Implements the charge (hold-to-interact) phase of the interactable state machine. On entry it
 * fixes a target duration and shows the charge visual. Each update then advances a timer and
 * reports progress to the UI, through a per-player input event for non-trigger interactables or a
 * per-object delay event for trigger ones. When the timer reaches the duration and interaction is
 * allowed, it asks the state machine for the next state. On exit it resets progress. A forced stop
 * restores the visual of the resting state instead of deactivating the collider.
 */
using System;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Audio;
using ELLEDEX.Entities.PossessionSystem;
using UnityEngine;

namespace ELLEDEX.Interactables
{
    [Serializable]
    public class InteractableChargeState : InteractableStateBase
    {
        /// <summary>
        /// Selects which preset duration `fGetInteractionDuration` uses;
        /// `m_fCustomInteractionDuration` only applies when this is `Custom`.
        /// </summary>
        [SerializeField] private Interactable.InputDuration m_eInteractionDuration;
        [SerializeField] private float m_fCustomInteractionDuration;

        /// <summary>
        /// Target duration, captured once on entry so a change to the settings mid-charge does not
        /// affect the running charge.
        /// </summary>
        private float m_fInteractionTime;
        /// <summary>
        /// Elapsed charge time; it grows across updates and is set back to zero only in
        /// `ResetInteractionProgress`.
        /// </summary>
        private float m_fInteractionTimer;

        /// <summary>
        /// Created lazily and reused on every entry to avoid allocating a new event per update.
        /// </summary>
        private PlayerInteractionInputUpdateEvent m_playerInteractionInputUpdateEvent;

        protected override void OnEnterState()
        {
            m_playerInteractionInputUpdateEvent ??= new PlayerInteractionInputUpdateEvent(-1);
            // `-1` is used as the player id when no entity is interacting.
            m_playerInteractionInputUpdateEvent.m_iPlayerId = m_interactable.InteractingEntity != null ? m_interactable.InteractingEntity.iPlayerId : -1;
            
            m_fInteractionTime = fGetInteractionDuration();
            m_interactable.SetVisual(StateData.goStateVisual, InteractableStateMachine.InteractableState.Charge);
        }

        public override void OnUpdateState(float _fDeltaTime)
        {
            m_fInteractionTimer += _fDeltaTime;
            
            // Progress is elapsed over target, e.g. 0.5 s into a 2 s charge sends 0.25.
            UpdateUITimer(m_fInteractionTimer / m_fInteractionTime);
            
            // Both conditions are needed. If interaction is disallowed the state keeps running,
            // the timer keeps growing, and reported progress can exceed 1 until interaction is
            // allowed again.
            if (m_fInteractionTimer >= m_fInteractionTime && m_interactable.bInteractionAllowed)
            {
                // Final UI value: trigger interactables report 1, non-trigger ones report 0.
                UpdateUITimer(m_interactable.bIsTrigger ? 1f : 0f);
                // `RequestNextState` picks the activation or deactivation path depending on
                // whether the interactable is currently active.
                m_interactableStateMachine.EnterState(m_interactableStateMachine.RequestNextState());
            }
        }
        
        /// <summary>
        /// Does nothing unless placeholder UI is shown. Non-trigger interactables update the
        /// interacting player's input progress, and trigger interactables raise an
        /// `InteractionDelayEvent` for this object.
        /// </summary>
        private void UpdateUITimer(float _fProgress)
        {
            if (!m_interactable.bShowPlaceHolderUI) return;
            
            if (!m_interactable.bIsTrigger)
            {
                m_playerInteractionInputUpdateEvent.m_fInputProgress = _fProgress;
                MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.TriggerEvent(m_playerInteractionInputUpdateEvent);
                return;
            }
            MonoBehaviourSingleton<UnityEventManager<GeneralGameEvent>>.Instance.TriggerEvent(new InteractionDelayEvent(m_interactable.gameObject, _fProgress));
        }

        protected override void OnExitState(bool _bForceStopped)
        {
            // Runs first so the timer is zero and the UI is cleared on both normal and forced
            // exits.
            ResetInteractionProgress();

            if (_bForceStopped)
            {
                // Picks the visual of the resting state. If active, that is the activation state's
                // visual. If inactive with a deactivation state, that is the deactivation visual.
                // Otherwise it is null and the starting visual is used.
                InteractableStateData targetState = m_interactable.bInteractableActive ? m_interactableStateMachine.ActivationState.StateData : (m_interactableStateMachine.bEnableDeactivationState ? m_interactableStateMachine.DeactivationState.StateData : null);
                m_interactable.SetVisual(targetState != null ? targetState.goStateVisual : m_interactableStateMachine.goStartingVisual, m_interactable.bInteractableActive ? InteractableStateMachine.InteractableState.Activation : InteractableStateMachine.InteractableState.Deactivation);

                UpdateUITimer(m_interactable.bIsTrigger ? 1f : 0f);
                return;
            }
            
            // A completed charge disables the collider so the interactable cannot be triggered
            // again while the following states run.
            m_interactable.DeactivateCollider();
        }

        private void ResetInteractionProgress()
        {
            // The timer is zeroed before the UI check so it is reset even when no placeholder UI
            // is shown.
            m_playerInteractionInputUpdateEvent.m_fInputProgress = m_fInteractionTimer = 0f;
            if (!m_interactable.bShowPlaceHolderUI) return;
            
            if (!m_interactable.bIsTrigger)
            {
                MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.TriggerEvent(m_playerInteractionInputUpdateEvent);
                return;
            }
            MonoBehaviourSingleton<UnityEventManager<GeneralGameEvent>>.Instance.TriggerEvent(new InteractionDelayEvent(m_interactable.gameObject, 1));
        }
        
        /// <summary>
        /// Maps the duration setting to the shared input constants; an unknown value yields 0.
        /// </summary>
        internal float fGetInteractionDuration()
        {
            return m_eInteractionDuration switch
            {
                Interactable.InputDuration.Short => InputUtils.RewiredControllerManager.InputConstants.fShortInteractionDuration,
                Interactable.InputDuration.Medium => InputUtils.RewiredControllerManager.InputConstants.fMediumInteractionDuration,
                Interactable.InputDuration.Long => InputUtils.RewiredControllerManager.InputConstants.fLongInteractionDuration,
                Interactable.InputDuration.Custom => m_fCustomInteractionDuration,
                _ => 0
            };
        }
        
        protected override void PlayEnterStateSfx()
        {
            // The base call stops whatever loop the previous state left playing before this
            // state's charge one-shot and loop start.
            base.PlayEnterStateSfx();
            
            MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(m_interactable.FXData?.ChargeOneShotSfx, m_interactable.transform.position, m_interactable.transform.rotation, m_interactable.FXData?.Audio3DSettings, m_interactable.FXData);
            
            m_stateLoopSfx = MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayLoop(m_interactable.FXData?.ChargeLoopSfx, m_interactable.transform.position, m_interactable.transform.rotation, m_interactable.transform, m_interactable.FXData?.Audio3DSettings, m_interactable.FXData);
            // The loop is published on the machine so the next state's `PlayEnterStateSfx` can
            // stop it.
            m_interactableStateMachine.CurrentStateLoop = m_stateLoopSfx;
        }
    }
}
