/*
 * Each update, chooses which registered interactable an entity would use, and turns the player's
 * interact button into press and release calls on it. OnUpdate picks the best interactable by
 * priority and distance, skipping those not allowed while a cast sequence runs, and
 * SetBestInteractable publishes the choice to a per-player static slot and a
 * PlayerInteractableChangedEvent. A Rewired delegate bound on possession drives OnInteract: a
 * press starts the interaction with sound, rumble, animation and VFX. A release, the
 * interactable's finish callback, disabling or losing the interactable ends it, and blockers from
 * the IEntityInputReceiver methods suppress new presses.
 */
using System;
using System.Collections.Generic;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Audio;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameConstants;
using ELLEDEX.Interactables;
using ELLEDEX.InputUtils;
using Rewired;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using PlayerController = ELLEDEX.Entities.PossessionSystem.PlayerEntityController;

namespace ELLEDEX.Entities.SubComponents
{
    public class EntityInteractionComponent : EntitySubComponent, IEntityInputReceiver
    {
        #region Static Events
            
            internal event Action<IInteractable> OnBeginInteraction;

            public static event Action<int> OnFailInteraction;

        #endregion
        
        /// <summary>
        /// One slot per player id; only ids 0 and 1 are published, and any other id leaves both
        /// slots untouched.
        /// </summary>
        public static IInteractable Player1Interactable { get; private set; } = null;
        public static IInteractable Player2Interactable { get; private set; } = null;
        
        /// <summary>
        /// All interactables this agent can interact with.
        /// </summary>
        [DebugWatch]
        [OdinSerialize]
        private List<IInteractable> m_liInteractables = new List<IInteractable>();
        
        /// <summary>
        /// Holds a squared distance; it is reset to infinity at the start of each update and is
        /// only meaningful within that update.
        /// </summary>
        private float m_fShortestDistance = float.PositiveInfinity;

        private Rewired.Player m_rePlayer;

        [SerializeField]
        private RewiredInputDelegateData m_interactionInputDown;
        
        /// <summary>
        /// The current choice, which OnUpdate leaves unchanged while an interaction is held.
        /// </summary>
        private IInteractable m_bestInteractable;

        [DebugWatch] 
        public bool bInteractionEnabled { get; private set; } = true;
        
        [DebugWatch]
        private bool m_bInteracting;

        /// <summary>
        /// A set, so adding the same blocker twice stores one entry and a single removal clears it.
        /// Any entry at all blocks new presses.
        /// </summary>
        private HashSet<UnityEngine.Object> m_hashInputBlockers = new HashSet<UnityEngine.Object>();

        private AutoRecycleParticleSystem m_vfxContinuousInteraction;
        
        private RumbleRuntimeData m_interactionRumble;

        private bool m_bInCastSequence;
        
        /// <summary>
        /// Resets the static state shared by all instances, including the subscribers of the static
        /// failure event.
        /// </summary>
        internal static void ClearStatics()
        {
            OnFailInteraction = null;
            Player1Interactable = null;
            Player2Interactable = null;
        }
        
        internal void EnableInteraction(bool _bEnable)
        {
            // Ignore when no changes needed.
            if (bInteractionEnabled == _bEnable)
                return;
            
            // After the flag changes, an active hold is ended when disabling, and the change event
            // is raised with the current interactable as both old and new, so listeners see only
            // the enabled flag change.
            bInteractionEnabled = _bEnable;

            if (bInteractionEnabled == false && m_bInteracting)
            {
                StopActiveInteraction();
            }

            // All existing prompts remain but become disabled.
            InvokeInteractableChangedEvent(m_bestInteractable);
        }
        
        #region Unity Callback Methods

            public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
            {
                m_entity.SubComponent<EntityAbilityHandler>().OnStartedAbility -= OnStartedCastSequence;

                OnBeginInteraction = null;
                
                // Clears only this player's static slot, so the other player's choice survives.
                if (m_entity.iPlayerId == 0)
                {
                    Player1Interactable = null;
                }
                else if (m_entity.iPlayerId == 1)
                {
                    Player2Interactable = null;
                }
            }

            public override void OnPossessEntity(EntityController _entityController)
            {
                base.OnPossessEntity(_entityController);
                
                PlayerController playerController = EntityPossessionManager.Instance.GetPlayerController(
                                                                                   _entityController.CurrentPossessedEntity.iPlayerId);

                // The Rewired player comes from the possessing player's controller, and its id is
                // later reported in the change event.
                m_rePlayer = playerController.rePlayer;
                // Bound for every event type of the interaction action, so OnInteract itself tells
                // presses from releases.
                m_rePlayer.AddInputEventDelegate(OnInteract, UpdateLoopType.Update, InputActionEventType.All, m_interactionInputDown.iActionId);

                m_entity.SubComponent<EntityAbilityHandler>().OnStartedCastSequence += OnStartedCastSequence;
                m_entity.SubComponent<EntityAbilityHandler>().OnBeforeCastSequenceFinished += OnBeforeCastSequenceFinished;
            }
            
            private void OnStartedCastSequence(AbilityUsageData _abilityUsageData)
            {
                m_bInCastSequence = true;
                
                // Clearing the current pick through SetBestInteractable also releases a hold on
                // it.
                if (m_bestInteractable != null && m_bestInteractable.bInteractionAllowedDuringCasting == false)
                {
                    SetBestInteractable(null);
                }
            }

            private void OnBeforeCastSequenceFinished(EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode, AbilityUsageData _abilityUsageData)
            {
                m_bInCastSequence = false;
            }

            internal override void OnUpdate(float _fDeltaTime)
            {
                // The local pick starts from the previous best, so it survives when every
                // candidate is skipped.
                m_fShortestDistance = float.PositiveInfinity;
                IInteractable bestInteractable = m_bestInteractable;
                
                // Find the best Interactable to use.
                // Prioritize ones with higher priority and distance.
                if (m_liInteractables.Count > 0)
                {
                    for (int i = 0; i < m_liInteractables.Count; i++)
                    {
                        if (m_liInteractables[i].bInteractionAllowedDuringCasting == false)
                        {
                            if (m_bInCastSequence)
                                continue;
                        }
                        
                        // Candidates are measured against the previous frame's best, not the
                        // running local pick, and a lower iInteractionPriority number wins; within
                        // one pass, a later qualifying candidate overwrites an earlier one.
                        // Example: if the previous best has priority 2, a candidate with priority
                        // 1 is picked, while one with priority 3 is ignored.
                        if (m_bestInteractable == null || m_liInteractables[i].iInteractionPriority < m_bestInteractable.iInteractionPriority)
                        {
                            bestInteractable = m_liInteractables[i];
                        }
                        else if (m_bestInteractable.iInteractionPriority == m_liInteractables[i].iInteractionPriority)
                        {
                            // At equal priority, the squared distance from each hint position to
                            // the entity decides. Example: with the previous best at squared
                            // distance 9 and a candidate at 4, the candidate is picked. The
                            // previous best compared with itself never replaces anything, since
                            // equal is not less.
                            float fPlayerDistance = Vector3.SqrMagnitude(m_bestInteractable.v3GetInteractionHintPosition() - m_entity.transform.position);
                            m_fShortestDistance = fPlayerDistance;

                            float fOtherDistance = Vector3.SqrMagnitude(m_liInteractables[i].v3GetInteractionHintPosition() - m_entity.transform.position);
                            if (fOtherDistance < m_fShortestDistance)
                            {
                                m_fShortestDistance = fOtherDistance;
                                bestInteractable = m_liInteractables[i];
                            }
                        }
                    }
                }
                else
                {
                    bestInteractable = null;
                }

                // Avoid writing and checks when crucial part happening.
                if (m_bInteracting == false)
                    SetBestInteractable(bestInteractable);
            }

        #endregion

        #region Interactable List

            public void RegisterInteractable(IInteractable _iInteractable)
            {
                // Duplicates are ignored, so each interactable appears once in the candidate list.
                if (m_liInteractables.Contains(_iInteractable) == false)
                    m_liInteractables.Add(_iInteractable);
            }

            public void UnregisterInteractable(IInteractable _iInteractable)
            {
                m_liInteractables.Remove(_iInteractable);
                
                // Losing the current pick stops hold rumble and clears the pick at once instead of
                // waiting for the next update. SetBestInteractable also sends the release if a
                // hold was active.
                if (m_bestInteractable == _iInteractable)
                {
                    StopInteractionRumble();
                    SetBestInteractable(null);
                }
            }

        #endregion

        #region Interaction Logic

            private void SetBestInteractable(IInteractable _IInteractable)
            {
                // Returns early for the same interactable, so repeated updates raise no events.
                if (m_bestInteractable == _IInteractable)
                    return;

                // A hold on the outgoing interactable gets its release first, and the interacting
                // flag is cleared, which updates animation and VFX.
                if (m_bestInteractable != null && m_bInteracting)
                {
                    m_bestInteractable.IOnInteractionUp();
                    SetIsInteracting(false);
                }
                
                IInteractable prevInteractable = m_bestInteractable;
                m_bestInteractable = _IInteractable;

                if (m_entity.iPlayerId == 0)
                    Player1Interactable = m_bestInteractable;
                else if (m_entity.iPlayerId == 1)
                    Player2Interactable = m_bestInteractable;
                
                InvokeInteractableChangedEvent(prevInteractable);
            }

            private void InvokeInteractableChangedEvent(IInteractable _IOldInteractable = null)
            {
                if (UnityEventManager<PlayerEvent>.Instance != null)
                {
                    // Reports the player by the Rewired player id captured on possession, together
                    // with the old and new interactable and the enabled flag. Nothing is sent when
                    // no event manager instance exists.
                    UnityEventManager<PlayerEvent>.Instance.TriggerEvent(new PlayerInteractableChangedEvent(m_rePlayer.id, 
                                                                                                      _IOldInteractable, 
                                                                                                      m_bestInteractable,
                                                                                                      bInteractionEnabled));
                } 
            }
            
            public void OnInteract(InputActionEventData _input)
            {
                // Any blocker, such as the one added on defeat, silently drops presses, and
                // releases unless a hold is active.
                if ((m_hashInputBlockers.Count > 0 || bInteractionEnabled == false) && (m_bInteracting == false || _input.GetButtonUp() == false))
                    return;
                
                // A button-down with no interactable raises the static failure event with the
                // player id instead. Events that are neither down nor up fall through both
                // branches.
                if (_input.GetButtonDown())
                {
                    if (m_bestInteractable != null)
                    {
                        // Listeners, sound and rumble run before OnInteractionInputDown marks the
                        // hold and calls the interactable.
                        OnBeginInteraction?.Invoke(m_bestInteractable);
                        GameplaySFXHelper.Instance.PlayOneShot(GameConstants.GameConstants.Instance.FXConstants.SfxInteractionOneShot);
                        StartControllerRumble();

                        OnInteractionInputDown();
                    }
                    else
                    {
                        OnFailInteraction?.Invoke(m_entity.iPlayerId);
                    }
                }
                else if (_input.GetButtonUp())
                {
                    StopActiveInteraction();
                }
            }

            internal void OnInteractionInputDown()
            {
                // Callers must make sure m_bestInteractable is set. When the interactable does not
                // want the animation, the start skips the animator and VFX, but the later stop
                // still updates them.
                SetIsInteracting(true, m_bestInteractable.bPlayInteractionAnimation);
                // OnInteractionFinished is handed over so the interactable can end the hold
                // itself.
                m_bestInteractable.IOnInteractionDown(m_entity, OnInteractionFinished);
            }

            private void StartControllerRumble()
            {
                if (m_bestInteractable.bUseRumble == false)
                    return;
                
                // Only the hold rumble is stored, with the interactable's charge time passed
                // along, so it can be stopped early; the one-shot rumble is not kept.
                if (m_bestInteractable.bUseHoldInteractionRumble)
                {
                    m_interactionRumble = ControllerRumble.Instance.StartControllerRumble(m_entity.iPlayerId, 
                                                                                      RewiredControllerManager.Instance.RumbleConstants.OnHoldInteractionRumble, 
                                                                                      m_bestInteractable.fInteractionChargeTime);
                }
                else
                {
                    ControllerRumble.Instance.StartControllerRumble(m_entity.iPlayerId, 
                                                                RewiredControllerManager.Instance.RumbleConstants.OnInteractionRumble);
                }
            }

            private void StopActiveInteraction()
            {
                // Does nothing unless a hold is active. Otherwise rumble stops, the flag clears
                // (updating animation and VFX), and then the interactable gets its release.
                if (m_bestInteractable != null && m_bInteracting)
                {
                    StopInteractionRumble();
                    SetIsInteracting(false);
                    m_bestInteractable.IOnInteractionUp();
                }
            }

            private void OnInteractionFinished()
            {
                // Called by the interactable; it ends the hold without sending IOnInteractionUp
                // back.
                StopInteractionRumble();
                
                SetIsInteracting(false); 
            }

            private void SetIsInteracting(bool _bIsInteracting, bool _bUpdateAnimation = true)
            {
                // Returns early when the state is unchanged, so animation triggers fire and VFX
                // spawn only on a real change.
                if (_bIsInteracting == m_bInteracting)
                    return;

                m_bInteracting = _bIsInteracting;
                if (_bUpdateAnimation)
                    UpdateInteractionAnimation();
            }

            private void UpdateInteractionAnimation()
            {
                m_entity.SubComponent<EntityAnimation>().SetBool(EntityAnimatorParameters.s_iInteractingAnimParam, m_bInteracting);
                
                if (m_bInteracting)
                {
                    // Continuous VFX are stored so the stop path can recycle them, while instant
                    // VFX are spawned once and not tracked.
                    if (m_bestInteractable.bUseContinuousInteractionVFX())
                    {
                        m_vfxContinuousInteraction = m_entity.SpawnUseAbilityVfx(GameConstants.GameConstants.Instance.FXConstants.VfxContinuousInteraction);
                    }
                    else
                    {
                        m_entity.SpawnOneShotUseAbilityVfx(GameConstants.GameConstants.Instance.FXConstants.VfxInstantInteraction);
                    }

                    m_entity.SubComponent<EntityAnimation>().SetTrigger(EntityAnimatorParameters.s_iStartInteractionAnimParam);
                }
                else
                {
                    if (m_vfxContinuousInteraction != null)
                    {
                        GameplayVFXHelper.RecycleParticleSystem(ref m_vfxContinuousInteraction);
                    }
                }
            }
            
            #region IInputReceiver Implementation

                public void IAddInputBlocker(UnityEngine.Object _blocker)
                {
                    m_hashInputBlockers.Add(_blocker);
                }

                public void IRemoveInputBlocker(UnityEngine.Object _blocker)
                {
                    m_hashInputBlockers.Remove(_blocker);
                }

                /// <summary>
                /// Resets from the input handler leave interaction state alone, so a held
                /// interaction keeps going.
                /// </summary>
                public void IResetInputs()
                {
                }

            #endregion

            private void StopInteractionRumble()
            {
                // Only the hold rumble stored by StartControllerRumble can be stopped here.
                if (m_interactionRumble != null)
                {
                    ControllerRumble.Instance.StopRumble(m_interactionRumble);
                }
            }

        #endregion
    }
}
