/*
 * Implements the countdown between an interactable finishing its active phase and entering its
 * deactivation state. On entry it may disable the collider, invokes the machine's finish callback,
 * restarts the elapsed time and shows its visual. Each update reports the remaining fraction to
 * the UI and switches to the deactivation state once the delay has passed. `SkipDelay` ends the
 * countdown on the next update.
 */
using System;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Audio;
using UnityEngine;

namespace ELLEDEX.Interactables
{
    [Serializable]
    public class InteractableDeactivationDelayState : InteractableStateBase
    {
        [SerializeField] private float m_fDeactivationDelay;
        /// <summary>
        /// When set, the collider stays enabled during the delay; otherwise it is disabled on
        /// entry.
        /// </summary>
        [SerializeField] private bool m_bInputSkipsDelay;
        private float m_fDelayTimeElapsed;
        
        public float fDeactivationDelay => m_fDeactivationDelay;
        public bool bInputSkipsDelay => m_bInputSkipsDelay;

        protected override void OnEnterState()
        {
            if (!m_bInputSkipsDelay)
            {
                m_interactable.DeactivateCollider();
            }
            
            // The interaction is reported finished when the delay begins, not when deactivation
            // happens; the machine clears the callback so the deactivation state does not invoke
            // it again.
            m_interactableStateMachine.InvokeFinishInteractionCallback();
            m_fDelayTimeElapsed = 0;

            m_interactable.SetVisual(StateData.goStateVisual, InteractableStateMachine.InteractableState.DeactivationDelay);
        }

        public override void OnUpdateState(float _fDeltaTime)
        {
            m_fDelayTimeElapsed += _fDeltaTime;

            if(m_interactable.bShowPlaceHolderUI)
                MonoBehaviourSingleton<UnityEventManager<GeneralGameEvent>>.Instance.TriggerEvent(new InteractionTimerEvent(m_interactable.gameObject, 1f - m_fDelayTimeElapsed / m_fDeactivationDelay));
            
            if (m_fDelayTimeElapsed >= m_fDeactivationDelay)
            {
                // Goes straight to the deactivation state object without checking the machine's
                // deactivation-enabled flag.
                m_interactableStateMachine.EnterState(m_interactableStateMachine.DeactivationState);
            }
        }

        /// <summary>
        /// Takes effect on the next `OnUpdateState`, which sees elapsed equal to the delay and
        /// transitions.
        /// </summary>
        public void SkipDelay()
        {
            m_fDelayTimeElapsed = m_fDeactivationDelay;
        }
        
        protected override void PlayEnterStateSfx()
        {
            base.PlayEnterStateSfx();
            
            MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(m_interactable.FXData?.DeactivationDelayOneShotSfx, m_interactable.transform.position, m_interactable.transform.rotation, m_interactable.FXData?.Audio3DSettings, m_interactable.FXData);
            
            m_stateLoopSfx = MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayLoop(m_interactable.FXData?.DeactivationDelayLoopSfx, m_interactable.transform.position, m_interactable.transform.rotation, m_interactable.transform, m_interactable.FXData?.Audio3DSettings, m_interactable.FXData);
            m_interactableStateMachine.CurrentStateLoop = m_stateLoopSfx;
        }
    }
}
