/*
 * Base class for interactable states, giving them a fixed entry and exit order and ownership of a
 * looping sound. The machine calls `InitState` once to bind the interactable and itself. Entry
 * plays sounds before the state logic runs. Exit runs the state logic and then stops the state's
 * own loop.
 */
using System;
using ELLEDEX.Audio;
using UnityEngine;

namespace ELLEDEX.Interactables
{
    [Serializable]
    public abstract class InteractableStateBase
    {
        /// <summary>
        /// Set only by `InitState` and excluded from serialization; states must be initialized
        /// before they are entered.
        /// </summary>
        [NonSerialized] protected Interactable m_interactable;
        [NonSerialized] protected InteractableStateMachine m_interactableStateMachine;
        
        /// <summary>
        /// Loop started by this state; `TryStopStateLoopSfx` stops and clears it on exit.
        /// </summary>
        [NonSerialized] protected AutoRecycleAudioSource m_stateLoopSfx;

        [SerializeField] private InteractableStateData m_stateData = new InteractableStateData();

        public InteractableStateData StateData => m_stateData;

        internal void EnterState()
        {
            // Sounds come first, so the previous state's loop is stopped before `OnEnterState` can
            // change state again.
            PlayEnterStateSfx();
            OnEnterState();
        }

        protected virtual void OnEnterState()
        {
            
        }

        public virtual void OnUpdateState(float _fDeltaTime)
        {
            
        }

        internal void ExitState(bool _bForceStopped)
        {
            // State logic runs before the loop is stopped, so it can still rely on the loop during
            // exit.
            OnExitState(_bForceStopped);
            TryStopStateLoopSfx();
        }

        protected virtual void OnExitState(bool _bForceStopped)
        {
            
        }

        public virtual void InitState(Interactable _interactable, InteractableStateMachine _stateMachine)
        {
            m_interactable = _interactable;
            m_interactableStateMachine = _stateMachine;
        }

        /// <summary>
        /// Overrides must call this before starting their own loop, or the loop published by the
        /// previous state on `CurrentStateLoop` keeps playing.
        /// </summary>
        protected virtual void PlayEnterStateSfx()
        {
            if (m_interactableStateMachine.CurrentStateLoop != null)
            {
                m_interactableStateMachine.CurrentStateLoop.StopPlaying();
            }
        }

        private void TryStopStateLoopSfx()
        {
            if (m_stateLoopSfx == null)
            {
                return;
            }
            
            m_stateLoopSfx.StopPlaying();
            m_stateLoopSfx = null;
        }
    }
}
