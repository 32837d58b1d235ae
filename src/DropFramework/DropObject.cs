/*
 * Carries one drop in the world and lets players collect it. After spawning, its triggers stay off
 * until it touches something other than a wall or a player, or until a failsafe delay passes. A
 * player entering a trigger then either registers it as an interactable (manual pickup) or makes
 * it lerp toward them (automatic). A lerping drop is collected on a later trigger entry or once
 * the auto-pick time passes; PickUpDrop passes it to the drop data and destroys the object.
 * Currency, artifact and consumable drops also follow line of sight: players who can't see them
 * are cached and registered when sight returns. Defeated players are remembered and reprocessed
 * when restored.
 */
using System;
using System.Collections.Generic;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;
using ELLEDEX.Interactables;
using ELLEDEX.LineOfSight;
using ELLEDEX.SceneManagement;
using ELLEDEX.World;
using UnityEngine;
using UnityEngine.Serialization;
using LocalizedString = UnityEngine.Localization.LocalizedString;

namespace ELLEDEX.DropFramework
{
    public class DropObject : MonoBehaviour, IInteractable, ILineOfSightObject, IMapMarker, ISceneDependantBehaviour
    {
        /// <summary>
        /// Start reads eDropType from this, so SetDropBase must be called before Start runs, i.e.
        /// right after Instantiate.
        /// </summary>
        private DropBase m_dropBase;
        [SerializeField] private GameObject m_goVisuals;

        [SerializeField] private Rigidbody m_rigidBody;
        /// <summary>
        /// Compared with m_fLerpTimer, independent of m_fLerpDuration; with 1.2 the drop is
        /// collected on the first frame the timer passes 1.2 s, however far away it still is.
        /// </summary>
        [SerializeField, Tooltip("If this time is exceeding while lerping, the drop object will be automatically picked up")] private float m_fAutoPickLerpTime = 1.2f;

        [SerializeField, Tooltip("Whether the Player has to manually interact with this Drop Object to pick it up or if it is automatically picked up.")] private bool m_bIsManuallyPickedUp;
        [SerializeField] private LocalizedString m_localizedInteractionPrompt;

        [SerializeField] private SphereCollider m_physicsCollider;
        /// <summary>
        /// Both triggers feed the same OnTriggerEnter, which doesn't tell them apart; what an entry
        /// does depends on m_bLerping and m_bIsManuallyPickedUp.
        /// </summary>
        [SerializeField] private SphereCollider m_startLerpTrigger;
        [SerializeField] private SphereCollider m_pickUpTrigger;
        /// <summary>
        /// Seconds after Awake at which Update enables the triggers if no qualifying collision has
        /// happened.
        /// </summary>
        private float m_fEnableLerpTriggerFailsafeTime = 1.5f;

        /// <summary>
        /// Divides the lerp timer to give the curve input; the curve's output is the per-frame
        /// interpolation factor.
        /// </summary>
        [SerializeField] private float m_fLerpDuration;
        [SerializeField] private AnimationCurve m_lerpCurve;

        private float m_fTimeOfCreation;
        /// <summary>
        /// Advances only in LerpToPlayer frames that have a target and are not paused.
        /// </summary>
        private float m_fLerpTimer;

        [DebugWatch]
        private bool m_bLerping;
        /// <summary>
        /// Owner of the lerp; while lerping, only this entity may collect via the trigger, and it
        /// receives the auto-pick.
        /// </summary>
        private Entity m_entityLerpTarget;
        private Transform m_tLerpTarget;
        private Vector3 m_v3LerpStartPosition;

        [DebugWatch]
        private float m_fDistanceToPlayer;

        /// <summary>
        /// Set when a consumable pickup-initiated event asks for blocking, cleared by any
        /// consumable pickup event; while set, IOnInteractionDown does nothing.
        /// </summary>
        private bool m_bPickUpBlocked;
        /// <summary>
        /// Set before the drop data's pickup handler runs, so the following despawn skips
        /// OnDispose.
        /// </summary>
        private bool m_bPickedUp;
        /// <summary>
        /// Set once a qualifying collision or the failsafe enables the triggers; also gates whether
        /// IEnableVisuals touches the start-lerp trigger.
        /// </summary>
        private bool m_bCollidedWithGround;
        /// <summary>
        /// True only for currency, artifact and consumable drops, decided in Start; drives
        /// registration in OnEnable/OnDisable and the sight check on trigger entry.
        /// </summary>
        private bool m_bShouldRegisterLoS;
        /// <summary>
        /// Set in OnDestroy; after that DespawnDropObject only runs OnDispose and skips cleanup and
        /// Destroy.
        /// </summary>
        private bool m_bDestroyed;
        /// <summary>
        /// Keeps the EntityRestoredEvent subscription to at most one, however many defeated players
        /// are in range.
        /// </summary>
        private bool m_bRegisteredRestoredListener;
        /// <summary>
        /// Components this object is registered with; emptied in OnDestroy and moved to the cache
        /// when sight is lost.
        /// </summary>
        private readonly List<EntityInteractionComponent> m_liRegisteredInteractionComponents = new List<EntityInteractionComponent>();

        /// <summary>
        /// Defeated players seen in a trigger, keyed by player id; created on first use.
        /// </summary>
        private Dictionary<int, EntityCollisionHandler> m_dictDefeatedPlayerInTrigger;
        /// <summary>
        /// Interaction components of players in range who can't see the drop; null when none are
        /// waiting.
        /// </summary>
        private List<EntityInteractionComponent> m_liCachedInteractionComponents;

        public DropBase DropBase => m_dropBase;

        public Rigidbody RigidBody => m_rigidBody;

        #region Interactable
        //Interface of IInteractable
        public int iInteractionPriority => 3;
        public bool bInteractionAllowedDuringCasting => false;
        /// <summary>
        /// Falls back to the literal "Pick up" when no localized prompt is assigned.
        /// </summary>
        public string strActivationPrompt => 
            m_localizedInteractionPrompt.IsEmpty ? "Pick up" : m_localizedInteractionPrompt.GetLocalizedString();
        public event Action<IInteractable> UpdateInteractionPrompt;
        #endregion Interactable

        #region ILineOfSight
        public ILineOfSightObject.LineOfSightObjectType ILineOfSightObjectType => ILineOfSightObject.LineOfSightObjectType.DropObject;
        public Action<ILineOfSightObject, bool> OnLineOfSightVisibilityChanged { get; set; }

        public event Action<DropObject> OnDropPickUp;
        public event Action<DropObject> DropObjectInitialized;
        #endregion

        public bool bUseContinuousInteractionVFX()
        {
            return false;
        }

        public bool bUseRumble => true;
        public bool bUseHoldInteractionRumble => false;

        public float fInteractionChargeTime => 0f;
        public GameObject goOwner => gameObject;

        /// <summary>
        /// Null drop data maps to no marker instead of throwing.
        /// </summary>
        public MapMarkerType eMapMarkerType => m_dropBase == null ? MapMarkerType.None : eGetMapMarker();

        public bool bPlayInteractionAnimation => true;

        /// <summary>
        /// Drop types without a case here get no map marker.
        /// </summary>
        private MapMarkerType eGetMapMarker()
        {
            MapMarkerType eMarkerResult;
            switch (m_dropBase.eDropType)
            {
            case DropEntry.DropType.Health:
                eMarkerResult = MapMarkerType.PickUpHealth;
                break;
            case DropEntry.DropType.Experience:
                eMarkerResult = MapMarkerType.PickUpExperience;
                break;
            case DropEntry.DropType.Currency:
                eMarkerResult = MapMarkerType.PickUpCurrency;
                break;
            case DropEntry.DropType.Artifact:
                eMarkerResult = MapMarkerType.PickUpArtifact;
                break;
            case DropEntry.DropType.Consumable:
                eMarkerResult = MapMarkerType.PickUpConsumable;
                break;
            case DropEntry.DropType.ShieldHealth:
                eMarkerResult = MapMarkerType.PickUpShieldHealth;
                break;
            default:
                eMarkerResult = MapMarkerType.None;
                break;
            }

            return eMarkerResult;
        }

        private void Awake()
        {
            // Static subscription so a despawn-all request reaches every live drop; removed in
            // OnDestroy.
            DropManager.OnDespawnDropObjects += DespawnDropObject;
            m_fTimeOfCreation = Time.time;
        }

        private void OnEnable()
        {
            // Awake and OnEnable run before Start, so on first enable this is still false and
            // Start does the registration; later re-enables re-register.
            if (m_bShouldRegisterLoS)
            {
                IRegisterLineOfSightObject();
            }
        }

        private void OnDisable()
        {
            if (m_bShouldRegisterLoS)
            {
                // Also cancels any deferred registration, so a manager created while this is
                // disabled won't register it.
                LineOfSightManager.OnInstanceCreated -= IRegisterLineOfSightObject;
                IUnregisterLineOfSightObject();
            }
        }

        private void Start()
        {
            m_v3LerpStartPosition = transform.position;

            UnityEventManager<DropEvent>.Instance.AddListener<DropPickUpEvent>(OnDropPickedUp);
            UnityEventManager<DropEvent>.Instance.AddListener<DropPickUpInitiatedEvent>(OnDropPickUpInitiatedEvent);

            // Other drop types are never tracked for sight and skip the visibility check on entry.
            switch (m_dropBase.eDropType)
            {
                case DropEntry.DropType.Currency:
                case DropEntry.DropType.Artifact:
                case DropEntry.DropType.Consumable:
                    m_bShouldRegisterLoS = true;
                    IRegisterLineOfSightObject();
                    break;
            }
            
            // Registration only happens in the Dungeon game state; unregistering checks the same
            // state.
            TryRegisterSceneDependantBehaviour();

            // Raised last, after listeners and sight registration are set up.
            DropObjectInitialized?.Invoke(this);
        }

        private void TryRegisterSceneDependantBehaviour()
        {
            if (GameStateManager.eGameState != GameStateManager.GameState.Dungeon)
            {
                return;
            }
            
            ISceneDependantBehaviour.s_registerSceneDependantObjectEvent?.Invoke(this);
        }

        private void TryUnregisterSceneDependantBehaviour()
        {
            if (GameStateManager.eGameState != GameStateManager.GameState.Dungeon)
            {
                return;
            }
            
            ISceneDependantBehaviour.s_unregisterSceneDependantObjectEvent?.Invoke(this);
        }

        public void OnDependantSceneLoaded()
        {
            if (m_rigidBody == null)
            {
                return;
            }
            
            // Only X and Z rotation are frozen, leaving position and Y rotation to physics.
            m_rigidBody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        }

        public void OnDependantSceneUnloaded()
        {
            if (m_rigidBody == null)
            {
                return;
            }
            
            // Holds the body completely still while the scene it depends on is unloaded.
            m_rigidBody.constraints = RigidbodyConstraints.FreezeAll;
        }

        public void OnSceneDependantBehaviourRegistered()
        {
        }

        private void Update()
        {
            // A lerping drop skips the failsafe check entirely.
            if (m_bLerping)
            {
                LerpToPlayer();
                return;
            }

            //If for some reason the DropObject did not collide with the ground, try to enable the pickup and lerp trigger once the failsafe time is reached
            if (!m_bCollidedWithGround && Time.time - m_fTimeOfCreation >= m_fEnableLerpTriggerFailsafeTime)
            {
                // Runs at most once this way, because UpdatePickupTriggerState sets
                // m_bCollidedWithGround; e.g. 1.5 s after Awake with no contact.
                UpdatePickupTriggerState();
            }
        }

        private void OnDestroy()
        {
            // The destroyed flag is set before interactables are dropped, so any despawn call from
            // here on skips Destroy.
            TryUnregisterSceneDependantBehaviour();
            
            m_bDestroyed = true;
            UnregisterFromAllInteractables();

            DropManager.OnDespawnDropObjects -= DespawnDropObject;

            // Guarded because the event manager instance may already be null at teardown.
            if (UnityEventManager<DropEvent>.Instance != null)
            {
                UnityEventManager<DropEvent>.Instance.RemoveListener<DropPickUpEvent>(OnDropPickedUp);
                UnityEventManager<DropEvent>.Instance.RemoveListener<DropPickUpInitiatedEvent>(OnDropPickUpInitiatedEvent);
            }
        }

        private void OnCollisionEnter(Collision _collision)
        {
            // Hitting a wall-layer object or a player doesn't count as landing; the wall mask is
            // converted to a layer index for comparison.
            if (_collision.gameObject.layer == UnityHelper.SingularLayerMaskToLayerNumber(MonoBehaviourSingleton<ELLEDEX.GameConstants.GameConstants>.Instance.EntityConstants.WallLayer) ||
                (_collision.gameObject.TryGetComponent<EntityCollisionHandler>(out EntityCollisionHandler entityCollisionHandler) && entityCollisionHandler.Entity.bIsPlayerEntity)) return;
            
            // Any other collision enables the triggers, repeated on each such contact.
            UpdatePickupTriggerState();
        }

        private void UpdatePickupTriggerState()
        {
            // Enable the pickup trigger if the DropObject is manually picked up and the start lerp trigger otherwise so it is automatically picked up
            if (m_bIsManuallyPickedUp)
            {
                // Manual: only the start-lerp trigger, so entering registers the interactable; the
                // pickup trigger waits for IOnInteractionDown.
                SetPickUpTriggerState(true, false);
            }
            else
            {
                // Automatic: both triggers; the first entry starts the lerp, a later entry while
                // lerping collects.
                SetPickUpTriggerState(true, true);
            }

            m_bCollidedWithGround = true;
        }

        private void OnPlayerEntityEnteredTrigger(EntityCollisionHandler entityCollisionHandler)
        {
            // Defeated players are parked and reprocessed by OnEntityRestored.
            if (entityCollisionHandler.Entity.bDefeated)
            {
                OnDefeatedPlayerEnteredTriggered(entityCollisionHandler.Entity.iPlayerId, entityCollisionHandler);
                return;
            }

            // The drop is sight-tracked and this player can't see it, so the component is cached
            // and registered as an interactable when sight returns.
            if (m_bShouldRegisterLoS && !bIsInLineOfSightOfPlayer(entityCollisionHandler.Entity.iPlayerId))
            {
                m_liCachedInteractionComponents ??= new List<EntityInteractionComponent>();
                m_liCachedInteractionComponents.Add(entityCollisionHandler.Entity.SubComponent<EntityInteractionComponent>());
                return;
            }

            // A manual drop that isn't already flying registers with the player's interaction
            // component and remembers it for later removal.
            if (!m_bLerping && m_bIsManuallyPickedUp)
            {
                EntityInteractionComponent entityInteractionComponent = entityCollisionHandler.Entity.SubComponent<EntityInteractionComponent>();
                entityInteractionComponent.RegisterInteractable(this);
                m_liRegisteredInteractionComponents.Add(entityInteractionComponent);
            }
            else
            {
                Entity entity = entityCollisionHandler.Entity;
                if (entity != null)
                {
                    // While lerping, the entry collects only if bCanPickupDropObject allows this
                    // entity.
                    if (m_bLerping)
                    {
                        if (!bCanPickupDropObject(entity))
                        {
                            return;
                        }
                        
                        PickUpDrop(entity);
                    }
                    else
                    {
                        StartLerp(entity);
                    }
                }
            }
        }

        private void StartLerp(Entity entity)
        {
            // Deactivating the trigger's GameObject stops further entries from restarting the
            // lerp.
            m_startLerpTrigger.gameObject.SetActive(false);
            
            m_v3LerpStartPosition = transform.position;
            m_entityLerpTarget = entity;
            // Targets the entity's visual center anchor, so the drop follows the player as they
            // move.
            m_tLerpTarget = entity.tVisualCenterAnchor.transform;
            m_bLerping = true;
        }

        private void OnTriggerEnter(Collider _other)
        {
            // Only colliders carrying a player entity's collision handler are handled.
            if (!_other.TryGetComponent(out EntityCollisionHandler entityCollisionHandler) || 
                !entityCollisionHandler.Entity.bIsPlayerEntity)
            {
                return;
            }

            OnPlayerEntityEnteredTrigger(entityCollisionHandler);
        }

        private void OnDefeatedPlayerEnteredTriggered(int _iPlayerID, EntityCollisionHandler entityCollisionHandler)
        {
            m_dictDefeatedPlayerInTrigger ??= new Dictionary<int, EntityCollisionHandler>();
            
            // A repeated player id keeps the first handler.
            if(!m_dictDefeatedPlayerInTrigger.ContainsKey(_iPlayerID))
                m_dictDefeatedPlayerInTrigger.Add(_iPlayerID, entityCollisionHandler);

            if (!m_bRegisteredRestoredListener)
            {
                UnityEventManager<EntityEvent>.Instance.AddListener<EntityRestoredEvent>(OnEntityRestored);
                m_bRegisteredRestoredListener = true;
            }
        }

        private void OnTriggerExit(Collider _other)
        {
            if (!_other.TryGetComponent(out EntityCollisionHandler entityCollisionHandler) || 
                !entityCollisionHandler.Entity.bIsPlayerEntity)
            {
                return;
            }

            // A player leaving range is dropped from the cache, so it won't be registered when
            // sight returns.
            if (m_liCachedInteractionComponents != null)
            {
                m_liCachedInteractionComponents.Remove(entityCollisionHandler.Entity.SubComponent<EntityInteractionComponent>());
            }

            if (entityCollisionHandler.Entity.bDefeated)
            {
                OnDefeatedPlayerLeftTrigger(entityCollisionHandler.Entity.iPlayerId);
            }
            
            // The component's unregister is called even if it was never registered, and
            // List.Remove ignores absent entries.
            if (m_bIsManuallyPickedUp && entityCollisionHandler.Entity.bTryGetSubComponent(out EntityInteractionComponent entityInteractionComponent))
            {
                UnregisterInteractable(entityInteractionComponent);
            }
        }

        private void PickUpDrop(Entity _entity)
        {
            if (m_dropBase.eDropType != DropEntry.DropType.Experience && m_dropBase.eDropType != DropEntry.DropType.Currency)
            {
                //Log all of the pickups except for experience and currency because they are too spammy
                DebugHelper.Log($"Player {_entity.iPlayerId} picked up DropObject of Type {m_dropBase.eDropType}.", LogPrefix.Drop, null);
            }
            
            // Set before the handler and despawn, so OnDispose is not run for a collected drop.
            m_bPickedUp = true;

            m_dropBase.OnDropPickup(_entity, this);

            OnDropPickUp?.Invoke(this);

            // Destroys the GameObject unless OnDestroy has already run.
            DespawnDropObject();
        }

        private void OnDefeatedPlayerLeftTrigger(int _iPlayerID)
        {
            if (m_dictDefeatedPlayerInTrigger == null)
            {
                return;
            }
            
            if (m_dictDefeatedPlayerInTrigger.ContainsKey(_iPlayerID))
            {
                m_dictDefeatedPlayerInTrigger.Remove(_iPlayerID);
            }

            // Unsubscribes once the last defeated player has left.
            if (m_dictDefeatedPlayerInTrigger.Count == 0 && m_bRegisteredRestoredListener)
            {
                UnityEventManager<EntityEvent>.Instance.RemoveListener<EntityRestoredEvent>(OnEntityRestored);
                m_bRegisteredRestoredListener = false;
            }
        }
        
        private void OnEntityRestored(EntityRestoredEvent _event)
        {
            // The restored player is treated as entering again; the entry stays in the dictionary.
            if (m_dictDefeatedPlayerInTrigger.TryGetValue(_event.m_entitySender.iPlayerId, out EntityCollisionHandler entityCollisionHandler))
            {
                OnPlayerEntityEnteredTrigger(entityCollisionHandler);
            }
        }

        private bool bCanPickupDropObject(Entity _entityInTrigger)
        {
            //If no entity is set the object got created and everyone can pick it up
            if (m_entityLerpTarget == null)
            {
                return true;
            }
            
            //Only the lerping entity can pick it up
            if (_entityInTrigger == m_entityLerpTarget)
            {
                return true;
            }

            return false;
        }

        private void DespawnDropObject()
        {
            // Uncollected drops, e.g. ones cleared through DropManager, dispose their drop data;
            // this runs even after OnDestroy.
            if (!m_bPickedUp)
            {
                m_dropBase?.OnDispose();
            }

            if(m_bDestroyed) return;

            m_dictDefeatedPlayerInTrigger = null;

            if (m_bRegisteredRestoredListener)
            {
                // Null-conditional because the event manager may already be gone.
                UnityEventManager<EntityEvent>.Instance?.RemoveListener<EntityRestoredEvent>(OnEntityRestored);
                m_bRegisteredRestoredListener = false;
            }
            
            m_liCachedInteractionComponents = null;
            
            Destroy(gameObject);
        }

        public void SetDropBase(DropBase _dropBase)
        {
            //If any default values of the drop get changed in the object it should not get changed at the assigned scriptable object.
            m_dropBase = _dropBase.GetShallowCopy();
        }

        public void SetLerping(bool _bLerping)
        {
            m_bLerping = _bLerping;
        }

        protected void LerpToPlayer()
        {
            // With no target or while paused the frame is skipped and the timer does not advance.
            if (m_tLerpTarget == null || GameStateManager.bGamePaused)
            {
                return;
            }

            m_fLerpTimer += Time.deltaTime;

            //Lerp between the current position and the player entity with the given curve
            float fOverallProgress = (m_fLerpTimer / m_fLerpDuration);
            // m_fLerpDuration must be non-zero. Example: duration 0.5 and timer 0.25 give progress
            // 0.5, which is fed to the curve.
            float fLerpProgress = m_lerpCurve.Evaluate(fOverallProgress);

            // Interpolates from the current position, not the start, so a factor of 0.5 covers
            // half the remaining distance that frame; unclamped, a curve value above 1 overshoots
            // the target.
            transform.position = Vector3.LerpUnclamped(transform.position, m_tLerpTarget.position, fLerpProgress);

            //If the lerp time of the drop is exceeded the drop object will be automatically picked up
            if (m_fLerpTimer > m_fAutoPickLerpTime)
            {
                // Collects for the lerp target without the bCanPickupDropObject check.
                PickUpDrop(m_entityLerpTarget);
            }
        }

        public void SetPickUpTriggerState(bool _bStartLerpTrigger, bool _bEnablePickUpTrigger)
        {
            // Toggles the colliders' enabled flags; it does not reactivate a trigger GameObject
            // that StartLerp deactivated.
            m_startLerpTrigger.enabled = _bStartLerpTrigger;
            m_pickUpTrigger.enabled = _bEnablePickUpTrigger;
        }

        private void UnregisterInteractable(EntityInteractionComponent _interactionComponent)
        {
            _interactionComponent.UnregisterInteractable(this);
            m_liRegisteredInteractionComponents.Remove(_interactionComponent);
        }


        private void UnregisterFromAllInteractables()
        {
            // Iterates backwards because UnregisterInteractable removes from this same list.
            for (int iInteractableIndex = m_liRegisteredInteractionComponents.Count - 1;
                    iInteractableIndex >= 0;
                    iInteractableIndex--)
            {
                // Destroyed components compare equal to null in Unity and are skipped.
                if (m_liRegisteredInteractionComponents[iInteractableIndex] != null)
                {
                    UnregisterInteractable(m_liRegisteredInteractionComponents[iInteractableIndex]);
                }
            }
        }

        #region Interactable
        // Interface of IInteractable
        public void IOnInteractionUp()
        {
        }

        public void IOnInteractionDown(Entity _entity, IInteractable.InteractionFinishedEvent _onFinishedCallback = null)
        {
            // Another consumable pickup is in progress.
            if (m_bPickUpBlocked)
            {
                return;
            }

            // Every listening DropObject, this one included, receives this; consumable drops then
            // block interaction until a consumable pickup event arrives.
            UnityEventManager<DropEvent>.Instance.TriggerEvent(new DropPickUpInitiatedEvent(_entity, m_dropBase.eDropType, true));
            // The start-lerp trigger goes off and the pickup trigger on, so the flying drop is
            // collected on entry or by the auto-pick timer.
            SetPickUpTriggerState(false, true);

            m_tLerpTarget = _entity.tVisualCenterAnchor;
            m_entityLerpTarget = _entity;
            m_bLerping = true;

            // The caller's callback runs before the drop leaves the entity's interactables.
            _onFinishedCallback?.Invoke();

            _entity.SubComponent<EntityInteractionComponent>().UnregisterInteractable(this);
        }

        private void OnDropPickUpInitiatedEvent(DropPickUpInitiatedEvent _event)
        {
            if (_event.m_eDropType == DropEntry.DropType.Consumable && _event.m_bBlockPickUp)
            {
                m_bPickUpBlocked = true;
            }
        }

        private void OnDropPickedUp(DropPickUpEvent _event)
        {
            if (_event.m_eDropType == DropEntry.DropType.Consumable)
            {
                m_bPickUpBlocked = false;
            }
        }

        public Vector3 v3GetInteractionHintPosition()
        {
            // Hint at the pickup trigger's center, converted to world space.
            return transform.TransformPoint(m_pickUpTrigger.center);
        }
        #endregion Interactable

        #region LoS Implementation
        public void IRegisterLineOfSightObject()
        {
            // Unsubscribing first keeps repeated calls from stacking deferred subscriptions.
            LineOfSightManager.OnInstanceCreated -= IRegisterLineOfSightObject;
            
            if (LineOfSightManager.Instance != null)
            {
                LineOfSightManager.Instance.RegisterLineOfSightObject(this, m_bIsManuallyPickedUp);
            }
            else
            {
                // Deferred until the manager exists; this method then runs again and unsubscribes
                // itself.
                LineOfSightManager.OnInstanceCreated += IRegisterLineOfSightObject;
            }
        }

        public void IUnregisterLineOfSightObject()
        {
            if (LineOfSightManager.Instance != null)
            {
                LineOfSightManager.Instance.UnregisterLineOfSightObject(this);
            }
        }

        public Transform IGetLineOfSightReferencePoint() => transform;

        public void IOnScreenStateChanged(bool _bIsOnScreen)
        {
        }

        public void IEnableVisuals(bool _bEnable)
        {
            if (m_goVisuals != null)
            {
                m_goVisuals.SetActive(_bEnable);
            }

            //Only enable the start lerp trigger in case the DropObject collided with the ground
            //This prevents the DropObject from lerping to the player if the player is already close to it.
            if (m_bCollidedWithGround)
            {
                m_startLerpTrigger.enabled = _bEnable;
            }
        }
        
        public GameObject IGetColliderGameObject() => gameObject;

        public GameObject IGetParentGameObject() => gameObject;
        
        public void IOnPlayerLineOfSightStateChanged(bool _bInLineOfSight)
        {
            // Visuals follow sight for every player's combined state as reported by the manager.
            IEnableVisuals(_bInLineOfSight);

            if (_bInLineOfSight)
            {
                // Sight gained: every waiting component is registered.
                RegisterCachedInteractionComponentsOnLineOfSightStateChanged();
            }
            else
            {
                // Sight lost: only players who no longer see the drop are moved back to the cache.
                UnregisterActiveInteractionComponentsOnLineOfSightStateChanged();
            }
        }

        private void RegisterCachedInteractionComponentsOnLineOfSightStateChanged()
        {
            // Nothing was waiting.
            if (m_liCachedInteractionComponents == null)
            {
                return;
            }
            
            for (int iInteractionComponentIndex = 0; iInteractionComponentIndex < m_liCachedInteractionComponents.Count; iInteractionComponentIndex++)
            {
                m_liCachedInteractionComponents[iInteractionComponentIndex].RegisterInteractable(this);
                m_liRegisteredInteractionComponents.Add(m_liCachedInteractionComponents[iInteractionComponentIndex]);
            }

            // Cleared after registering, so the next loss of sight starts a fresh cache.
            m_liCachedInteractionComponents = null;
        }

        private void UnregisterActiveInteractionComponentsOnLineOfSightStateChanged()
        {
            // Backwards because UnregisterInteractable removes entries from this list.
            for (int iInteractionComponentIndex = m_liRegisteredInteractionComponents.Count - 1; iInteractionComponentIndex >= 0; iInteractionComponentIndex--)
            {
                if (!bIsInLineOfSightOfPlayer(m_liRegisteredInteractionComponents[iInteractionComponentIndex].Entity.iPlayerId))
                {
                    m_liCachedInteractionComponents ??= new List<EntityInteractionComponent>();
                    m_liCachedInteractionComponents.Add(m_liRegisteredInteractionComponents[iInteractionComponentIndex]);
                    UnregisterInteractable(m_liRegisteredInteractionComponents[iInteractionComponentIndex]);
                }
            }
        }

        private bool bIsInLineOfSightOfPlayer(int _iPlayerIndex)
        {
            // Needs LineOfSightManager.Instance to exist when called.
            return LineOfSightManager.Instance.bIsObjectInPlayerLineOfSight(this, _iPlayerIndex);
        }
        #endregion LoS Implementation
    }
}
