/*
 * Holds the movement and look input an entity acts on. Outside callers fill it in axis by axis,
 * and it is cleaned up once per update: values inside the dead zone collapse to zero, and the look
 * input becomes a world-space direction based on the main camera, falling back to the entity's
 * forward. Spawn, disable, unpossess, defeat and restore either reset the inputs or add and remove
 * a blocker keyed on this handler. These changes are passed on to every registered
 * IEntityInputReceiver, and interaction presses and cast-sequence requests go to sibling
 * subcomponents.
 */
using System;
using System.Collections.Generic;
using ECM.Common;
using WelroRix.Singletons;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.AbilityStateMachine;
using ELLEDEX.EntityAbilities;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;
using ELLEDEX.InputUtils;
using Rewired;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
    public class EntityInputHandler : EntitySubComponent
    {
        /// <summary>
        /// Receivers are notified in insertion order, and AddInputReceiver does not check for
        /// duplicates, so a receiver added twice gets each reset and blocker call twice.
        /// </summary>
        private List<IEntityInputReceiver> m_liInputReceivers = new List<IEntityInputReceiver>();

        private Rewired.Player m_rePlayer;
        
        private EntityAbilityHandler m_abilityHandler;

        /// <summary>
        /// The last recorded movement input. Will be <see cref="Vector2.zero"/>
        /// if character has been standing still for a while.
        /// </summary>
        public Vector2 v2LastMovementInput { get; private set; }

        /// <summary>
        /// Both movement axes share this value: whichever of SetHorizontalMovementInput or
        /// SetVerticalMovementInput ran last decides it, and SetMovementInput keeps the previous
        /// value. It is compared against the vector's magnitude, not per axis.
        /// </summary>
        private float m_fMovementInputDeadZone                              = 0;
        private Vector2 m_v2MovementInput                                  = Vector2.zero;
        public Vector2 v2MovementInput => m_v2MovementInput;

        private float m_fLookDirectionInputDeadZone                         = 0;
        private Vector2 m_v2LookDirectionInput                             = Vector2.zero;
        public Vector2 v2LookDirectionInput => m_v2LookDirectionInput;

        /// <summary>
        /// Both timestamps are written only by ResetAllInputs, from Time.time.
        /// </summary>
        private float m_fLastNoMovementInputTime                            = 0;
        public float fLastNoMovementInputTime => m_fLastNoMovementInputTime;

        private float m_fLastMovementInputTime                              = 0;
        public float fLastMovementInputTime => m_fLastMovementInputTime;

        /// <summary>
        /// Example: a reset with no movement at 2.0 s and a later reset while moving at 5.0 s gives
        /// 3.0 s. The result is negative if the latest reset found no movement, for example 5.0 −
        /// 7.0 = −2.0.
        /// </summary>
        public float fActiveMovementInputDuration => m_fLastMovementInputTime - m_fLastNoMovementInputTime;
        public float fNoMovementInputDuration => Time.time - m_fLastNoMovementInputTime;
        [DebugWatch]
        public Vector3 v3LookDirectionInputWorldSpace { get; private set; }

        /// <summary>
        /// Final look direction in world space. 
        /// Will return character's forward direction in the event of 'v3LookDirectionInputWorldSpace'
        /// returning 0.
        /// </summary>
        [DebugWatch]
        public Vector3 v3WorldSpaceLookDirection { get; private set; }

        private Transform m_tMainCamera;

        #region Agent
        
            #region Unity Callbacks
            
                private void Awake()
                {
                    // Caches the main camera's transform once, so a camera tagged MainCamera must
                    // exist when this runs, and a later camera change is not picked up.
                    m_tMainCamera = Camera.main.transform;                    
                }
            
            #endregion

        #endregion

        #region EntitySubComponent

            internal override void OnBeforeSpawn()
            {
                // Clears the blocker this handler adds on defeat, so a respawned entity starts
                // with input unblocked.
                RemoveGlobalInputBlocker(this);
                ResetAllInputs();
            }

            internal override void OnEnabledStateChanged(bool _bEnabled)
            {
                if (_bEnabled == false)
                    ResetAllInputs();
            }

            internal override void OnUnpossessEntity()
            {
                ClearInputSource();
            }

            internal override void OnUpdate(float _fDeltaTime)
            {
                // Dead zones are applied here, not in the setters, so v2MovementInput can show an
                // unfiltered value until the next update. Example: with a dead zone of 0.2, input
                // (0.1, 0.1) has a magnitude of about 0.14 and becomes zero, and a magnitude
                // exactly equal to the dead zone is zeroed too. With the default of 0, only a zero
                // vector is cleared.
                if (m_v2MovementInput.magnitude <= m_fMovementInputDeadZone)
                    m_v2MovementInput = Vector2.zero;

                if (m_v2LookDirectionInput.magnitude <= m_fLookDirectionInputDeadZone)
                    m_v2LookDirectionInput = Vector2.zero;
                
                // The 2D look input is laid on the ground plane, with y becoming z, and made
                // relative to the cached camera, so stick directions follow the view.
                v3LookDirectionInputWorldSpace = new Vector3(v2LookDirectionInput.x, 0, v2LookDirectionInput.y).relativeTo(m_tMainCamera);
                v3WorldSpaceLookDirection = (v3LookDirectionInputWorldSpace != Vector3.zero) 
                                                ? v3LookDirectionInputWorldSpace 
                                                : transform.forward;
            }

        #endregion

        public override void InitializeSubComponent()
        {
            base.InitializeSubComponent();
            
            // Must run before AgentStartCastSequence, which uses this reference.
            m_abilityHandler = m_entity.SubComponent<EntityAbilityHandler>();
        }
        
        public override void OnEntityDefeated(EntityDestroyData _entityDestroyData)
        {
            // If defeated in Hub World, return control back to main menu.
            if (m_entity.bIsPlayerEntity && GameStateManager.bInHub)
            {
                // In the hub, the controller map switches to the main-menu rule set and no blocker
                // is added on this path.
                RewiredControllerManager.Instance.PushControllerMapRuleSet(m_entity.iPlayerId, ControllerMapRuleSet.MainMenu);
            }
            else
            {
                // Add input-blocker to prevent inputs during the 
                // restart-timer which follows a defeat.
                AddGlobalInputBlocker(this);
            }
        }

        public override void OnEntityRestored()
        {
            // Remove input-blocker. -> Player can return control
            // to their characters.
            RemoveGlobalInputBlocker(this);
        }

        public void ClearInputSource()
        {
            // Drops the Rewired player given by SetPlayerInputSource, then zeroes all inputs and
            // notifies receivers.
            if (m_rePlayer != null)
            {
                m_rePlayer = null;
            }           
            ResetAllInputs();
        }

        public void ResetAllInputs()
        {
            // A reset records whether the entity was moving at that moment: a non-zero movement
            // input stamps the last-movement time, and otherwise the last-no-movement time is
            // stamped. The duration properties are derived from these two stamps.
            float fTimeNow = Time.time;
            if (m_v2MovementInput != Vector2.zero)
            {
                m_fLastMovementInputTime = fTimeNow;
            }
            else
            {
                m_fLastNoMovementInputTime = fTimeNow;
            }

            // Saved before zeroing, so v2LastMovementInput keeps the input that was active when
            // the reset happened.
            v2LastMovementInput = m_v2MovementInput;
            
            m_v2MovementInput = Vector2.zero;
            m_v2LookDirectionInput = Vector2.zero;

            for (int i = 0; i < m_liInputReceivers.Count; i++)
                m_liInputReceivers[i].IResetInputs();
        }
        
        internal void AddInputReceiver(IEntityInputReceiver _IInputReceiver)
        {
            m_liInputReceivers.Add(_IInputReceiver);
        }

        internal void RemoveInputReceiver(IEntityInputReceiver _IInputReceiver)
        {
            m_liInputReceivers.Remove(_IInputReceiver);
        }

        public void AddGlobalInputBlocker(UnityEngine.Object _blocker)
        {
            for (int i = 0; i < m_liInputReceivers.Count; i++)
                m_liInputReceivers[i].IAddInputBlocker(_blocker);
        }

        public void RemoveGlobalInputBlocker(UnityEngine.Object _blocker)
        {
            for (int i = 0; i < m_liInputReceivers.Count; i++)
                m_liInputReceivers[i].IRemoveInputBlocker(_blocker);
        }

        public void SetPlayerInputSource(Rewired.Player _rePlayer)
        {
            m_rePlayer = _rePlayer;
        }

        public void AgentStartCastSequence(Func<bool> _canUseNextChainAbilityCallback = null)
        {
            // The bool returned by the ability handler is discarded.
            m_abilityHandler.bStartCastSequence(_canUseNextChainAbilityCallback);
        }

        /// <summary>Sets the movement-input to the provided values.</summary>
        public void SetMovementInput(Vector2 _v2Input)
        {
            m_v2MovementInput = _v2Input;
        }

        /// <summary>Sets the horizontal-movement-input to the provided value.</summary>
        public void SetHorizontalMovementInput(float _fHorizontal, float _fDeadZone = 0.0f)
        {
            // Overwrites the shared movement dead zone on every call, including with the default
            // 0.
            m_fMovementInputDeadZone = _fDeadZone;
            m_v2MovementInput.x = _fHorizontal;
        }

        /// <summary>Sets the vertical-movement-input to the provided value.</summary>
        public void SetVerticalMovementInput(float _fVertical, float _fDeadZone = 0.0f)
        {
            m_fMovementInputDeadZone = _fDeadZone;
            m_v2MovementInput.y = _fVertical;
        }

        /// <summary>Sets the horizontal-LookDirectionInput-movement-input to the provided value.</summary>
        public void SetHorizontalLookDirectionInput(float _fHorizontal, float _fDeadZone = 0.0f)
        {
            // Same as the movement setters: the shared look dead zone is overwritten by each axis
            // call.
            m_fLookDirectionInputDeadZone = _fDeadZone;
            m_v2LookDirectionInput.x = _fHorizontal;
        }

        /// <summary>Sets the vertical-LookDirectionInput-movement-input to the provided value.</summary>
        public void SetVerticalLookDirectionInput(float _fVertical, float _fDeadZone = 0.0f)
        {
            m_fLookDirectionInputDeadZone = _fDeadZone;
            m_v2LookDirectionInput.y = _fVertical;
        }

        public void OnInteract(InputActionEventData _input)
        {
            // Does nothing if the entity has no interaction subcomponent.
            if (m_entity.bTryGetSubComponent(out EntityInteractionComponent interactionComponent))
                interactionComponent.OnInteract(_input);
        }
    }
}
