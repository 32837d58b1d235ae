/*
 * Decides whether a hint indicator for an interactable should be shown and announces changes
 * through a static event; icon changes go out on a separate static action. Visibility needs all of
 * the following: a requested target state, the interactable not being either player's current
 * interactable, a hint anchor, and the object being active in the hierarchy. Work that needs the
 * core scene waits until OrderedInitializer<CoreSceneInitializer> has initialized. After that, the
 * player-interactable-changed event keeps the player flag current. Start subscribes to that event
 * and OnDestroy unsubscribes and clears the target state.
 */
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Interactables;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using UnityEngine;
namespace ELLEDEX.Entities
{
    public class InteractableIndicator : SerializedMonoBehaviour
    {
        [ OdinSerialize]
        IInteractable m_interactable;
        [ SerializeField]
        Transform m_tNoInteractableHintAnchor;

        [ SerializeField]
        private Sprite m_icon;
                        
        [ SerializeField]
        private bool m_bIsStoryIndicator;
        public Sprite Icon { get => m_icon; }
        public bool bIsStoryIndicator { get => m_bIsStoryIndicator; }

        private bool m_bIsInteractableOfPlayer;

        private bool m_bTargetActiveState, m_bActiveState;

        public delegate void IndicatorActiveStateChangedEvent(bool _bActive, InteractableIndicator _indicator);
        /// <summary>
        /// Raised only when the computed active state actually flips, passing the new state and
        /// this indicator.
        /// </summary>
        public static event IndicatorActiveStateChangedEvent OnIndicatorActiveStateChanged;
        public static Action<InteractableIndicator> OnIndicatorIconChangeEvent;

        /// <summary>
        /// True when either an interactable or a fallback anchor is set; Unity's bool conversion
        /// means a destroyed anchor counts as missing.
        /// </summary>
        bool bHasInteractionHintAnchor => m_interactable != null || m_tNoInteractableHintAnchor;

        private void OnDestroy()
        {
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance?.RemoveListener<PlayerInteractableChangedEvent>(OnPlayerInteractableChanged);
            // Clearing the target lets listeners get a final false if the indicator was shown and
            // the core scene is initialized.
            SetTargetActiveState(false);
        }
        protected virtual void OnDisable()
        {
            // When the GameObject is deactivated, activeInHierarchy already reads false here, so a
            // shown indicator reports false.
            UpdateActiveState();
        }
        void OnEnable()
        {
            // Without any anchor the indicator can never become active, so enable work is skipped.
            if (!bHasInteractionHintAnchor) return;

            if (OrderedInitializer<CoreSceneInitializer>.bInitialized) InternalOnEnable();
            else OrderedInitializer<CoreSceneInitializer>.AddInitializedListener(InternalOnEnable);
        }


        protected virtual void InternalOnEnable()
        {
            UpdateActiveState();
        }
        private void Start()
        {
            if (OrderedInitializer<CoreSceneInitializer>.bInitialized)
                ListenToInteractableChangedEvent();
            else OrderedInitializer<CoreSceneInitializer>.AddInitializedListener(ListenToInteractableChangedEvent);
        }

        private void ListenToInteractableChangedEvent()
        {
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.AddListener<PlayerInteractableChangedEvent>(OnPlayerInteractableChanged);
        }

        public void SetInteractable(IInteractable _interactable)
        {
            m_interactable = _interactable;
            // The player check runs through the initialization listener, so it waits for the core
            // scene rather than running immediately.
            OrderedInitializer<CoreSceneInitializer>.AddInitializedListener(UpdateIsPlayerInteractableState);
        }
        public void SetTargetActiveState(bool _bActive)
        {
            m_bTargetActiveState = _bActive;
            // Before initialization the target is only stored; InternalOnEnable or a later call
            // applies it.
            if (!OrderedInitializer<CoreSceneInitializer>.bInitialized) return;
            UpdateActiveState();
        }

        protected void UpdateActiveState()
        {
            bool bNewActiveState = bShouldBeActive();
            
            // Comparing against the last broadcast state keeps repeated updates from re-raising
            // the event.
            if (bNewActiveState != m_bActiveState)
            {
                m_bActiveState = bNewActiveState;
                OnIndicatorActiveStateChanged?.Invoke(m_bActiveState, this);
            }
        }

        bool bShouldBeActive()
        {
            // Example: target true, anchor set, object active, but Player1Interactable equals this
            // interactable, so the result is false and the hint hides while a player targets it.
            return m_bTargetActiveState && !m_bIsInteractableOfPlayer && bHasInteractionHintAnchor && gameObject.activeInHierarchy;
        }

        void OnPlayerInteractableChanged(PlayerInteractableChangedEvent _event)
        {
            UpdateIsPlayerInteractableState();
        }

        void UpdateIsPlayerInteractableState()
        {
            // A null interactable never counts as a player's, even when a player's interactable is
            // also null.
            bool bIsInteractableOfPlayer = m_interactable != null && (EntityInteractionComponent.Player1Interactable == m_interactable
                || EntityInteractionComponent.Player2Interactable == m_interactable);
            m_bIsInteractableOfPlayer = bIsInteractableOfPlayer;
            UpdateActiveState();
        }
        public Vector3 v3GetWorldPosition()
        {
            // Position priority is the interactable's hint position, then the anchor, then the
            // world origin.
            if (m_interactable != null) return m_interactable.v3GetInteractionHintPosition();
            if (m_tNoInteractableHintAnchor != null) return m_tNoInteractableHintAnchor.position;
            return Vector3.zero;
        }

        public void UpdateIcon(Sprite _icon)
        {
            m_icon = _icon;
            // Only the icon changes; the active state is not recomputed.
            OnIndicatorIconChangeEvent?.Invoke(this);
        }
    }
}
