/*
 * Runs the wait between an interaction and activation. On entry it resets a timer, shows its
 * visual and fires the finish-interaction callback. Each OnUpdateState then adds the frame time
 * and moves the state machine to ActivationState once the configured delay has passed. While
 * waiting it can send a progress event for placeholder UI, and SkipDelay lets other code end the
 * wait early.
 */
namespace ELLEDEX.Interactables
{
    using WelroRix.Singletons;
    using WelroRix.Unity.EventManager;
    using ELLEDEX.Audio;
    using ELLEDEX.GameConstants;
    using System;
    using UnityEngine;

    [Serializable]
    public class InteractableActivationDelayState : InteractableStateBase
    {
        public float fActivationDelay { get => m_fActivationDelay; }
        public bool bInputSkipsDelay { get => m_bInputSkipsDelay; }

        [SerializeField]
        private float m_fActivationDelay;
        [SerializeField]
        private bool m_bInputSkipsDelay;

        private float m_fDelayTimeElapsed;

        /// <summary>
        /// The collider is switched off only when input can't skip the delay; with skipping
        /// enabled, the collider is left as it was. The timer is reset here so that entering the
        /// state again starts from zero, not from the last elapsed value.
        /// </summary>
        protected override void OnEnterState()
        {
            if (!m_bInputSkipsDelay)
            {
                m_interactable.DeactivateCollider(false);
            }

            m_fDelayTimeElapsed = 0;
            m_interactable.SetVisual(StateData.goStateVisual, InteractableStateMachine.InteractableState.ActivationDelay);
            m_interactableStateMachine.InvokeFinishInteractionCallback();
        }

        public override void OnUpdateState(float _fDeltaTime)
        {
            m_fDelayTimeElapsed += _fDeltaTime;
            
            if (m_interactable.bShowPlaceHolderUI)
            {
                // Progress is elapsed time over the delay, e.g. 0.5 s into a 2 s delay sends 0.25.
                // It is sent before the transition check, so the final frame reports a value of 1
                // or more.
                MonoBehaviourSingleton<UnityEventManager<GeneralGameEvent>>.Instance.TriggerEvent(new InteractionDelayEvent(m_interactable.gameObject, m_fDelayTimeElapsed / m_fActivationDelay));
            }

            // A delay of zero or less is met on the first update after entry.
            if (m_fDelayTimeElapsed >= m_fActivationDelay)
            {
                m_interactableStateMachine.EnterState(m_interactableStateMachine.ActivationState);
            }
        }

        public void SkipDelay()
        {
            // Sets the timer to the full delay so the next OnUpdateState meets the threshold and
            // enters ActivationState; nothing changes state until that update runs.
            m_fDelayTimeElapsed = m_fActivationDelay;
        }

        /// <summary>
        /// After base handling it plays the delay one-shot and starts the delay loop. The loop
        /// handle is also stored on the state machine as CurrentStateLoop.
        /// </summary>
        protected override void PlayEnterStateSfx()
        {
            base.PlayEnterStateSfx();
            
            MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(m_interactable.FXData?.ActivationDelayOneShotSfx, m_interactable.transform.position, m_interactable.transform.rotation, m_interactable.FXData?.Audio3DSettings, m_interactable.FXData);
            m_stateLoopSfx = MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayLoop(m_interactable.FXData?.ActivationDelayLoopSfx, m_interactable.transform.position, m_interactable.transform.rotation, m_interactable.transform, m_interactable.FXData?.Audio3DSettings, m_interactable.FXData);
            m_interactableStateMachine.CurrentStateLoop = m_stateLoopSfx;
        }
    }
}
