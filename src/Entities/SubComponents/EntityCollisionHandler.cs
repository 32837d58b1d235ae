/*
 * Owns an entity's collider and rigidbody physics: it builds or updates the collider from visuals
 * data, keeps gravity, friction, drag and rigidbody constraints in step with possession and effect
 * requests, and forwards fixed updates to the character controller. Unity collisions flow in
 * through EntityOnCollisionEnter, are filtered and handed to EntityCollisionManager, which later
 * calls ResolveCollision to apply effect groups under a per-entity cooldown. Gravity blockers,
 * constraint requests and lightweight or heavyweight sources are tracked as shared sets or counts,
 * so several independent callers can each add and remove their own request. Most steps branch on
 * the cached character controller or rigidbody and do nothing when that part is absent.
 */
using System.Collections.Generic;
using UnityEngine;
using ECM.Components;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.OdinInspector;
using WelroRix.Unity.Extensions;
using WelroRix.Unity.Colliders;
using LB_ObjectPooling;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.Visuals;
using ELLEDEX.GameConstants;
using ELLEDEX.PlayerProgression;
using ELLEDEX.WallFading;
using WelroRix.Extensions;
using ELLEDEX.Audio;

namespace ELLEDEX.Entities.SubComponents
{
    public class EntityCollisionHandler : EntitySubComponent, IWallFadeTriggerObject, ICollisionReceiver
    {
        #region Delegates

        /// <summary>
        /// Signature of OnEntityCollisionEnter and OnEntityCollisionExit; the entity argument is
        /// the other side's entity, not the one owning this handler.
        /// </summary>
        internal delegate void EntityCollisionEvent(Entity _entity, Collision _collision);

        #endregion

        #region Serialized Private Variables

        /// <summary>
        /// Supplies the friction and drag values, the default physics material and both
        /// ignore-collision-effects layer masks used below.
        /// </summary>
        [SerializeField]
        private PhysicsConstants m_physicsConstants = null;

        /// <summary>
        /// Moved in OnColliderChanged to the collider's center in local space and exposed as
        /// tColliderCenter.
        /// </summary>
        [SerializeField]
        private Transform m_tColliderCenter = null;

        #endregion

        #region Non-Serialized Private Variables

        /// <summary>
        /// Null until the first OnEntityVisualsChanged generates a collider, and briefly null again
        /// while a collider of a new type replaces the old one.
        /// </summary>
        private Collider m_collider = null;
        /// <summary>
        /// Some methods test the cached bool below and others test this field for null; both come
        /// from the same bTryGetSubComponent call.
        /// </summary>
        private EntityCharacterController m_characterController = null;
        private bool m_bHasCharacterController = false;

        /// <summary>
        /// Stays null for static entities and for entities without a Rigidbody, so every rigidbody
        /// step checks it first.
        /// </summary>
        private Rigidbody m_rigidbody = null;
        
        // Passed to the Character Controller
        private GenericColliderData m_groundDetectionColliderDataReference = null;
        /// <summary>
        /// Working copy handed to the character controller; ScaleCollider scales it and
        /// ResetColliderScale restores it from the unscaled reference above.
        /// </summary>
        private GenericColliderData m_groundDetectionColliderDataCopy = null;

        /// <summary>
        /// Reference count per single constraint flag; the flag is set on the rigidbody while its
        /// count is above zero.
        /// </summary>
        [DebugWatch]
        private Dictionary<RigidbodyConstraints, int> m_dictRigidbodyConstraints = new Dictionary<RigidbodyConstraints, int>();

        /// <summary>
        /// While this set holds any blocker, requests to enable gravity are ignored;
        /// bValidateRecyclingState requires it to be empty.
        /// </summary>
        [DebugWatch]
        private HashSet<IGravityBlocker> m_hashGravityBlockers = new HashSet<IGravityBlocker>();

        /// <summary>
        /// Kept equal to gameObject.layer by InitializeSubComponent and SetCollisionLayer, and
        /// passed by reference to CustomEnableCollider.
        /// </summary>
        private int m_iColliderLayer = 0;

        /// <summary>
        /// Remembered so UpdateRigidbodyDrag can reapply drag after possession changes without a
        /// new mode being passed in.
        /// </summary>
        private EntityCharacterController.FrictionMode m_eFrictionMode;

        /// <summary>
        /// Time of the last collision that applied a generic effect group; bCanReceiveCollision
        /// measures the cooldown from it and recycling resets it to 0.
        /// </summary>
        public float m_fLastCollisionTime = 0;

        private EntityConstants m_entityConstants = null;
        /// <summary>
        /// One spawned instance per speed threshold, low and high; each is null while its effect is
        /// not playing.
        /// </summary>
        private AutoRecycleParticleSystem m_collisionCourseVFXInstance = null;
        private AutoRecycleParticleSystem m_collisionCourseVFXInstanceHigh = null;

        // Vertical Physics Effect
        private Vector3 m_v3LastFixedVelocity = Vector3.zero;
        /// <summary>
        /// While true, RegisterCollision filters level collisions with the override mask instead of
        /// the default one; OnUpdate counts the timer up to the duration and then clears all three.
        /// </summary>
        private bool m_bVerticalPhysicsEffectActive = false;
        private float m_fOverrideIgnoreCollisionLayerMaskUsageDuration = 0f;
        private float m_fOverrideIgnoreCollisionUsageTimer = 0f;

        /// <summary>
        /// Sets rather than counters, so adding the same source twice and removing it once ends
        /// that source's contribution.
        /// </summary>
        private HashSet<object> m_hashLightweightSources = new HashSet<object>();
        private HashSet<object> m_hashHeavyweightSources = new HashSet<object>();
        private bool m_bIsLightWeight = false;
        private bool m_bIsHeavyWeight = false;
        
        #endregion

        #region Properties

        /// <summary>
        /// Compared in OnEntityVisualsChanged against the new data's type to decide whether the
        /// current collider must be destroyed.
        /// </summary>
        public GenericColliderData.ColliderType eColliderType { get; private set; }
        /// <summary>
        /// Velocity read after the character controller's fixed step; drives the collision-course
        /// VFX thresholds.
        /// </summary>
        public Vector3 v3FixedVelocityCache { get; private set; } = Vector3.zero;
        /// <summary>
        /// World-space bounds size, recorded at the end of OnColliderChanged.
        /// </summary>
        public Vector3 v3ColliderSize { get; private set; }
        /// <summary>
        /// Written only by UpdateFloorHitInfo and disposed when the entity is recycled.
        /// </summary>
        public FloorHitData FloorHitData { get; private set; }

        #region ICollisionReceiver

        public Transform tColliderCenter => m_tColliderCenter;
        public bool bHasGravityBlockers => m_hashGravityBlockers.Count > 0;
        public Collider Collider => m_collider;
        public Transform tCollisionHandler => transform;
        /// <summary>
        /// Taken from the entity rather than this object's own layer, which SetCollisionLayer may
        /// have changed.
        /// </summary>
        public int iLayer => m_entity.iLayer;

        #endregion

        #region Delegates

        internal event EntityCollisionEvent OnEntityCollisionEnter = null;
        internal event EntityCollisionEvent OnEntityCollisionExit = null;

        #endregion

        #region IWallFadeTriggerObject

        public event System.Action<IWallFadeTriggerObject> OnCanTriggerWallFadeChanged = null;

        #endregion

        /// <summary>
        /// Raised after the old collider is destroyed because its type changed, before the
        /// replacement is generated.
        /// </summary>
        public event System.Action<EntityCollisionHandler> OnEntityColliderDestroyed = null;

        /// <summary>
        /// The collision-course VFX threshold below is multiplied by this value.
        /// </summary>
        public float fTimeScale => m_entity.fTimeScale;
        public AudioClipData SfxSelfOnCollision => m_entity.DataSheetInstance.SfxSelfOnCollision;

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Turns the collider back on for an entity that is about to spawn, in case it was disabled
        /// before recycling.
        /// </summary>
        internal override void OnBeforeSpawn()
        {
            EnableCollider(true);
        }

        /// <summary>
        /// Clears collision state so a pooled entity does not inherit a cooldown or velocity from
        /// its previous use.
        /// </summary>
        internal override void OnBeforeRecycle()
        {
            m_fLastCollisionTime = 0;
            v3FixedVelocityCache = Vector3.zero;
            FloorHitData.Dispose();
        }

        /// <summary>
        /// Used to catch leaks and / or mistakes with using EntityCollisionHandler.EnableGravity()
        /// </summary>
        /// <returns></returns>
        internal override bool bValidateRecyclingState()
        {
            // A blocker left in the set means an AddGravityBlocker call was never matched by
            // RemoveGravityBlocker.
            return m_hashGravityBlockers.Count == 0;
        }

        /// <summary>
        /// The VFX check needs the character controller and a live entity, while the
        /// vertical-effect timer runs every update regardless.
        /// </summary>
        internal override void OnUpdate(float _fDeltaTime)
        {
            if (m_characterController != null && !m_entity.bDestroyed)
            {
                HandleCollisionCourseVFX(ref m_collisionCourseVFXInstance, m_entityConstants.LowCollisionData);
                HandleCollisionCourseVFX(ref m_collisionCourseVFXInstanceHigh, m_entityConstants.HighCollisionData);
            }

            UpdateOverrideIgnoreCollisionLayerMaskUsage(_fDeltaTime);
        }

        /// <summary>
        /// Example: a duration of 0.5 with 0.2-second steps reaches 0.6 on the third update, so the
        /// effect ends there and the character controller is told it is inactive.
        /// </summary>
        private void UpdateOverrideIgnoreCollisionLayerMaskUsage(float _fDeltaTime)
        {
            if (m_bVerticalPhysicsEffectActive)
            {
                m_fOverrideIgnoreCollisionUsageTimer += _fDeltaTime;

                if (m_fOverrideIgnoreCollisionUsageTimer >= m_fOverrideIgnoreCollisionLayerMaskUsageDuration)
                {
                    m_bVerticalPhysicsEffectActive = false;
                    m_fOverrideIgnoreCollisionLayerMaskUsageDuration = 0f;
                    m_fOverrideIgnoreCollisionUsageTimer = 0f;

                    m_characterController.OnActiveVerticalPhysicsEffectChanged(false);
                }
            }
        }

#pragma warning disable RCS1163 // Unused parameter
        /// <summary>
        /// Velocity is read before and after the character controller's step; the change
        /// notification is sent only when the step altered it. The pre-step value is also what
        /// RegisterCollision reports as the impact velocity.
        /// </summary>
        internal override void OnFixedUpdate(float _fFixedDeltaTime)
#pragma warning restore RCS1163
        {
            if (m_rigidbody != null)
            {
                m_v3LastFixedVelocity = m_rigidbody.velocity;
            }

            if (m_bHasCharacterController)
            {
                m_characterController.OnCustomFixedUpdate();
            }

            if (m_rigidbody != null)
            {
                v3FixedVelocityCache = m_rigidbody.velocity;
                if (m_bHasCharacterController)
                {
                    if (m_v3LastFixedVelocity != v3FixedVelocityCache)
                    {
                        m_characterController.OnMovementVelocityChanged(v3FixedVelocityCache);
                    }
                }
            }
        }

        /// <summary>
        /// Public entry for refreshing FloorHitData on demand.
        /// </summary>
        public void RequestUpdateOfFloorHitInfo()
        {
            Debug.Log("Requesting Update Of Floor Hit Info");
            UpdateFloorHitInfo();
        }

        /// <summary>
        /// Expects a character controller, since it reads its ground hit directly. The controller's
        /// ground hit wins when it is on a floor-layer collider; otherwise a ray starts 0.2 above
        /// the entity and reaches 5 units down, ignoring triggers. Example: 3 units above the floor
        /// the ray travels 3.2 and hits; 6 units above it would need 6.2, misses, and FloorHitData
        /// records no floor at the entity's own position.
        /// </summary>
        private void UpdateFloorHitInfo()
        {
            GroundHit groundHit = m_characterController.CharacterMovement.groundHit;
            bool bHasGroundCollider = groundHit.groundCollider != null;
            // The floor constant is a layer mask, so it is turned into a layer number before
            // comparing with the collider's layer.
            if (groundHit.isOnGround && bHasGroundCollider && groundHit.groundCollider.gameObject.layer == MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConstants.FloorLayer.SingularLayerMaskToLayerNumber())
            {
                FloorHitData = new FloorHitData(groundHit.isOnGround, groundHit.groundCollider, groundHit.groundPoint);
            }
            else
            {
                RaycastHit raycastHit;
                bool bHitFloor = Physics.Raycast(m_entity.transform.position + Vector3.up * 0.2f, Vector3.down, out raycastHit, 5f, MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConstants.FloorLayer, QueryTriggerInteraction.Ignore);
                if (bHitFloor)
                {
                    FloorHitData = new FloorHitData(true, raycastHit.collider, raycastHit.point);
                }
                else
                {
                    FloorHitData = new FloorHitData(false, null, m_entity.transform.position);
                }
            }
        }

        /// <summary>
        /// Compares squared speed with the squared threshold scaled by time scale. Example:
        /// threshold 25 at time scale 1 spawns at speed 5; at time scale 0.5 the threshold is 12.5,
        /// about speed 3.54. One instance is spawned while above and the field is passed by ref so
        /// recycling can update it below.
        /// </summary>
        private void HandleCollisionCourseVFX(ref AutoRecycleParticleSystem _particleSystemInstance, EntityCollisionSettings _collisionSettings)
        {
            if (v3FixedVelocityCache.sqrMagnitude >= (_collisionSettings.fSqrCollisionForceThreshold * m_entity.fTimeScale))
            {
                if (_particleSystemInstance == null && _collisionSettings.CollisionCourseVFX != null)
                {
                    _particleSystemInstance = m_entity.SpawnScaledCenterParentedVFX(_collisionSettings.CollisionCourseVFX);
                    Debug.Log("11: Spawning " + _collisionSettings.CollisionCourseVFX.name);
                }
            }
            else
            {
                if (_particleSystemInstance != null)
                {
                    Debug.Log("11: Recycling " + _particleSystemInstance.name);
                }
                GameplayVFXHelper.RecycleParticleSystem(ref _particleSystemInstance, false);
            }
        }

        /// <summary>
        /// The collider always follows the enabled state; the rigidbody turns kinematic when
        /// disabled only if there is no character controller.
        /// </summary>
        internal override void OnEnabledStateChanged(bool _bEnabled)
        {
            EnableCollider(_bEnabled);

            // Only turn the rigidbody on/off if there is no character controller
            // The character controller manages that on its own
            if (!m_bHasCharacterController && m_rigidbody != null)
            {
                m_rigidbody.isKinematic = !_bEnabled;
            }
        }

        /// <summary>
        /// Stores the converted layer in both places so later EnableCollider calls work from the
        /// new layer.
        /// </summary>
        internal void SetCollisionLayer(LayerMask _layerMask)
        {
            gameObject.layer = _layerMask.SingularLayerMaskToLayerNumber();
            m_iColliderLayer = gameObject.layer;
        }

        /// <summary>
        /// Does nothing before OnEntityVisualsChanged has created a collider.
        /// </summary>
        internal void EnableCollider(bool _bEnable)
        {
            if (m_collider == null)
            {
                return;
            }
            m_collider.gameObject.CustomEnableCollider(_bEnable, ref m_iColliderLayer);
        }

        /// <summary>
        /// Caches the character controller that much of this class branches on and applies ground
        /// friction to it; m_rigidbody is assigned only in TryInitRigidbody, which applies drag
        /// from the stored mode itself.
        /// </summary>
        public override void InitializeSubComponent()
        {
            base.InitializeSubComponent();

            m_bHasCharacterController = Entity.bTryGetSubComponent(out m_characterController);

            SetFrictionMode(EntityCharacterController.FrictionMode.GroundFriction);

            m_entityConstants = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConstants;
            m_iColliderLayer = gameObject.layer;
        }

        public override void OnEntityInitialized()
        {
            TryInitRigidbody();
        }

        /// <summary>
        /// Possession changes both drag and rigidbody gravity, since both read bIsPossessed, so
        /// each is reapplied; gravity stays off while any blocker is held.
        /// </summary>
        public override void OnPossessEntity(EntityController _entityController)
        {
            UpdateRigidbodyDrag();
            EnableGravity(!bHasGravityBlockers);
        }

        internal override void OnUnpossessEntity()
        {
            UpdateRigidbodyDrag();
            EnableGravity(!bHasGravityBlockers);
        }

        /// <summary>
        /// A static entity changes pathfinding when removed, except when the whole scene is
        /// unloading; both collision-course VFX are recycled either way.
        /// </summary>
        public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
        {
            if (Entity.DataSheetInstance.bIsStaticEntity && _entityDestroyData.m_eDestroyReason != EntityDestroyData.DestroyReason.SceneUnloaded)
            {
                UpdatePathfindingGraph();
            }
            GameplayVFXHelper.RecycleParticleSystem(ref m_collisionCourseVFXInstance, true);
            GameplayVFXHelper.RecycleParticleSystem(ref m_collisionCourseVFXInstanceHigh, true);
        }

        /// <summary>
        /// Drops subscribers and the working ground-detection copy when the object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            OnCanTriggerWallFadeChanged = null;
            OnEntityCollisionEnter = null;
            m_groundDetectionColliderDataCopy = null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Refreshes the active A* graph only over the collider's bounds; no-op without a collider
        /// or an active AstarPath.
        /// </summary>
        private void UpdatePathfindingGraph()
        {
            if (m_collider == null || AstarPath.active == null)
            {
                return;
            }
            AstarPath.active.UpdateGraphs(m_collider.bounds);
        }

        /// <summary>
        /// Static entities get no rigidbody handling at all, so m_rigidbody stays null for them.
        /// Constraint counts are seeded before mass and drag are set, and gravity is turned on only
        /// if no blocker is already held; that still sets the controller flag when no Rigidbody
        /// exists.
        /// </summary>
        private void TryInitRigidbody()
        {
            if (Entity.DataSheetInstance.bIsStaticEntity)
            {
                return;
            }

            m_rigidbody = Entity.GetComponent<Rigidbody>();

            if (m_rigidbody != null)
            {
                InitializeRigidbodyConstraints();
                m_rigidbody.mass = Entity.DataSheetInstance.Weight.fMass;
                UpdateRigidbodyDrag();
            }

            if (!bHasGravityBlockers)
            {
                EnableGravity(true);
            }
        }

        public void SetMaterial(PhysicMaterial _material)
        {
            m_collider.material = _material;
        }

        /// <summary>
        /// Sets the controller's movement friction and, when a rigidbody exists, its drag from the
        /// same stored mode.
        /// </summary>
        public void SetFrictionMode(EntityCharacterController.FrictionMode _eFrictionMode)
        {
            m_eFrictionMode = _eFrictionMode;

            if (m_bHasCharacterController)
            {
                m_characterController.SetMovementFriction(GetFrictionByMode(_eFrictionMode));
            }

            if (m_rigidbody != null)
            {
                UpdateRigidbodyDrag();
            }
        }

        /// <summary>
        /// Unknown modes fall back to ground friction; NoFriction gives 0.
        /// </summary>
        private float GetFrictionByMode(EntityCharacterController.FrictionMode _eFrictionMode)
        {
            float fFriction;

            switch (_eFrictionMode)
            {
                case EntityCharacterController.FrictionMode.GroundFriction:
                    fFriction = m_physicsConstants.fGroundFriction;
                    break;
                case EntityCharacterController.FrictionMode.AirFriction:
                    fFriction = m_physicsConstants.fAirFriction;
                    break;
                case EntityCharacterController.FrictionMode.NoFriction:
                    fFriction = 0f;
                    break;
                default:
                    fFriction = m_physicsConstants.fGroundFriction;
                    break;
            }

            return fFriction;
        }

        /// <summary>
        /// Example: unpossessed and grounded gets fGroundFriction drag and the grounded angular
        /// drag; possessed gets 0 for both. NoFriction matches no case, so the previous drag values
        /// stay.
        /// </summary>
        private void UpdateRigidbodyDrag()
        {
            if (m_rigidbody == null)
            {
                return;
            }

            switch (m_eFrictionMode)
            {
                case EntityCharacterController.FrictionMode.GroundFriction:
                    m_rigidbody.drag = m_entity.bIsPossessed ? 0f : m_physicsConstants.fGroundFriction;
                    m_rigidbody.angularDrag = m_entity.bIsPossessed ? 0f : m_physicsConstants.fUnpossessedAngularDragGrounded;
                    break;
                case EntityCharacterController.FrictionMode.AirFriction:
                    m_rigidbody.drag = m_entity.bIsPossessed ? 0f : m_physicsConstants.fAirFriction;
                    m_rigidbody.angularDrag = m_entity.bIsPossessed ? 0f : m_physicsConstants.fUnpossessedAngularDragAirborne;
                    break;
            }
        }

        /// <summary>
        /// Only the first distinct blocker turns gravity off; adding one already present changes
        /// nothing.
        /// </summary>
        public void AddGravityBlocker(IGravityBlocker _IGravityBlocker)
        {
            bool bAdded = m_hashGravityBlockers.Add(_IGravityBlocker);

            if (bAdded && m_hashGravityBlockers.Count == 1)
            {
                EnableGravity(false);
            }
        }

        /// <summary>
        /// Gravity comes back only when the last blocker is removed; removing an unknown blocker
        /// does nothing.
        /// </summary>
        public void RemoveGravityBlocker(IGravityBlocker _IGravityBlocker)
        {
            bool bRemoved = m_hashGravityBlockers.Remove(_IGravityBlocker);

            if (bRemoved && !bHasGravityBlockers)
            {
                EnableGravity(true);
            }
        }

        /// <summary>
        /// A request to enable gravity is ignored while any blocker remains. The rigidbody never
        /// uses its own gravity while the entity is possessed; only the controller's flag follows
        /// the request then. Without m_rigidbody, which TryInitRigidbody does not set for static
        /// entities, only the controller's flag is changed.
        /// </summary>
        internal void EnableGravity(bool _bEnable)
        {
            if (_bEnable && bHasGravityBlockers)
            {
                return;
            }
            if (m_characterController != null)
            {
                m_characterController.bUseGravity = _bEnable;
            }
            if (m_rigidbody != null)
            {
                m_rigidbody.useGravity = _bEnable && !m_entity.bIsPossessed;
            }
        }

        /// <summary>
        /// The flag is recomputed from the set after every change, so it stays true while any
        /// source remains.
        /// </summary>
        public void ModifyLightweightState(bool _bAdd, object _lightweightSource)
        {
            if (_bAdd)
            {
                m_hashLightweightSources.Add(_lightweightSource);
            }
            else
            {
                m_hashLightweightSources.Remove(_lightweightSource);
            }

            m_bIsLightWeight = m_hashLightweightSources.Count > 0;
        }

        public void ModifyHeavyweightState(bool _bAdd, object _heavyweightSource)
        {
            if (_bAdd)
            {
                m_hashHeavyweightSources.Add(_heavyweightSource);
            }
            else
            {
                m_hashHeavyweightSources.Remove(_heavyweightSource);
            }

            m_bIsHeavyWeight = m_hashHeavyweightSources.Count > 0;
        }

        /// <summary>
        /// Heavyweight and lightweight together cancel out to 1. Example: only heavyweight returns
        /// fHeavyweightKeywordMovementModifier; neither returns 1.
        /// </summary>
        public float fGetPhysicsEffectMultiplier()
        {
            if (m_bIsHeavyWeight && m_bIsLightWeight)
            {
                return 1f;
            }

            if (m_bIsHeavyWeight)
            {
                return MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConstants.fHeavyweightKeywordMovementModifier;
            }

            if (m_bIsLightWeight)
            {
                return MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConstants.fLightweightKeywordMovementModifier;
            }

            return 1f;
        }

        /// <summary>
        /// With a character controller the force goes through it unscaled here; otherwise it is
        /// multiplied by the weight's fPhysicsEffectForceMultiplier, so (0, 10, 0) with 0.5 becomes
        /// (0, 5, 0).
        /// </summary>
        public void ApplyRbMovementForce(Vector3 _v3LocalForce, ForceMode _eForceMode)
        {
            if (m_bHasCharacterController)
            {
                m_characterController.ApplyForce(_v3LocalForce, _eForceMode);
            }
            else if (m_rigidbody != null)
            {
                m_rigidbody.AddForce(_v3LocalForce * m_entity.DataSheetInstance.Weight.fPhysicsEffectForceMultiplier, _eForceMode);
            }
        }

        /// <summary>
        /// Routed like ApplyRbMovementForce, but without any weight multiplier on the rigidbody
        /// path.
        /// </summary>
        public void AddTorque(Vector3 _v3Torque, ForceMode _eForceMode)
        {
            if (m_bHasCharacterController)
            {
                m_characterController.AddTorque(_v3Torque, _eForceMode);
            }
            else if (m_rigidbody != null)
            {
                m_rigidbody.AddTorque(_v3Torque, _eForceMode);
            }
        }

        /// <summary>
        /// A changed collider type destroys the old collider, leaving m_collider null so a new one
        /// is generated; the same type copies new values into the existing one. Ground detection is
        /// refreshed and the late fixed update started only the first time a collider appears on an
        /// entity with a character controller.
        /// </summary>
        public void OnEntityVisualsChanged(EntityVisuals _entityVisuals)
        {
            GenericColliderData colliderData = _entityVisuals.ColliderData;

            bool bHadCollider = m_collider != null;

            // If the ColliderType has been changed, destroy the collider
            // This way a new collider type will generate
            if (eColliderType != colliderData.eColliderType)
            {
                TryDestroyCurrentCollider();
                OnEntityColliderDestroyed?.Invoke(this);
            }

            eColliderType = colliderData.eColliderType;

            bool bGeneratedNew = m_collider == null;

            // Update the existing collider values depending on you are using a new generated collider or not
            if (bGeneratedNew)
            {
                m_collider = colliderData.GenerateCollider(gameObject);
            }
            else
            {
                colliderData.CopyDataToCollider(m_collider);
            }

            OnColliderChanged(bGeneratedNew, colliderData, _entityVisuals.GroundDetectionColliderDataOverride);

            if (!bHadCollider && m_bHasCharacterController)
            {
                m_characterController.CharacterMovement.RefreshGroundDetectionCollisionLayer();
                m_characterController.CharacterMovement.StartLateFixedUpdate();
            }
        }

        /// <summary>
        /// Ground detection uses the override data when given, else the collider's own data. Only a
        /// newly generated collider gets the default material, so a reused one keeps its current
        /// material.
        /// </summary>
        private void OnColliderChanged(bool _bGeneratedNew, GenericColliderData _colliderData, GenericColliderData _groundDetectionColliderDataOverride = null)
        {
            CacheGroundGetectionColliderData(_groundDetectionColliderDataOverride ?? _colliderData);

            switch (m_collider)
            {
                case BoxCollider s_boxCollider:
                {
                    if (m_bHasCharacterController)
                    {
                        m_characterController.OnColliderChanged(s_boxCollider, m_groundDetectionColliderDataCopy, _bGeneratedNew);
                    }

                    m_tColliderCenter.localPosition = s_boxCollider.center;
                    break;
                }
                case SphereCollider s_sphereCollider:
                {
                    if (m_bHasCharacterController)
                    {
                        m_characterController.OnColliderChanged(s_sphereCollider, m_groundDetectionColliderDataCopy, _bGeneratedNew);
                    }

                    m_tColliderCenter.localPosition = s_sphereCollider.center;
                    break;
                }
                case CapsuleCollider s_capsuleCollider:
                {
                    if (m_bHasCharacterController)
                    {
                        m_characterController.OnColliderChanged(s_capsuleCollider, m_groundDetectionColliderDataCopy, _bGeneratedNew);
                    }

                    m_tColliderCenter.localPosition = s_capsuleCollider.center;
                    break;
                }
                case MeshCollider s_meshCollider:
                {
                    if (m_bHasCharacterController)
                    {
                        m_characterController.OnColliderChanged(s_meshCollider, m_groundDetectionColliderDataCopy, _bGeneratedNew);
                    }

                    // A mesh collider has no center property, so the world-space bounds center is
                    // converted back into local space.
                    m_tColliderCenter.localPosition = s_meshCollider.transform.InverseTransformPoint(s_meshCollider.bounds.center);
                    break;
                }
            }

            if (_bGeneratedNew)
            {
                m_collider.material = m_physicsConstants.EntityDefaultPhysicsMaterial;
            }

            if (Entity.DataSheetInstance.bIsStaticEntity)
            {
                UpdatePathfindingGraph();
            }
            // Taken last, after the collider and its center are final.
            v3ColliderSize = m_collider.bounds.size;
        }

        /// <summary>
        /// The existing copy object is reused when possible; a null source clears the copy, after
        /// which ScaleCollider and ResetColliderScale skip it.
        /// </summary>
        private void CacheGroundGetectionColliderData(GenericColliderData _groundDetectionColliderData)
        {
            m_groundDetectionColliderDataReference = _groundDetectionColliderData;

            if (_groundDetectionColliderData != null)
            {
                if (m_groundDetectionColliderDataCopy == null)
                {
                    m_groundDetectionColliderDataCopy = new GenericColliderData(_groundDetectionColliderData);
                }
                else
                {
                    m_groundDetectionColliderDataCopy.CopyFrom(_groundDetectionColliderData);
                }
            }
            else
            {
                m_groundDetectionColliderDataCopy = null;
            }
        }

        /// <summary>
        /// Destroys the collider if it exists
        /// Used for when the collider type is changed from one entity visual instance to another
        /// </summary>
        private void TryDestroyCurrentCollider()
        {
            if (m_collider != null)
            {
                Destroy(m_collider);
                m_collider = null;
            }
        }

        /// <summary>
        /// Example: ScaleCollider(2) then ScaleCollider(1.5) leaves scale 3; this returns it to 1
        /// and restores the working copy from the unscaled reference.
        /// </summary>
        public void ResetColliderScale()
        {
            transform.localScale = Vector3.one;

            if (m_groundDetectionColliderDataCopy != null)
            {
                m_groundDetectionColliderDataCopy.CopyFrom(m_groundDetectionColliderDataReference);
            }
        }

        /// <summary>
        /// Multiplies the current scale, so repeated calls compound rather than replace.
        /// </summary>
        public void ScaleCollider(float _fScaleFactor)
        {
            transform.localScale *= _fScaleFactor;

            if (m_groundDetectionColliderDataCopy != null)
            {
                m_groundDetectionColliderDataCopy.ScaleCollider(_fScaleFactor);
            }
        }

        /// <summary>
        /// Requires a character controller. The timer is not reset, so calling again while active
        /// with duration 1 after 0.3 seconds ends the effect 0.7 seconds later.
        /// </summary>
        public void EnableUsageOfOverrideIgnoreCollisionEffectsLayerMask(float _fOverrideUsageDuration)
        {
            m_bVerticalPhysicsEffectActive = true;
            m_fOverrideIgnoreCollisionLayerMaskUsageDuration = _fOverrideUsageDuration;
            m_characterController.OnActiveVerticalPhysicsEffectChanged(true);
        }

        private void OnCollisionEnter(Collision collision)
        {
            EntityOnCollisionEnter(collision);
        }

        internal void EntityOnCollisionEnter(Collision collision)
        {
            // otherReceiver stays null when the other object has no ICollisionReceiver, which
            // RegisterCollision treats as a level object.
            collision.collider.gameObject.TryGetComponent(out ICollisionReceiver otherReceiver);

            RegisterCollision(collision, otherReceiver);

            // Every collision is offered for registration, but the event is raised only when the
            // other side is an entity.
            if (otherReceiver is EntityCollisionHandler otherCollisionHandler)
            {
                OnEntityCollisionEnter?.Invoke(otherCollisionHandler.Entity, collision);
            }
        }

        /// <summary>
        /// Only level objects are filtered by the ignore masks; collisions with any receiver are
        /// always registered. The pre-step fixed velocity is reported as this side's velocity, with
        /// a zero second velocity and the current time.
        /// </summary>
        private void RegisterCollision(Collision _collision, ICollisionReceiver _otherReceiver)
        {
            bool bRegisterCollision = true;

            // If we collide with a level object
            if (_otherReceiver == null)
            {
                // If using the override collider effects layer mask
                if (m_bVerticalPhysicsEffectActive)
                {
                    bRegisterCollision = !m_physicsConstants.OverrideIgnoreCollisionEffectsLayerMask.bHasLayer(_collision.collider.gameObject.layer);
                }
                else
                {
                    bRegisterCollision = !m_physicsConstants.DefaultIgnoreCollisionEffectsLayerMask.bHasLayer(_collision.collider.gameObject.layer);
                }
            }

            if (bRegisterCollision)
            {
                MonoBehaviourSingleton<EntityCollisionManager>.Instance.RegisterCollision(new EntityCollisionManager.EntityCollisionData(this, _otherReceiver, m_v3LastFixedVelocity, Vector3.zero, Time.time));
            }
        }

        /// <summary>
        /// Raised only when the other object has an EntityCollisionHandler; other receivers and
        /// level objects are ignored.
        /// </summary>
        internal void EntityOnCollisionExit(Collision collision)
        {
            if (collision.collider.gameObject.TryGetComponent(out EntityCollisionHandler otherCollisionHandler))
            {
                OnEntityCollisionExit?.Invoke(otherCollisionHandler.Entity, collision);
            }
        }

        /// <summary>
        /// Example: last collision at 2.0 with cooldown 0.5 rejects 2.3 and accepts 2.5. A fresh
        /// handler starts at 0.
        /// </summary>
        public bool bCanReceiveCollision(float _fCollisionTime, float _fCollisionCooldown)
        {
            return _fCollisionTime - m_fLastCollisionTime >= _fCollisionCooldown;
        }

        /// <summary>
        /// An effect group from the other entity replaces the generic non-entity group; the generic
        /// group is tried either way. Sound and the cooldown stamp follow only the generic groups,
        /// and all checks see the same last-collision time because it is written at the end. Always
        /// returns true.
        /// </summary>
        public bool ResolveCollision(EntityCollisionManager.EntityCollisionData _collisionData)
        {
            bool bAppliedOtherEffectGroup = false;
            bool bAppliedGenericNonEntityCollisionEffectGroup = false;

            ICollisionReceiver otherCollisionReceiver = GetOtherCollisionReceiver(_collisionData);
            if (otherCollisionReceiver != null)
            {
                EntityCollisionHandler otherCollisionHandler = otherCollisionReceiver as EntityCollisionHandler;
                if (otherCollisionHandler != null && otherCollisionHandler.Entity.DataSheetInstance.CollisionEffectGroupData.EffectGroup != null)
                {
                    Entity entityOwner = otherCollisionHandler.Entity.DataSheetInstance.bIncludeEffectGroupOwner ? otherCollisionHandler.Entity : null;
                    TryApplyEffectGroup(otherCollisionHandler.Entity.DataSheetInstance.CollisionEffectGroupData, m_entity, _collisionData.m_fCollisionTime, _collisionData.m_settings.fCollisionCooldown, entityOwner);
                    bAppliedOtherEffectGroup = true;
                }
            }

            if (!bAppliedOtherEffectGroup)
            {
                bAppliedGenericNonEntityCollisionEffectGroup = TryApplyEffectGroup(_collisionData.m_settings.GenericNonEntityCollisionEffectGroupData, m_entity, _collisionData.m_fCollisionTime, _collisionData.m_settings.fCollisionCooldown);
            }

            if (TryApplyEffectGroup(_collisionData.m_settings.GenericCollisionEffectGroupData, m_entity, _collisionData.m_fCollisionTime, _collisionData.m_settings.fCollisionCooldown) || bAppliedGenericNonEntityCollisionEffectGroup)
            {
                TryPlayOnSelfCollisionSound(SfxSelfOnCollision);
                m_fLastCollisionTime = _collisionData.m_fCollisionTime;
            }
            return true;
        }
        
        /// <summary>
        /// Picks receiver A unless A is this handler, in which case B is the other side.
        /// </summary>
        private ICollisionReceiver GetOtherCollisionReceiver(EntityCollisionManager.EntityCollisionData _collsionData)
        {
            return _collsionData.m_receiverA.tCollisionHandler != transform ? _collsionData.m_receiverA : _collsionData.m_receiverB;
        }

        private void TryPlayOnSelfCollisionSound(AudioClipData _audioClipData)
        {
            MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(_audioClipData, null, m_entity.DataSheet);
        }

        /// <summary>
        /// Returns false when the data or group is missing, the target is still in cooldown, or it
        /// has no effect handler. true means the group was handed over or queued, not that the
        /// effect handler accepted it. A duration of 0 is passed when no override is set.
        /// </summary>
        private bool TryApplyEffectGroup(EffectGroupData _effectGroupData, Entity _entity, float _fCollisionTime, float _fCollisionCooldown, Entity _entityOwner = null)
        {
            if (_effectGroupData == null || _effectGroupData.EffectGroup == null)
            {
                return false;
            }

            if (!_entity.SubComponent<EntityCollisionHandler>().bCanReceiveCollision(_fCollisionTime, _fCollisionCooldown))
            {
                return false;
            }

            if (!_entity.bTryGetSubComponent(out EntityEffectHandler effectHandler))
            {
                return false;
            }

            // The keyword sound plays as soon as the group is accepted, even when the group itself
            // is delayed.
            if (_entity.bTryGetSubComponent(out EntityKeywordHandler keywordHandler))
            {
                keywordHandler.TryPlayOnCollisionKeywordSFX();
            }

            if (_effectGroupData.fApplicationDelay > 0f)
            {
                effectHandler.QueueDelayedEffectGroup(this, _effectGroupData, () =>
                {
                    effectHandler.TryApplyEffectGroup(_effectGroupData.EffectGroup, _entityOwner, _entityOwner, null, _bIsInnate: false, _bIsContact: false, _effectGroupData.bOverrideDuration ? _effectGroupData.fDurationOverride : 0, _effectGroupData.liChildEffectGroups, _effectGroupData.bOverrideDurationType, _effectGroupData.eDurationTypeOverride);
                });
            }
            else
            {
                effectHandler.TryApplyEffectGroup(_effectGroupData.EffectGroup, _entityOwner, _entityOwner, null, _bIsInnate: false, _bIsContact: false, _effectGroupData.bOverrideDuration ? _effectGroupData.fDurationOverride : 0, _effectGroupData.liChildEffectGroups, _effectGroupData.bOverrideDurationType, _effectGroupData.eDurationTypeOverride);
            }

            return true;
        }

        #region FreezlockRigidbodyConstraintsWorkaround

        // Freezlock's Rigidbody constraints occassionally do not perform as expected. So, create a work around so multiple effects can add and remove their rigidbody constraints, but still have the expected result.
        private void InitializeRigidbodyConstraints()
        {
            // Constraints already set at initialization start with a count of 1, so they act like
            // one held request and a matching remove would clear them.
            if (m_rigidbody == null)
            {
                return;
            }

            InitializeRigidbodyConstraintAmount(RigidbodyConstraints.FreezePositionX);
            InitializeRigidbodyConstraintAmount(RigidbodyConstraints.FreezePositionY);
            InitializeRigidbodyConstraintAmount(RigidbodyConstraints.FreezePositionZ);
            InitializeRigidbodyConstraintAmount(RigidbodyConstraints.FreezeRotationX);
            InitializeRigidbodyConstraintAmount(RigidbodyConstraints.FreezeRotationY);
            InitializeRigidbodyConstraintAmount(RigidbodyConstraints.FreezeRotationZ);
        }

        private void InitializeRigidbodyConstraintAmount(RigidbodyConstraints _eConstraint)
        {
            if (bRigidbodyConstraintHasFlag(m_rigidbody.constraints, _eConstraint))
            {
                m_dictRigidbodyConstraints[_eConstraint] = 1;
            }
        }

        /// <summary>
        /// Splits a combined mask into its six single flags; FreezeRotation, for example, adds one
        /// count to each rotation axis.
        /// </summary>
        public void AddRigidbodyConstraints(RigidbodyConstraints _eRigidbodyConstraintFlag)
        {
            if (m_rigidbody == null)
            {
                return;
            }

            TryAddConstraintIfHasFlag(_eRigidbodyConstraintFlag, RigidbodyConstraints.FreezePositionX);
            TryAddConstraintIfHasFlag(_eRigidbodyConstraintFlag, RigidbodyConstraints.FreezePositionY);
            TryAddConstraintIfHasFlag(_eRigidbodyConstraintFlag, RigidbodyConstraints.FreezePositionZ);
            TryAddConstraintIfHasFlag(_eRigidbodyConstraintFlag, RigidbodyConstraints.FreezeRotationX);
            TryAddConstraintIfHasFlag(_eRigidbodyConstraintFlag, RigidbodyConstraints.FreezeRotationY);
            TryAddConstraintIfHasFlag(_eRigidbodyConstraintFlag, RigidbodyConstraints.FreezeRotationZ);
        }

        private void TryAddConstraintIfHasFlag(RigidbodyConstraints _eConstraints, RigidbodyConstraints _eConstraintFlag)
        {
            if (bRigidbodyConstraintHasFlag(_eConstraints, _eConstraintFlag))
            {
                DoAddRigidbodyConstraint(_eConstraintFlag);
            }
        }

        /// <summary>
        /// Example: two effects add FreezePositionY, so the count goes 1 then 2 and the flag is set
        /// only on the first.
        /// </summary>
        private void DoAddRigidbodyConstraint(RigidbodyConstraints _eRigidbodyConstraint)
        {
            m_dictRigidbodyConstraints.TryGetValue(_eRigidbodyConstraint, out int iAmount);
            iAmount++;
            m_dictRigidbodyConstraints[_eRigidbodyConstraint] = iAmount;

            if (iAmount == 1)
            {
                m_rigidbody.constraints |= _eRigidbodyConstraint;
            }
        }

        /// <summary>
        /// Each flag in the mask loses one count; the rigidbody flag is cleared only when its count
        /// reaches 0.
        /// </summary>
        public void RemoveRigidbodyConstraints(RigidbodyConstraints _eRigidbodyConstraintFlag)
        {
            if (m_rigidbody == null)
            {
                return;
            }

            TryRemoveConstraintIfHasFlag(_eRigidbodyConstraintFlag, RigidbodyConstraints.FreezePositionX);
            TryRemoveConstraintIfHasFlag(_eRigidbodyConstraintFlag, RigidbodyConstraints.FreezePositionY);
            TryRemoveConstraintIfHasFlag(_eRigidbodyConstraintFlag, RigidbodyConstraints.FreezePositionZ);
            TryRemoveConstraintIfHasFlag(_eRigidbodyConstraintFlag, RigidbodyConstraints.FreezeRotationX);
            TryRemoveConstraintIfHasFlag(_eRigidbodyConstraintFlag, RigidbodyConstraints.FreezeRotationY);
            TryRemoveConstraintIfHasFlag(_eRigidbodyConstraintFlag, RigidbodyConstraints.FreezeRotationZ);
        }

        private void TryRemoveConstraintIfHasFlag(RigidbodyConstraints _eConstraints, RigidbodyConstraints _eConstraintFlag)
        {
            if (EnumHelper.bHasFlag((int)_eConstraints, (int)_eConstraintFlag))
            {
                DoRemoveRigidbodyConstraint(_eConstraintFlag);
            }
        }

        /// <summary>
        /// Missing or zero counts are ignored, so extra removals cannot drive a count negative or
        /// clear a flag another caller still holds.
        /// </summary>
        private void DoRemoveRigidbodyConstraint(RigidbodyConstraints _eRigidbodyConstraint)
        {
            if (!m_dictRigidbodyConstraints.TryGetValue(_eRigidbodyConstraint, out int iAmount))
            {
                return;
            }

            if (iAmount == 0)
            {
                return;
            }

            iAmount--;
            m_dictRigidbodyConstraints[_eRigidbodyConstraint] = iAmount;

            if (iAmount == 0)
            {
                m_rigidbody.constraints &= ~_eRigidbodyConstraint;
            }
        }

        private static bool bRigidbodyConstraintHasFlag(RigidbodyConstraints _eConstraints, RigidbodyConstraints _eConstraintFlag)
        {
            return EnumHelper.bHasFlag((int)_eConstraints, (int)_eConstraintFlag);
        }
        #endregion

        #region IWallFadeTriggerObject
        /// <summary>
        /// Lets listeners ask bCanTriggerWallFade again after something it depends on has changed.
        /// </summary>
        internal void CanTriggerWallFadeChanged()
        {
            OnCanTriggerWallFadeChanged?.Invoke(this);
        }

        /// <summary>
        /// A destroyed entity never triggers wall fading; otherwise the player entity, a companion,
        /// or an entity targeted or hard locked by any player does.
        /// </summary>
        public bool bCanTriggerWallFade()
        {
            if (m_entity.bDestroyed)
            {
                return false;
            }
            if (m_entity.bIsPlayerEntity)
            {
                return true;
            }
            if (m_entity.DataSheetInstance != null && m_entity.DataSheetInstance.bIsCompanion)
            {
                return true;
            }
            if (m_entity.bTargetedByAnyPlayer)
            {
                return true;
            }
            return m_entity.bHardLockedByAnyPlayer;
        }
        #endregion
        #endregion
    }
}
