/*
 * Drives an `Interactable` through up to five states: charge, activation delay, activation,
 * deactivation delay and deactivation. Enable flags and delay values decide which of them are
 * used. `InitializeStateMachine` must run first to bind each state. `StartInteraction` or
 * `DeactivateInteractable` then starts a run, `Update` forwards frame time to the current state,
 * and each state advances the run through `EnterState` with `RequestNextState`. An optional finish
 * callback is held until a delay or deactivation state invokes it, or until a stop clears it.
 * `CurrentStateLoop` is shared between states so each new state can stop the loop of the previous
 * one.
 */
using System;
using ELLEDEX.Audio;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.Interactables
{
    [Serializable]
    public class InteractableStateMachine : IDisposable
    {
        /// <summary>
        /// Passed to `SetVisual` alongside the visual object to say which phase the visual belongs
        /// to.
        /// </summary>
        public enum InteractableState
        {
            Charge = 0,
            ActivationDelay = 1,
            Activation = 2,
            DeactivationDelay = 3,
            Deactivation = 4,
        }

        /// <summary>
        /// Gates `Update`; set by the start methods and cleared by `StopStateMachine`.
        /// </summary>
        private bool m_bIsRunning;
        private Interactable m_interactable;
        
        [SerializeField] private InteractableChargeState m_chargeState = new InteractableChargeState();
        [SerializeField] private InteractableActivationDelayState m_activationDelayState = new InteractableActivationDelayState();
        [SerializeField] private InteractableActivationState m_activationState = new InteractableActivationState();
        [SerializeField] private InteractableDeactivationDelayState m_deactivationDelayState = new InteractableDeactivationDelayState();
        [SerializeField] private InteractableDeactivationState m_deactivationState = new InteractableDeactivationState();
        
        /// <summary>
        /// When false, `StartInteraction` skips charging and goes straight to the next state.
        /// </summary>
        [SerializeField] private bool m_bEnableChargeState;
        [SerializeField] private bool m_bEnableActivationDelayState;
        [SerializeField] private bool m_bEnableDeactivationDelayState;
        [SerializeField] private bool m_bEnableDeactivationState;

        [SerializeField, Tooltip("Used if the interactable does not require a deactivation state, f.e. single-activation interactables.")] 
        private GameObject m_goStartingVisual;

        /// <summary>
        /// Held for one run only: cleared on invocation, on stop and on dispose.
        /// </summary>
        private IInteractable.InteractionFinishedEvent m_interactionFinishedCallback;
        
        public bool bIsRunning => m_bIsRunning;
        public Interactable Interactable => m_interactable;
        
        public InteractableStateBase CurrentState { get; private set; }
        
        public bool bHasChargeState => m_bEnableChargeState;
        public InteractableChargeState ChargeState => m_chargeState;
        
        public InteractableActivationDelayState ActivationDelayState => m_activationDelayState;
        public InteractableActivationState ActivationState => m_activationState;

        public bool bEnableDeactivationDelayState => m_bEnableDeactivationDelayState;
        public InteractableDeactivationDelayState DeactivationDelayState => m_deactivationDelayState;
        public bool bEnableDeactivationState => m_bEnableDeactivationState;
        public InteractableDeactivationState DeactivationState => m_deactivationState;

        public GameObject goStartingVisual => m_goStartingVisual;

        /// <summary>
        /// Loop sound of the most recently entered state that published one, stopped by the next
        /// state's entry and by `Dispose`.
        /// </summary>
        public AutoRecycleAudioSource CurrentStateLoop { get; set; }

        /// <summary>
        /// Must run before any state is entered, because states read `m_interactable` and this
        /// machine through fields set here.
        /// </summary>
        public void InitializeStateMachine(Interactable _interactable)
        {
            m_interactable = _interactable;
            m_chargeState.InitState(m_interactable, this);
            m_activationDelayState.InitState(m_interactable, this);
            m_activationState.InitState(m_interactable, this);
            m_deactivationDelayState.InitState(m_interactable, this);
            m_deactivationState.InitState(m_interactable, this);
        }

        #region State Machine Logic

        /// <summary>
        /// An active interactable with a deactivation state is deactivated normally, including
        /// events and callback. Otherwise the run is force-stopped and the interactable is marked
        /// inactive with no entity. It then shows the deactivation visual if that state is enabled,
        /// or the starting visual if not.
        /// </summary>
        internal void ResetStateMachine()
        {
            if (m_interactable.bInteractableActive && m_bEnableDeactivationState)
            {
                EnterState(m_deactivationState);
            }
            else
            {
                StopStateMachine(true);
                m_interactable.SetInteractableActiveState(null, false);
                
                m_interactable.SetVisual(m_bEnableDeactivationState ? m_deactivationState.StateData.goStateVisual : m_goStartingVisual, InteractableStateMachine.InteractableState.Deactivation);
            }
        }

        /// <summary>
        /// Replaces any stored callback and starts with the charge state if enabled; otherwise it
        /// enters the activation or deactivation path directly.
        /// </summary>
        public void StartInteraction(IInteractable.InteractionFinishedEvent _onFinishedCallback = null)
        {
            m_bIsRunning = true;
            m_interactionFinishedCallback = _onFinishedCallback;
            
            if (m_bEnableChargeState)
            {
                EnterState(ChargeState);
            }
            else
            {
                EnterState(RequestNextState());
            }
        }

        /// <summary>
        /// Starts a run without charging or setting a new callback; from an active interactable
        /// `RequestNextState` leads to the deactivation path.
        /// </summary>
        public void DeactivateInteractable()
        {
            m_bIsRunning = true;
            EnterState(RequestNextState());
        }

        /// <summary>
        /// The previous state always exits as a normal, non-forced exit; forced exits only come
        /// from `StopStateMachine`.
        /// </summary>
        internal void EnterState(InteractableStateBase _newState)
        {
            if (CurrentState != null)
            {
                CurrentState.ExitState(false);
            }
            
            CurrentState = _newState;
            if(CurrentState != null)
                CurrentState.EnterState();
        }

        /// <summary>
        /// Cleared after invoking so the callback runs at most once per run.
        /// </summary>
        internal void InvokeFinishInteractionCallback()
        {
            m_interactionFinishedCallback?.Invoke();
            m_interactionFinishedCallback = null;
        }

        /// <summary>
        /// While running, a current state is expected; only `StopStateMachine` clears it together
        /// with the running flag.
        /// </summary>
        public void Update(float _fDeltaTime)
        {
            if (m_bIsRunning)
            {
                CurrentState.OnUpdateState(_fDeltaTime);
            }
        }

        /// <summary>
        /// Only a charge in progress is interrupted. The forced stop makes the charge state restore
        /// the resting visual and keep the collider enabled.
        /// </summary>
        public void TryInterruptInteractionCharge()
        {
            if (bIsRunning && CurrentState == ChargeState)
            {
                StopStateMachine(true);
            }
        }
        
        /// <summary>
        /// Active interactables go down the deactivation path, inactive ones down the activation
        /// path.
        /// </summary>
        public InteractableStateBase RequestNextState()
        {
            return m_interactable.bInteractableActive ? GetNextDeactivationState() : GetNextActivationState();
        }

        private InteractableStateBase GetNextActivationState()
        {
            // A delay state is used only when enabled and its delay is above zero; an enabled
            // delay of 0 goes straight to activation.
            return m_bEnableActivationDelayState && ActivationDelayState.fActivationDelay > 0 ? ActivationDelayState : ActivationState;
        }

        private InteractableStateBase GetNextDeactivationState()
        {
            // E.g. an active interactable with both deactivation states disabled falls through to
            // the activation path and activates again.
            return m_bEnableDeactivationDelayState && DeactivationDelayState.fDeactivationDelay > 0
                ? DeactivationDelayState
                : m_bEnableDeactivationState ? DeactivationState : GetNextActivationState();
        }

        /// <summary>
        /// Exits the current state with the given forced flag, then clears the state, the running
        /// flag and any pending callback.
        /// </summary>
        public void StopStateMachine(bool _bForceStopped = false)
        {
            if (CurrentState != null)
            {
                CurrentState.ExitState(_bForceStopped);
            }

            CurrentState = null;
            m_bIsRunning = false;
            m_interactionFinishedCallback = null;
        }

        /// <summary>
        /// Stops the shared loop and drops references so the states and interactable can be
        /// collected.
        /// </summary>
        public void Dispose()
        {
            if (CurrentStateLoop != null)
            {
                CurrentStateLoop.StopPlaying();
            }

            CurrentStateLoop = null;

            m_activationDelayState = null;
            m_activationState = null;
            m_deactivationDelayState = null;
            m_deactivationState = null;
            m_interactable = null;
            m_interactionFinishedCallback = null;
        }
        #endregion
    }
}
