/*
 * A lightweight interactable component that registers itself with entity interaction components
 * entering its trigger collider and unregisters on exit or when disabled. Pressing the input
 * starts the interaction at once, or after a charge time during which a coroutine reports progress
 * to the player UI each frame. Releasing the input cancels the charge. The base `StartInteraction`
 * only invokes the finish callback; subclasses override it and the virtual settings for priority,
 * rumble and animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.Extensions;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using Sirenix.OdinInspector;
using UnityEngine;
using CustomLocalizedString = ELLEDEX.Loca.CustomLocalizedString;

namespace ELLEDEX.Interactables
{
    public class SimpleInteractable : SerializedMonoBehaviour, IInteractable
    {
        /// <summary>
        /// Its world position is returned as the interaction hint position.
        /// </summary>
        [SerializeField] private Transform m_tInteractionPromptAnchor;
        [SerializeField] private Collider m_interactionTrigger;
        /// <summary>
        /// Zero means the interaction starts immediately on input down; above zero it is charged by
        /// the coroutine.
        /// </summary>
        [SerializeField, Min(0)] private float m_fInteractionChargeTime;
        [SerializeField] private CustomLocalizedString m_interactionPrompt;
        [SerializeField] private InteractableIndicator m_interactableIndicator;

        /// <summary>
        /// Fixed priority of 2 unless a subclass overrides it.
        /// </summary>
        public virtual int iInteractionPriority => 2;
        public string strActivationPrompt => m_interactionPrompt.strGetLocalizedText();
        public virtual bool bUseRumble => false;
        public virtual bool bUseHoldInteractionRumble => false;
        public float fInteractionChargeTime => m_fInteractionChargeTime;

        public virtual bool bInteractionAllowedDuringCasting => false;
        public virtual bool bPlayInteractionAnimation => false;

        private List<EntityInteractionComponent> m_liInteractionComponentsInTrigger;
        /// <summary>
        /// Created on first registration and used to unregister from every component when disabled.
        /// `Add` does not check for duplicates.
        /// </summary>
        private List<EntityInteractionComponent> m_liRegisteredInteractionComponents;
        /// <summary>
        /// Handle of the running charge coroutine, shared by the start and stop helpers so only one
        /// charge runs at a time.
        /// </summary>
        private IEnumerator m_coroDelayedInteraction;
        /// <summary>
        /// Created on the first charge with that entity's player id and reused for later charges.
        /// </summary>
        private PlayerInteractionInputUpdateEvent m_playerInteractionInputUpdateEvent;

        public event Action<IInteractable> UpdateInteractionPrompt;

        protected virtual void OnDestroy()
        {
            m_playerInteractionInputUpdateEvent = null;
        }

        protected virtual void OnEnable()
        {
            //Register Entities that are already in the trigger
            if (m_liInteractionComponentsInTrigger != null)
            {
                for (int i = 0; i < m_liInteractionComponentsInTrigger.Count; i++)
                {
                    RegisterInteractionComponent(m_liInteractionComponentsInTrigger[i]);
                }
            }
        }

        protected virtual void OnDisable()
        {
            // Disabling unregisters from all components and cancels any charge, so a disabled
            // object never completes an interaction.
            UnregisterAllInteractables();
            this.StopCoroutine(ref m_coroDelayedInteraction);
        }

        protected virtual void Awake()
        {
            // The indicator is bound once and shown from the start.
            if (m_interactableIndicator != null)
            {
                m_interactableIndicator.SetInteractable(this);
                m_interactableIndicator.SetTargetActiveState(true);
            }
        }

        protected virtual void OnTriggerEnter(Collider _other)
        {
            // Colliders without an entity interaction component are ignored.
            if (!Interactable.bTryGetInteractionComponentFromCollider(_other, out var entityInteraction)) return;
            RegisterInteractionComponent(entityInteraction);
        }

        private void RegisterInteractionComponent(EntityInteractionComponent entityInteraction)
        {
            // The component learns about this interactable before it is added to the list used for
            // later unregistration.
            entityInteraction.RegisterInteractable(this);

            m_liRegisteredInteractionComponents ??= new List<EntityInteractionComponent>();
            m_liRegisteredInteractionComponents.Add(entityInteraction);
        }

        protected virtual void OnTriggerExit(Collider _other)
        {
            if (!Interactable.bTryGetInteractionComponentFromCollider(_other, out var entityInteraction)) return;
            UnregisterInteractionComponent(entityInteraction);
        }

        private void UnregisterInteractionComponent(EntityInteractionComponent entityInteraction)
        {
            if (m_liInteractionComponentsInTrigger != null)
            {
                // The lookup comes first so the component is forgotten even if it was never
                // registered.
                m_liInteractionComponentsInTrigger.Remove(entityInteraction);
            }
            
            entityInteraction.UnregisterInteractable(this);
            m_liRegisteredInteractionComponents?.Remove(entityInteraction);
        }

        private void UnregisterAllInteractables()
        {
            if (m_liRegisteredInteractionComponents != null)
            {
                for (int i = 0; i < m_liRegisteredInteractionComponents.Count; i++)
                {
                    m_liRegisteredInteractionComponents[i].UnregisterInteractable(this);
                }

                // Nulling the list is reset enough: `RegisterInteractionComponent` re-creates it
                // on demand.
                m_liRegisteredInteractionComponents = null;
            }
            
            m_liInteractionComponentsInTrigger = null;
        }
        
        protected virtual void StartInteraction(Entity _entity, IInteractable.InteractionFinishedEvent _onFinishedCallback)
        {
            // Default behaviour finishes immediately; subclasses override this to perform the
            // actual interaction.
            _onFinishedCallback?.Invoke();
        }

        public virtual bool bUseContinuousInteractionVFX()
        {
            return false;
        }

        #region Interaction Charge

        public virtual void IOnInteractionDown(Entity _entity, IInteractable.InteractionFinishedEvent _onFinishedCallback = null)
        {
            if (m_fInteractionChargeTime > 0)
            {
                // A new press restarts the charge through the shared handle rather than running a
                // second coroutine.
                this.TryStartCoroutine(ref m_coroDelayedInteraction, coroStartInteractionAfterDelay(_entity, _onFinishedCallback));
            }
            else
            {
                StartInteraction(_entity, _onFinishedCallback);
            }
        }

        private IEnumerator coroStartInteractionAfterDelay(Entity _entity, IInteractable.InteractionFinishedEvent _onFinishedCallback = null)
        {
            m_playerInteractionInputUpdateEvent ??= new PlayerInteractionInputUpdateEvent(_entity.iPlayerId);
            
            // Progress is elapsed over charge time per frame, e.g. a 1 s charge at 0.4 s frames
            // sends 0.4, 0.8, then 1.2 before the loop ends.
            float fTime = 0;
            while (fTime < m_fInteractionChargeTime)
            {
                fTime += Time.deltaTime;

                m_playerInteractionInputUpdateEvent.m_fInputProgress = fTime / m_fInteractionChargeTime;
                MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.TriggerEvent(m_playerInteractionInputUpdateEvent);
                yield return null;
            }

            // Runs on the frame after the last progress event, once the accumulated time has
            // reached the charge time.
            StartInteraction(_entity, _onFinishedCallback);
        }
        #endregion

        /// <summary>
        /// Releasing the input cancels the charge coroutine.
        /// </summary>
        public virtual void IOnInteractionUp()
        {
            this.StopCoroutine(ref m_coroDelayedInteraction);
        }

        public Vector3 v3GetInteractionHintPosition()
        {
            // Reads the anchor's current position each call, so the hint follows the anchor if it
            // moves.
            return m_tInteractionPromptAnchor.position;
        }
    }
}
