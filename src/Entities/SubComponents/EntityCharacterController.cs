/*
 * Moves one entity each tick from the movement input its input handler supplies. Per frame,
 * OnUpdate applies the active movement pattern's axis flags and makes the input camera-relative.
 * It also advances burst timing, rotates the entity and feeds animator parameters. Per physics
 * tick, OnCustomFixedUpdate syncs the pause state and turns that input into a desired velocity,
 * scaled by ranked movement modifiers, swift/slowed keyword modifiers and a temporary ramp. It
 * hands that velocity to CharacterMovement.Move, holds airborne height and adds attractor pulls.
 * Possession toggles the component, straightening a tilted body first, and spawn, recycle and
 * destroy hooks reset pause, burst and velocity state.
 */
using ECM.Common;
using ECM.Components;
using WelroRix;
using WelroRix.Singletons;
using WelroRix.Unity.Colliders;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Audio;
using ELLEDEX.Entities.EntityMovement;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameConstants;
using ELLEDEX.InputUtils;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
    /// <summary>
    /// Main class which is responsible for entity movement logic. Should not be used by AIs or other components,
    /// rather use a command and forward it to the <see cref="EntityInputHandler"/> which triggers movement.
    /// </summary>
    public class EntityCharacterController : EntitySubComponent, IEntityInputReceiver
    {
        #region Enums

        /// <summary>
        /// Describes how friction should be applied during character movement.
        /// </summary>
        public enum FrictionMode
        {
            GroundFriction,
            AirFriction,
            NoFriction
        }

        /// <summary>
        /// Values also index m_arActiveMovementModifiers, whose length is the value count minus one
        /// (3). Slots exist for Unchanged, Slowed and Stationary only, and Custom is kept apart in
        /// m_liCustomMovementModifiers.
        /// </summary>
        public enum MovementModifier
        {
            Unchanged,
            Slowed,
            Stationary,
            Custom
        }
        #endregion Enums

        #region Fields

        // Component references
        private EntityInputHandler m_inputHandler;
        /// <summary>
        /// Fetched from the owning entity in SetMainComponent, together with the input handler and
        /// the FX component.
        /// </summary>
        private EntityAnimation m_entityAnimation;
        private EntityFXComponent m_entityFx;
        [SerializeField]
        private PhysicsConstants m_physicsConstants;
        [SerializeField]
        private EntityConstants entityConstants;
        [SerializeField]
        private float m_fLerpMoveInputAnimatorParamSpeed = 5f;

        [SerializeField] 
        private CharacterMovement m_characterMovement;

        [Watch]
        private Vector2 m_v2ActualMovementInput = Vector2.zero;
        [Watch]
        private Vector2 m_v2StrafeMovementInput = Vector2.zero;
        [Watch]
        private Vector3 m_v3WorldMovementInput = Vector3.zero;

        [Watch]
        private Vector3 m_v3ExternalMoveForce = Vector3.zero;
        [Watch]
        private Vector3 m_v3DesiredVelocity = Vector3.zero;
        [Watch]
        private Vector3 m_v3ActualVelocity = Vector3.zero;

        [Watch]
        private List<(Transform tTransform, float fAttractionForce)> m_liAttractorTransforms = new List<(Transform tTransform, float fAttractionForce)>();

        // Continuous movement sfx
        private AutoRecycleAudioSource m_continuousMovementSfx;
        /// <summary>
        /// One settings instance reused for every start of the looped movement sound. The
        /// invisible-volume scaling is applied here and not to the FX data's own settings.
        /// </summary>
        private AudioClipSettings m_continuousMovementSfxSettings;

        // Movement
        private EntityMovementPattern m_movementPattern = null;
        /// <summary>
        /// When set, replaces m_movementPattern through the MovementPattern property. It is cleared
        /// when the burst movement it drives finishes.
        /// </summary>
        private EntityMovementPattern m_overrideMovementPattern = null;
        /// <summary>
        /// Cooldown to apply once the override burst finishes. It is consumed (set back to 0) the
        /// first time it is used.
        /// </summary>
        private float m_fBlockMovementDurationAfterOverride = 0f;

        [SerializeField]
        private float m_fGetUpDuration = 0.5f;
        /// <summary>
        /// Kept so that disabling the component can stop a straightening that is still running.
        /// </summary>
        private Coroutine m_getUpCoroutine = null;

        /// <summary>
        /// Ramps from 0 back to 1 after SetTemporaryMovementModifier. It is one factor of
        /// fCombinedMovementSpeedModifier.
        /// </summary>
        private float m_fTemporaryMovementSpeedModifier = 1f;
        /// <summary>
        /// Result of the swift/slowed keyword state. It scales speed, rotation speed, acceleration
        /// and deceleration.
        /// </summary>
        private float m_fKeywordMovementSpeedModifier = 1f;

        /// <summary>
        /// Sets, so adding the same source twice counts once and one removal clears it.
        /// </summary>
        private HashSet<object> m_hashSlowedSources = new HashSet<object>();
        private HashSet<object> m_hashSwiftSources = new HashSet<object>();

        private bool m_bRestoreVelocityOnResume = true;

        // Burst Movement
        private bool m_bIsSwift = false;
        private bool m_bIsSlowed = false;
        private bool m_bLerpingMovementSpeedModifier = false;
        private bool m_bTemporaryCollisionEffectsLayersActive = false;
        /// <summary>
        /// Ramp rate of the temporary modifier, 1 / duration. For example, 2 s gives 0.5 per
        /// second.
        /// </summary>
        private float m_fSpeedModifierPerSecond = 0f;

        [DebugWatch]
        private float m_fGeneralMovementSpeedModifier = 1f;

        /// <summary>
        /// Snapshot of the serialized restore-on-resume flag. It is restored on every spawn because
        /// destroying the entity forces the flag to false.
        /// </summary>
        private bool m_bInitRestoreVelocityOnResume = false;
        private bool m_bAllowVerticalMovement = false;
        public event Action<EntityMovementPattern> OnBurstMovementOverridden;

        /// <summary>
        /// Seconds elapsed in the current burst, compared against the data sheet's burst duration.
        /// </summary>
        private float m_fBurstMovementTime = 0f;
        /// <summary>
        /// True while coroBlockBurstMovement waits. A burst cannot start during that time, and the
        /// desired velocity of burst patterns is zero.
        /// </summary>
        private bool m_bBurstMovementCooldown = false;

        // Friction
        private float m_fCurrentFriction;

        /// <summary>
        /// Velocity state that Mathf.SmoothDamp carries between ticks. It is reset to 0 whenever
        /// the height is not being corrected.
        /// </summary>
        private float m_fAirborneOffsetLerpSpeed = 0f;
        private Vector2 m_v2LocalMoveInputAnimatorParamsRaw;

        [DebugWatch]
        private int[] m_arActiveMovementModifiers = new int[(int)(Enum.GetValues(typeof(MovementModifier)).Length - 1)];
        [DebugWatch] 
        private MovementModifier m_eActiveMovementModifier = MovementModifier.Unchanged;
        [DebugWatch]
        private List<float> m_liCustomMovementModifiers = new List<float>();

        // entity movement blockers
        private HashSet<UnityEngine.Object> m_hashMovementBlockers = new HashSet<UnityEngine.Object>();

        [SerializeField]
        private bool m_bUpdateRotation = false;
        [SerializeField]
        private bool m_bMovementIndependentLookDirection = false;
        /// <summary>
        /// Signed yaw angle in degrees from the entity's forward to the look direction. The
        /// absolute copy feeds the public fLookDirectionAngle.
        /// </summary>
        private float m_fLookDirectionAngle = 0f;
        private float m_fLookDirectionAngleAbs = 0f;

        private Vector3 m_v3WorldLookDirection = Vector3.zero;

        /// <summary>
        /// Horizontal look direction. When it is zero it falls back to the entity's forward in
        /// ClampLookAtDirection.
        /// </summary>
        private Vector3 m_v3LookAtDirection = Vector3.zero;

        private Transform m_tLookAtTarget = null;

        private bool m_bRotateTowardsLookAtTarget = false;

        private bool m_bAirborne = false;
        private bool m_bVerticalPhysicsEffectActive = false;

        /// <summary>
        /// Vertical correction for this tick while airborne, forwarded to
        /// CharacterMovement.m_fAirborneYOffset.
        /// </summary>
        private float m_fAirborneYOffset = 0f;

        private Transform m_tMainCamera;
        #endregion Fields

        #region Properties


        public CharacterMovement CharacterMovement => m_characterMovement;

        [Watch]
        public EntityMovementPattern MovementPattern
        {
            get
            {
                // An override pattern, set during an override burst, takes precedence over the
                // regular pattern.
                return m_overrideMovementPattern != null ? m_overrideMovementPattern : m_movementPattern;
            }
        }

        private bool bHasMovementBlockers => m_hashMovementBlockers.Count > 0;
        /// <summary>
        /// Product of the three speed factors. For example, a general modifier of 0.5 with swift
        /// 1.2 and no temporary ramp gives 0.5 * 1 * 1.2 = 0.6.
        /// </summary>
        private float fCombinedMovementSpeedModifier =>
            m_fGeneralMovementSpeedModifier * m_fTemporaryMovementSpeedModifier * m_fKeywordMovementSpeedModifier;

        /// <summary>
        ///   <para>Last desired world velocity. (Read Only)</para>
        /// </summary>
        public Vector3 v3DesiredVelocity => m_v3DesiredVelocity;

        /// <summary>
        ///   <para>The current force that is applied to the rigidbody in order to move it towards attractors.</para>
        /// </summary>
        public Vector3 v3ExternalMoveForce => m_v3ExternalMoveForce;

        public bool bBurstMovementActive { get; private set; } = false;

        private float fAcceleration
        {
            get
            {
                // Read from the active pattern, so an override burst uses its own acceleration.
                return MovementPattern.fAcceleration;
            }
        }
        private float fDeceleration
        {
            get
            {
                return MovementPattern.fDeceleration;
            }
        }

        public bool bBurstMovementOnCooldown => m_bBurstMovementCooldown;

        public bool bRotateTowardsLookAtTarget => m_bRotateTowardsLookAtTarget;

        public Transform tLookAtTarget => m_tLookAtTarget;

        public bool bDisableDeceleration { get; private set; } = false;

        public bool bDisableFriction { get; private set; } = false;

        public bool bUseFixedMaxMovementSpeed { get; private set; } = false;

        // True if the rigidbody is resumed from pausing, with the velocity it had before pausing.
        // If false velocity is set to 0 on resume.
        public bool bRestoreVelocityOnResume
        {
            get
            {
                return m_bRestoreVelocityOnResume;
            }
            set
            {
                m_bRestoreVelocityOnResume = value;
            }
        }

        /// <summary>
        /// Also rewritten by UpdateAllowVerticalMovement and by the temporary modifier ramp, so a
        /// value set directly lasts only until one of those runs.
        /// </summary>
        public bool bAllowVerticalMovement
        {
            get
            {
                return m_bAllowVerticalMovement;
            }
            set
            {
                m_bAllowVerticalMovement = value;
            }
        }

        public bool bUseGravity
        {
            get
            {
                return CharacterMovement.useGravity;
            }
            set
            {
                CharacterMovement.useGravity = value;
            }
        }

        public Vector3 v3TargetingLookDirection => m_v3WorldLookDirection;

        private float fAngularSpeed => MovementPattern.fAngularSpeed;

        public float fLookDirectionAngle => m_fLookDirectionAngleAbs;

        /// <summary>
        /// bPause is the requested state. bIsPaused is the state Pause() has actually applied to
        /// CharacterMovement, and it changes only when Pause() runs.
        /// </summary>
        public bool bPause { get; set; }
        public bool bIsPaused { get; private set; }
        
        public MovementModifier eActiveMovementModifier => m_eActiveMovementModifier;
        #endregion Properties

        #region MonoCallbacks

        /// <summary>
        /// Needs a main camera at Awake, because its transform is cached for camera-relative input.
        /// </summary>
        public void Awake()
        {
            // The tank has to be able to rotate its chassis.
            CharacterMovement.platformUpdatesRotation = true;

            // Keeps the inspector value so OnBeforeSpawn can undo the false set during
            // destruction.
            m_bInitRestoreVelocityOnResume = m_bRestoreVelocityOnResume;
            m_tMainCamera = Camera.main.transform;
        }
        
        #endregion MonoCallbacks
     
        #region Initialization

        /// <summary>
        /// Requests unpause and applies it at once. The resume still uses the restore flag from
        /// before spawn (false after a destroy), so the velocity starts at zero, and only
        /// afterwards is the serialized flag restored.
        /// </summary>
        internal override void OnBeforeSpawn()
        {
            bPause = false;
            Pause();
            bRestoreVelocityOnResume = m_bInitRestoreVelocityOnResume;
        }

        /// <summary>
        /// Clears velocities, inputs and the temporary/keyword speed factors so a recycled entity
        /// starts motionless at full speed.
        /// </summary>
        internal override void OnBeforeRecycle()
        {
            // reset relevant values in order to ensure that flying effects stop working and the entity does not keep moving
            m_v3ActualVelocity = Vector3.zero;
            m_v3DesiredVelocity = Vector3.zero;
            m_v3ExternalMoveForce = Vector3.zero;
            m_v3WorldLookDirection = Vector3.zero;
            m_v3WorldMovementInput = Vector3.zero;
            m_v3LookAtDirection = Vector3.zero;
            m_v2ActualMovementInput = Vector2.zero;
            m_v2LocalMoveInputAnimatorParamsRaw = Vector2.zero;
            m_v2StrafeMovementInput = Vector2.zero;
            m_bLerpingMovementSpeedModifier = false;
            m_fTemporaryMovementSpeedModifier = 1f;
            m_fKeywordMovementSpeedModifier = 1f;
        }

        /// <summary>
        /// Recycling counts as valid only when every attractor has been removed and the keyword
        /// modifier is back to 1, meaning no swift or slowed source is left unbalanced.
        /// </summary>
        internal override bool bValidateRecyclingState()
        {
            return m_liAttractorTransforms.Count == 0
                && m_fKeywordMovementSpeedModifier == 1f;
        }

        /// <summary>
        /// Registers this component as an input receiver, so blockers and resets from the input
        /// handler reach IAddInputBlocker, IRemoveInputBlocker and IResetInputs.
        /// </summary>
        public override void SetMainComponent(Entity _mainComponent)
        {
            base.SetMainComponent(_mainComponent);
            m_inputHandler = _mainComponent.SubComponent<EntityInputHandler>();
            m_inputHandler.AddInputReceiver(this);
            m_entityAnimation = _mainComponent.SubComponent<EntityAnimation>();
            m_entityFx = _mainComponent.SubComponent<EntityFXComponent>();
        }
        #endregion Initialization
        
        #region Pause & Recycling

        internal override void OnEnabledStateChanged(bool _bEnabled)
        {
            // The component can only be enabled while the entity is possessed, whatever the caller
            // requests.
            _bEnabled &= m_entity.bIsPossessed;
            if (!_bEnabled && m_getUpCoroutine != null)
            {
                StopCoroutine(m_getUpCoroutine);
                m_getUpCoroutine = null;
            }
            if (enabled != _bEnabled)
            {
                // Euler angles lie in 0..360, so a small negative tilt reads as about 359 and
                // still counts as non-zero.
                Vector3 v3CurrentRotation = m_entity.transform.rotation.eulerAngles;
                // If we re-enable check if the rigidbody is up straight again. If not, lerp it back
                if (_bEnabled && (v3CurrentRotation.x != 0f || v3CurrentRotation.z != 0f))
                {
                    // Enabling is delayed until the straightening coroutine finishes, and the
                    // component stays disabled meanwhile.
                    m_getUpCoroutine = StartCoroutine(coroGetUpOnEnable(v3CurrentRotation));
                    return;
                }
                SetEnabled(_bEnabled);
            }
        }

        /// <summary>
        /// Applies the enabled state to this component, the rigidbody and CharacterMovement
        /// together. Rigidbody Y rotation is frozen while enabled, where CharacterMovement.Rotate
        /// steers it, and released while disabled.
        /// </summary>
        private void SetEnabled(bool _bEnabled)
        {
            enabled = _bEnabled;
            // Kinematic state follows the entity's sleeping flag on every toggle.
            m_characterMovement.cachedRigidbody.isKinematic = m_entity.bSleeping;
            if (_bEnabled)
            {
                m_entity.AddRigidbodyConstraints(RigidbodyConstraints.FreezeRotationY);
            }
            else
            {
                m_entity.RemoveRigidbodyConstraints(RigidbodyConstraints.FreezeRotationY);
            }
            // pause the movement as well
            CharacterMovement.enabled = _bEnabled;
        }

        /// <summary>
        /// Rotates the body back to zero pitch and roll over m_fGetUpDuration while keeping its
        /// yaw. With 0.5 s at 50 fps that takes about 25 steps, and a duration of 0 skips the loop
        /// and snaps at once.
        /// </summary>
        private IEnumerator coroGetUpOnEnable(Vector3 _v3CurrentRotation)
        {
            // reset x & z such that the object is straight again
            Vector3 v3ResetStraightening = new Vector3(0, _v3CurrentRotation.y, 0);
            // lerp from the current rotation to completely up.
            Quaternion qStartStraightenLerp = m_entity.transform.rotation;
            Quaternion qTargetStraightenLerp = Quaternion.Euler(v3ResetStraightening);
            // Lerp the rotation over the get up duration
            float fTime = 0f;
            while (fTime < m_fGetUpDuration)
            {
                fTime += Time.deltaTime;
                // The lerp factor fTime / duration can pass 1 on the last step, and
                // Quaternion.Lerp clamps it to 1.
                CharacterMovement.cachedRigidbody.MoveRotation(Quaternion.Lerp(qStartStraightenLerp, qTargetStraightenLerp, fTime / m_fGetUpDuration));
                yield return null;
            }
            // Sets the exact target so no rounding from the last lerp step remains before
            // enabling.
            m_entity.transform.rotation = qTargetStraightenLerp;

            // finally, enable the entity
            SetEnabled(true);
        }

        /// <summary>
        /// Starts disabled, then applies the data sheet's pattern as the regular movement pattern
        /// and clears any burst cooldown flag.
        /// </summary>
        public override void OnEntityInitialized()
        {
            // Do not process player input or movement if entity is paused.
            OnEnabledStateChanged(false);
            Entity.DataSheetInstance.SetMovementPattern(Entity.DataSheetInstance.MovementPattern);
            SetMovementPattern(Entity.DataSheetInstance.MovementPattern);
            
            m_bBurstMovementCooldown = false;
        }

        public override void OnPossessEntity(EntityController _entityController)
        {
            OnEnabledStateChanged(true);
        }

        internal override void OnUnpossessEntity()
        {
            // A destroyed entity was already paused in OnBeforeDestroyEntity, so its enabled state
            // is left alone.
            if(m_entity.bDestroyed)
            {
                return;
            }
            OnEnabledStateChanged(false);
        }

        /// <summary>
        /// A new data sheet drops the current actual velocity and ends any running burst, so no
        /// movement carries over from the old sheet.
        /// </summary>
        public override void OnRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet, EntityDataSheetInstance _newDataSheetInstance, EntityDataSheetInstance _cachedDataSheetInstance, bool _bRevertToOriginal)
        {
            ResetMovementDirection();
            if (bBurstMovementActive)
            {
                FinishBurstMovement();
            }
        }

        /// <summary>
        /// Ends a burst without leaving a cooldown. It also forces a zero-velocity resume and
        /// pauses movement right away.
        /// </summary>
        public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
        {
            if(bBurstMovementActive)
            {
                FinishBurstMovement();
                m_bBurstMovementCooldown = false;
            }
            bRestoreVelocityOnResume = false;
            bPause = true;
            Pause();
        }

        private void OnDestroy()
        {
            // Drops all subscribers so they are not kept alive by this component.
            OnBurstMovementOverridden = null;
        }

        /// <summary>
        /// If an input blocker is set, entity movement is halted.
        /// </summary>
        /// <param name="_blocker">an arbitrary object to set the blocker for this component</param>
        public void IAddInputBlocker(UnityEngine.Object _blocker)
        {
            m_hashMovementBlockers.Add(_blocker);
            // in case movement is currently blocked, reset actual movement direction immediately to prevent extra movement
            if (m_hashMovementBlockers.Count == 1)
            {
                ResetMovementDirection();
            }
        }

        /// <summary>
        /// If no input blockers are available, component will no longer block entity movement.
        /// </summary>
        /// <param name="_blocker">an arbitrary object to remove the blocker for this component</param>
        public void IRemoveInputBlocker(UnityEngine.Object _blocker)
        {
            // Removing a blocker that was never added changes nothing. Movement resumes once the
            // set is empty.
            m_hashMovementBlockers.Remove(_blocker);
        }

        public void IResetInputs()
        {
            ResetMovementDirection();
        }

        #endregion Pause & Pooling

        public override void OnGamePaused(bool _bPaused)
        {
        }

        /// <summary>
        /// Physics-rate step. While disabled it still detects ground, holds airborne height and
        /// applies attractors, but skips input movement and pause handling. While enabled it first
        /// syncs the pause state, and a paused entity gets neither movement nor attractor force.
        /// </summary>
        internal void OnCustomFixedUpdate()
        {
            UpdateCharacterMovementDeltaTime();
            if (!enabled)
            {
                CharacterMovement.DetectGround();
                HandleAirborneVelocity();
                TryApplyExternalForces();
                return;
            }

            Pause();
            if (bIsPaused)
            {
                return;
            }
            Move();
            TryApplyExternalForces();
        }

        /// <summary>
        /// Attractor forces are only calculated and applied while at least one attractor is
        /// registered. Otherwise m_v3ExternalMoveForce keeps its last value.
        /// </summary>
        private void TryApplyExternalForces()
        {
            if (m_liAttractorTransforms.Count > 0)
            {
                CalculateExternalForce();
                CharacterMovement.ApplyForce(m_v3ExternalMoveForce, ForceMode.Acceleration);
            }
        }

        /// <summary>
        /// Frame-rate step. It checks bIsPaused, which only changes in the physics step, so a new
        /// pause request is seen here after the next physics tick.
        /// </summary>
        internal override void OnUpdate(float _fDeltaTime)
        {
            UpdateCharacterMovementDeltaTime();
            // return in case movement is paused
            if (bIsPaused)
            {
                return;
            }

            UpdateInputValues();
            UpdateBurstMovement(_fDeltaTime);

            if (m_bUpdateRotation && !m_entity.bIncapacitated)
            {
                UpdateRotation();
            }

            UpdateAnimatorValues();
        }

        /// <summary>
        /// CharacterMovement is given the entity's own delta time before every update, in both the
        /// frame and the physics step.
        /// </summary>
        private void UpdateCharacterMovementDeltaTime()
        {
            CharacterMovement.m_fDeltaTime = m_entity.fDeltaTime;
        }

        private void UpdateInputValues()
        {
            m_v2ActualMovementInput = v2GetMovementPatternModifiedInput();

            if (!bBurstMovementActive)
            {
                // Input x becomes world x and input y becomes world z before the camera
                // correction.
                m_v3WorldMovementInput.Set(m_v2ActualMovementInput.x, 0, m_v2ActualMovementInput.y);
                // Correct input by camera rotation and make it relative to character.
                m_v3WorldMovementInput = ECM.Common.Extensions.relativeTo(m_v3WorldMovementInput, m_tMainCamera, true);
            }

            // Strafe input is refreshed even during a burst, from the world input frozen at the
            // burst's start.
            CalculateStrafeInput();
        }

        /// <summary>
        /// Only counts down an active burst and ends it once the data sheet's duration for the
        /// current pattern is reached. For example, 0.3 s at 60 fps ends it on about the 18th
        /// frame.
        /// </summary>
        private void UpdateBurstMovement(float _fDeltaTime)
        {
            if (!MovementPattern.bBurstMovement)
            {
                return;
            }

            if (bBurstMovementActive)
            {
                m_fBurstMovementTime += _fDeltaTime;
                float fBurstMovementDuration = m_entity.DataSheetInstance.fGetBurstMovementDuration(MovementPattern);
                if (m_fBurstMovementTime >= fBurstMovementDuration)
                {
                    FinishBurstMovement();
                }
            }
        }

        /// <summary>
        /// Ends a burst in one of two ways. With an override pattern, it clears the override,
        /// zeroes velocity and applies the stored post-override block once. Otherwise it starts the
        /// regular pattern's cooldown if that pattern defines one.
        /// </summary>
        private void FinishBurstMovement()
        {
            bBurstMovementActive = false;
            m_fBurstMovementTime = 0f;
            if (m_overrideMovementPattern != null)
            {
                m_overrideMovementPattern = null;
                // reset burst movement decelerated movement direction if set
                ResetMovementDirection();
                CharacterMovement.ResetRigidbodyVelocity();

                if (m_fBlockMovementDurationAfterOverride > 0)
                {
                    StartCoroutine(coroBlockBurstMovement(m_fBlockMovementDurationAfterOverride));
                    m_fBlockMovementDurationAfterOverride = 0;
                }
            }
            else if (m_movementPattern.fBurstMovementCooldown > 0f)
            {
                // The check uses the regular pattern's cooldown field, while the wait time comes
                // from the data sheet for the current pattern.
                StartCoroutine(coroBlockBurstMovement(m_entity.DataSheetInstance.fGetBurstMovementCooldown(MovementPattern)));
            }
        }

        /// <summary>
        /// Blocks new bursts for the given time. The wait is in scaled game seconds and ignores the
        /// entity time scale.
        /// </summary>
        private IEnumerator coroBlockBurstMovement(float _fDisableMovementDuration)
        {
            m_bBurstMovementCooldown = true;
            yield return new WaitForSeconds(_fDisableMovementDuration);
            m_bBurstMovementCooldown = false;
        }

        /// <summary>
        /// Acts only when the requested and applied states differ, so calling it every physics tick
        /// is a no-op otherwise. Resuming passes bRestoreVelocityOnResume to decide whether the old
        /// velocity comes back.
        /// </summary>
        private void Pause()
        {
            if (bPause && !bIsPaused)
            {
                CharacterMovement.Pause(true, true);
                bIsPaused = true;
            }
            else if(!bPause && bIsPaused)
            {
                CharacterMovement.Pause(false, bRestoreVelocityOnResume);
                bIsPaused = false;
            }
        }

        /// <summary>
        /// All four overloads set the same ground cast distance. They hand the collider to ground
        /// detection only when it was newly created.
        /// </summary>
        public void OnColliderChanged(BoxCollider _boxCollider, GenericColliderData _groundDetectionColliderData, bool _bCreatedNew)
        {
            m_characterMovement.fReferenceCastDistance = 0.15f;
            if (_bCreatedNew)
            {
                m_characterMovement.GroundDetection.SetCollider(_boxCollider, _groundDetectionColliderData);
            }
        }

        public void OnColliderChanged(CapsuleCollider _capsuleCollider, GenericColliderData _groundDetectionColliderData, bool _bCreatedNew)
        {
            m_characterMovement.fReferenceCastDistance = 0.15f;
            if (_bCreatedNew)
            {
                m_characterMovement.GroundDetection.SetCollider(_capsuleCollider, _groundDetectionColliderData);
            }
        }

        public void OnColliderChanged(SphereCollider _sphereCollider, GenericColliderData _groundDetectionColliderData, bool _bCreatedNew)
        {
            m_characterMovement.fReferenceCastDistance = 0.15f;
            if (_bCreatedNew)
            {
                m_characterMovement.GroundDetection.SetCollider(_sphereCollider, _groundDetectionColliderData);
            }
        }
        
        public void OnColliderChanged(MeshCollider _meshCollider, GenericColliderData _groundDetectionColliderData, bool _bCreatedNew)
        {
            m_characterMovement.fReferenceCastDistance = 0.15f;
            if (_bCreatedNew)
            {
                m_characterMovement.GroundDetection.SetCollider(_meshCollider, _groundDetectionColliderData);
            }
        }

        /// <summary>
        /// While a vertical physics effect is active, ground penetration prevention is turned off
        /// and vertical movement is allowed.
        /// </summary>
        public void OnActiveVerticalPhysicsEffectChanged(bool _bVerticalPhysicsEffectActive)
        {
            m_bVerticalPhysicsEffectActive = _bVerticalPhysicsEffectActive;
            m_characterMovement.m_bDisablePreventGroundPenetration = _bVerticalPhysicsEffectActive;
            UpdateAllowVerticalMovement();
        }

        private void UpdateAllowVerticalMovement()
        {
            // Vertical movement is allowed while airborne or under a vertical physics effect. Move
            // passes the inverse as its last argument.
            bAllowVerticalMovement = m_bVerticalPhysicsEffectActive || m_bAirborne;
        }

        /// <summary>
        /// While airborne, ground snapping and ground detection are switched off.
        /// HandleAirborneVelocity then keeps the height with its own raycast.
        /// </summary>
        public void OnAirborneStateChanged(bool _bIsAirborne)
        {
            m_bAirborne = _bIsAirborne;
            m_characterMovement.snapToGround = !m_bAirborne;
            UpdateAllowVerticalMovement();
            if (m_bAirborne)
            {
                m_characterMovement.DisableGroundDetection();
            }
            else
            {
                m_characterMovement.EnableGroundDetection();
            }
        }

        /// <summary>
        /// Faces the look direction only while rotation towards the target is requested and the
        /// data sheet allows it. Otherwise it faces the movement input.
        /// </summary>
        private void UpdateRotation()
        {
            UpdateLookAtDirection();
            if (m_bRotateTowardsLookAtTarget && !m_entity.DataSheetInstance.bDisableLookDirectionRotation)
            {
                RotateTowardsLookAtDirection();
            }
            else
            {
                RotateTowardsMovementInput();
            }
        }

        /// <summary>
        /// The look target wins over the handler's look direction, which is used only when the look
        /// direction is independent of movement. With neither, the previous direction stays.
        /// </summary>
        private void UpdateLookAtDirection()
        {
            if (m_tLookAtTarget != null)
            {
                // The y component is set to 0 so only the lateral part of this vector is used.
                m_v3LookAtDirection = m_tLookAtTarget.position - transform.position;
                m_v3LookAtDirection.y = 0f;
            }
            else if (m_bMovementIndependentLookDirection)
            {
                m_v3LookAtDirection = m_inputHandler.v3WorldSpaceLookDirection;
            }
            ClampLookAtDirection();
        }

        public void SetLookAtTarget(Transform _tLookAtTarget)
        {
            m_tLookAtTarget = _tLookAtTarget;
        }

        /// <summary>
        /// The same flag drives the strafing animator parameter, so strafing animations match the
        /// rotation mode.
        /// </summary>
        public void SetRotateTowardsLookAtTarget(bool _bRotateTowards)
        {
            m_bRotateTowardsLookAtTarget = _bRotateTowards;
            m_entityAnimation.SetBool(EntityAnimatorParameters.s_iStrafingAnimParam, m_bRotateTowardsLookAtTarget);
        }
        
        /// <summary>
        /// Angular speed is scaled by time scale and keyword modifier. For example, 360 deg/s with
        /// swift 1.5 turns at 540 deg/s. Nothing rotates without a pattern.
        /// </summary>
        private void RotateTowards(Vector3 _v3Direction, bool _bOnlyLateral = true)
        {
            if (MovementPattern != null)
            {
                CharacterMovement.Rotate(_v3Direction, fAngularSpeed * m_entity.fTimeScale * m_fKeywordMovementSpeedModifier, _bOnlyLateral);
            }
        }

        private void RotateTowardsMovementInput()
        {
            // With no input the entity keeps its current facing instead of turning to a default.
            if (m_v3WorldMovementInput == Vector3.zero)
            {
                return;
            }
            RotateTowards(m_v3WorldMovementInput);
        }

        private void RotateTowardsVelocity(bool _bOnlyLateral = true)
        {
            RotateTowards(CharacterMovement.velocity, _bOnlyLateral);
        }

        private void RotateTowardsLookAtDirection(bool _bOnlyLateral = true)
        {
            RotateTowards(m_v3LookAtDirection, _bOnlyLateral);
        }

        private void ClampLookAtDirection()
        {
            if (m_v3LookAtDirection == Vector3.zero)
            {
                m_v3LookAtDirection = CharacterMovement.transform.forward;
            }
        }

        /// <summary>
        /// If enabled, the rigidbody will not stop as soon as movement input changes. Use it e.g. to make abilites move the rigidbody.
        /// </summary>
        /// <param name="_bEnable">true if movement should be coasting</param>
        public void DisableDecelerationUsage(bool _bEnable)
        {
            bDisableDeceleration = _bEnable;
        }

        /// <summary>
        /// If enabled, the rigidbody will not be slowed down by friction.
        /// </summary>
        /// <param name="_bEnable">true if movement should be coasting</param>
        public void DisableFrictionUsage(bool _bEnable)
        {
            bDisableFriction = _bEnable;
        }

        /// <summary>
        /// In regular behaviour, entities cannot move faster than the movement pattern's movement speed. If enabled the entity can move faster.
        /// </summary>
        /// <param name="_bEnable">true if movement speed limit should be eliminated</param>
        public void EnableFixedMaxMovementSpeed(bool _bEnable)
        {
            bUseFixedMaxMovementSpeed = _bEnable;
        }

        /// <summary>
        /// Drives the looped movement sound from velocity changes. Nothing happens for
        /// burst-movement patterns (checked on the regular pattern) or when footstep sounds are
        /// used, and leaving the ground stops the loop.
        /// </summary>
        internal void OnMovementVelocityChanged(Vector3 _v3NewVelocity)
        {
            // skip if the sfx is a burst movement sfx (hard stop) or a moving sfx (looped)
            if (m_movementPattern.bBurstMovement 
                || (m_entityFx.bHasFXData && m_entityFx.FxData.bUseFootStepSfx))
            {
                return;
            }

            if (!m_characterMovement.isGrounded)
            {
                TryStopContinuousMovementSfx();
                return;
            }

            // if sfx not playing, start it (if array not empty)
            if (m_continuousMovementSfx == null)
            {
                // The loop starts only when FX data exists and the speed reaches the threshold.
                // While it plays, it stops as soon as the speed drops below the same threshold.
                if (m_entityFx.bHasFXData && _v3NewVelocity.magnitude >= m_physicsConstants.fContinuousMovementSfxVelocityThreshold)
                {
                    if (m_continuousMovementSfxSettings == null)
                    {
                        m_continuousMovementSfxSettings = new AudioClipSettings();
                    }

                    m_continuousMovementSfxSettings.Copy(m_entityFx.FxData.ContinuousMovementSfx.m_settings);

                    // apply invisible volume multiplier
                    if (!m_entity.bRenderersVisible)
                    {
                        // The invisible-volume factor is applied only when the loop starts, so
                        // later visibility changes do not alter a running loop.
                        m_continuousMovementSfxSettings.m_fVolume *= AudioManager.Instance.AudioConstants.fInvisibleVolumeMultiplier;
                    }

                    m_continuousMovementSfx = GameplaySFXHelper.Instance.PlayLoop(
                        _audioClip: m_entityFx.FxData.ContinuousMovementSfx.m_audioClip,
                        _clipSettings: m_continuousMovementSfxSettings,
                        _v3WorldPosition: m_entity.transform.position,
                        _qRotation: m_entity.transform.rotation,
                        _transformToFollow: m_entity.transform,
                        _sourceObject: m_entityFx.FxData
                        );
                }
            }
            // stop sfx if necessary
            else if (_v3NewVelocity.magnitude < m_physicsConstants.fContinuousMovementSfxVelocityThreshold)
            {
                TryStopContinuousMovementSfx();
            }
        }

        private void TryStopContinuousMovementSfx()
        {
            if (m_continuousMovementSfx == null)
            {
                return;
            }

            m_continuousMovementSfx.StopPlaying();
            m_continuousMovementSfx = null;
        }

        /// <summary>
        /// A null pattern is ignored, so the previous regular pattern stays in use.
        /// </summary>
        internal void SetMovementPattern(EntityMovementPattern _movementPattern)
        {
            if (_movementPattern == null)
            {
                return;
            }
            m_movementPattern = _movementPattern;
        }

        /// <summary>
        /// Stores a fresh Instantiate copy of the pattern and passes that copy to listeners. A null
        /// pattern only clears the current override and leaves the stored block duration unchanged.
        /// </summary>
        public void SetOverrideMovementPattern(EntityMovementPattern _movementPattern,
            float _fBlockMovementDuration)
        {
            if (m_overrideMovementPattern != null)
            {
                m_overrideMovementPattern = null;
            }

            if (_movementPattern != null)
            {
                m_overrideMovementPattern = Instantiate(_movementPattern);
                OnBurstMovementOverridden?.Invoke(m_overrideMovementPattern);
                m_fBlockMovementDurationAfterOverride = _fBlockMovementDuration;
            }
        }

        public void SetMovementFriction(float _fFriction)
        {
            m_fCurrentFriction = _fFriction;
        }
        
        /// <summary>
        /// Disabling an axis takes precedence over mirroring it. For example, input (0.5, 1) with
        /// mirrored horizontal and disabled vertical becomes (-0.5, 0).
        /// </summary>
        private Vector2 v2GetMovementPatternModifiedInput()
        {
            Vector2 v2MovementInput = m_inputHandler.v2MovementInput;
            if (MovementPattern.bDisableHorizontal)
            {
                v2MovementInput.x = 0;
            }
            else if (MovementPattern.bMirrorHorizontal)
            {
                v2MovementInput.x *= -1;
            }
            if (MovementPattern.bDisableVertical)
            {
                v2MovementInput.y = 0;
            }
            else if (MovementPattern.bMirrorVertical)
            {
                v2MovementInput.y *= -1f;
            }
            return v2MovementInput;
        }

        private void Move()
        {
            if (MovementPattern == null)
            {
                return;
            }

            // A burst starts only on a burst pattern, outside cooldown, and when there is non-zero
            // input. The start sound plays once, unless footstep sounds are used.
            if (!bBurstMovementActive && MovementPattern.bBurstMovement && !m_bBurstMovementCooldown)
            {
                bBurstMovementActive = m_v2ActualMovementInput != Vector2.zero;
                if (bBurstMovementActive
                    && m_entityFx.bHasFXData
                    && !m_entityFx.FxData.bUseFootStepSfx)
                {
                    GameplaySFXHelper.Instance.PlayOneShot(m_entityFx.FxData.BurstMovementSfx, _sourceObject: m_entityFx.FxData);
                }
            }

            // The data sheet's modifier multiplies the combined general, temporary and keyword
            // factors for speed. Acceleration and deceleration below use only the data sheet and
            // keyword factors.
            float fMovementModifier = m_entity.DataSheetInstance.fGetMovementModifier();
            float fMovementSpeedModifier = fMovementModifier * fCombinedMovementSpeedModifier;
            
            m_v3DesiredVelocity = v3CalcDesiredVelocity(fMovementSpeedModifier, m_entity.fTimeScale);
            m_v3ActualVelocity = bHasMovementBlockers ? Vector3.zero : m_v3DesiredVelocity;

            // Max Movement Speed
            float fMaxMovementSpeed = MovementPattern.fMovementSpeed * fMovementSpeedModifier * m_entity.fTimeScale; 

            // Runs before Move so CharacterMovement receives this tick's airborne height
            // correction.
            HandleAirborneVelocity();
            
            // Factor out time
            // we do not use time.deltaTime as scale for frictions (it is used in the forces in the CharacterMovement class)
            // we want to use a constant pseudo time as friction magnitude, such that it is not influenced by the framerate
            float fAccelerationSpeed = fAcceleration * m_entity.fTimeScale * m_fKeywordMovementSpeedModifier * fMovementModifier;
            // A deceleration of 0 lets the body keep coasting when input stops.
            float fDecelerationTime = bDisableDeceleration ? 0 : fDeceleration * m_entity.fTimeScale * m_fKeywordMovementSpeedModifier * fMovementModifier;
            float fFriction = bDisableFriction ? 0 : m_fCurrentFriction * m_entity.fTimeScale;

            // The speed limit is 10 while the fixed limit is on. Otherwise it is the pattern limit
            // plus the attractor force magnitude, so attractors can pull the body faster than it
            // walks.
            CharacterMovement.Move(m_v3ActualVelocity, bUseFixedMaxMovementSpeed ? 10f : fMaxMovementSpeed + v3ExternalMoveForce.magnitude, fAccelerationSpeed, fDecelerationTime, fFriction, fFriction, !bAllowVerticalMovement);
            // Tells the visuals whether the entity is moving, based on the blocker-adjusted
            // velocity.
            m_entity.SubComponent<EntityVisualComponent>().Visuals?.SetLookAtMovingState(m_v3ActualVelocity != Vector3.zero);
        }

        /// <summary>
        /// While airborne, holds the body at a set height above ground on the airborne layer mask.
        /// If ground is hit at 1.5 with a target offset of 2, the difference 0.5 is non-zero, so
        /// the height is smoothed towards hit.y + 2. No hit, or an exact match, resets the
        /// correction to 0.
        /// </summary>
        private void HandleAirborneVelocity()
        {
            if (m_bAirborne)
            {
                // Find the ground by raycasting down from entity's position until a ground detection layermask object is found.
                float fAirborneOffset = m_bAirborne
                    ? m_entity.EntityConstants.fAirborneGroundOffset
                    : m_entity.EntityConstants.fTelekinesisGroundOffset;

                bool bIsGrounded = m_characterMovement.GroundDetection.FindGround(Vector3.down, out RaycastHit hit, m_entity.EntityConstants.AirborneGroundLayerMask, float.PositiveInfinity, 0.05f);

                // Get the offset to hold to the airborne offset.
                float fGroundDistance = bIsGrounded ? fAirborneOffset - hit.distance : 0;

                if (fGroundDistance != 0)
                {
                    Vector3 vehiclePosition = m_characterMovement.cachedRigidbody.transform.position;

                    if (m_bAirborne)
                    {
                        // If the ground is too high or too low, lerp their height.
                        float newYPosition = Mathf.SmoothDamp(
                            vehiclePosition.y,
                            hit.point.y + fAirborneOffset,
                            ref m_fAirborneOffsetLerpSpeed,
                            m_entity.EntityConstants.fAirborneSmoothTime, Mathf.Infinity, Time.fixedDeltaTime);

                        m_fAirborneYOffset = newYPosition - vehiclePosition.y;

                        // A disabled component runs no Move, so the correction is applied to the
                        // rigidbody directly here.
                        if (!enabled)
                        {
                            m_characterMovement.cachedRigidbody.MovePosition(vehiclePosition + (Vector3.up * m_fAirborneYOffset));
                        }
                    }
                }
                else
                {
                    m_fAirborneOffsetLerpSpeed = 0f;
                    m_fAirborneYOffset = 0f;
                }
            }
            else
            {
                m_fAirborneOffsetLerpSpeed = 0f;
                m_fAirborneYOffset = 0f;
            }

            m_characterMovement.m_fAirborneYOffset = m_fAirborneYOffset;
        }

        public void AddExternalAttractor(Transform _tAttractor, float _fAttractionForce)
        {
            m_liAttractorTransforms.Add((_tAttractor, _fAttractionForce));
        }

        public void RemoveExternalAttractor(Transform _tAttractor, float _fAttractionForce)
        {
            m_liAttractorTransforms.Remove((_tAttractor, _fAttractionForce));
        }

        /// <summary>
        /// Sums the horizontal pulls towards each attractor, weighted by the force multiplier at
        /// the attractor's position in the list. Attractors past the end of the multiplier list
        /// reuse its last entry. An attractor at the same x/z adds nothing.
        /// </summary>
        private void CalculateExternalForce()
        {
            m_v3ExternalMoveForce = Vector3.zero;
            float fForceMultiplier = 1f;
            for (int i = 0; i < m_liAttractorTransforms.Count; i++)
            {
                Vector3 v3DistanceVector = m_liAttractorTransforms[i].tTransform.position - transform.position;
                v3DistanceVector.y = 0f;

                fForceMultiplier = m_physicsConstants.liExternalForceMultiplier[Mathf.Clamp(i, 0, m_physicsConstants.liExternalForceMultiplier.Count-1)];

                if (fForceMultiplier != 0f)
                {
                    m_v3ExternalMoveForce += v3DistanceVector.normalized * m_liAttractorTransforms[i].fAttractionForce * fForceMultiplier;
                }
            }
            // Caps the summed force. For example, with multipliers [1, 0.5] and three aligned
            // attractors of force 10, the sum is 10 + 5 + 5 = 20, which is cut down to
            // fMaxExternalForce if that is lower.
            m_v3ExternalMoveForce = m_v3ExternalMoveForce.normalized * 
                Mathf.Min(m_v3ExternalMoveForce.magnitude, m_physicsConstants.fMaxExternalForce);
        }

        /// <summary>
        /// Picks the desired velocity. Burst patterns give zero during cooldown. Burst patterns
        /// with target points snap to a target direction at full speed. Otherwise the world input
        /// is normalized to full speed when clamping is on, or scaled by its magnitude, so half
        /// stick gives half speed.
        /// </summary>
        private Vector3 v3CalcDesiredVelocity(float _fMovementSpeedModifier, float _fTimeScale)
        {
            // calculate desired velocity
            float fMaxMovementSpeed = MovementPattern.fMovementSpeed * _fMovementSpeedModifier * _fTimeScale;
            if (MovementPattern.bBurstMovement && m_bBurstMovementCooldown)
            {
                return Vector3.zero;
            }
            else if (MovementPattern.bBurstMovement && MovementPattern.bUseTargetPoints)
            {
                return GetBurstDirection(m_v3WorldMovementInput) * fMaxMovementSpeed;
            }
            else
            {
                if (RewiredControllerManager.InputConstants.bUseClampedMovementSpeed)
                {
                    return m_v3WorldMovementInput.normalized * fMaxMovementSpeed;
                }
                else
                {
                    return m_v3WorldMovementInput * fMaxMovementSpeed;
                }
            }
        }

        /// <summary>
        /// Strafe input is the world input seen from the entity's own axes, used by the animator
        /// while facing a look target.
        /// </summary>
        private void CalculateStrafeInput()
        {
            if (m_bRotateTowardsLookAtTarget)
            {
                Vector3 v3StrafeInput = transform.InverseTransformDirection(m_v3WorldMovementInput);
                m_v2StrafeMovementInput.Set(v3StrafeInput.x, v3StrafeInput.z);
            }
            else
            {
                m_v2StrafeMovementInput = Vector2.zero;
            }
        }

        /// <summary>
        /// Snaps a move direction to one of iBurstTargetPoints evenly spaced yaw directions,
        /// rotated by iBurstRadOffset. With 8 points (45 degrees each) and an offset of 0, input
        /// pointing right gives 90, shifted to 112.5, interval 2, so the result is 90 (right).
        /// Input 30 degrees left of forward gives -7.5, then 352.5, interval 7, so the result is
        /// 315.
        /// </summary>
        private Vector3 GetBurstDirection(Vector3 _v3MoveDirection)
        {
            if (_v3MoveDirection == Vector3.zero)
            {
                return Vector3.zero;
            }

            // Find Movement Direction Vector2 and calculate the Angle of it
            float fAngle = -Vector2.SignedAngle(Vector2.up,
                new Vector2(_v3MoveDirection.x, _v3MoveDirection.z));
            // Angle difference between two burst angles -> in most cases this equals 45 degrees.
            float fBurstAngleOffset = 360f / MovementPattern.iBurstTargetPoints;
            // Shift the angle such that it corresponds to the intervals with half of the offset before and half after
            // e.g. the middle of the first interval after shifting corresponds to the middle of the burst movement directions
            // Reason for doing this: this makes the deadzone of the controller have a similar effect
            // since it is somewhat centered around the middle angle of an interval
            float fAngleShiftedMinusHalfOffset = fAngle + fBurstAngleOffset / 2;
            // Determine absolute angle
            float fAbsoluteAngle = Mathf.Abs(fAngleShiftedMinusHalfOffset);
            // Calculate angle difference to 360. If the original angle was negative, the actual burst angle
            // is 360 - ang
            float fAbsoluteAngleDifferenceTo360 = fAbsoluteAngle;
            // Negative shifted angles are wrapped into 0..360 so the interval index is never
            // negative.
            if (fAngleShiftedMinusHalfOffset < 0)
            {
                fAbsoluteAngleDifferenceTo360 = 360 - fAbsoluteAngle;
            }
            // Calculate how many intervals of burst offset fit into the angle.
            // Indicates which burst offset the angle belongs to.
            int iOffsetNum = (int)(fAbsoluteAngleDifferenceTo360 / fBurstAngleOffset);
            // Get the actual angle the movement dir will be divided into.
            float fClampedAngle = MovementPattern.iBurstRadOffset + iOffsetNum * fBurstAngleOffset;
            // Calculate normalized burst direction
            _v3MoveDirection = (Quaternion.Euler(0f, fClampedAngle, 0f) * Vector3.forward);
            return _v3MoveDirection.normalized;
        }

        /// <summary>
        /// Drops the temporary speed factor to 0 and ramps it back to 1 over the duration. A second
        /// call during a ramp restarts the ramp from 0 at the new rate without starting another
        /// coroutine. The optional layers flag also disables friction and deceleration and allows
        /// vertical movement until the ramp ends.
        /// </summary>
        public void SetTemporaryMovementModifier(float _fDuration, bool _bEnableTemporaryCollisionEffectsLayers)
        {
            if (_bEnableTemporaryCollisionEffectsLayers)
            {
                m_bTemporaryCollisionEffectsLayersActive = true;
                bDisableFriction = true;
                bDisableDeceleration = true;
                bAllowVerticalMovement = true;
            }

            // entity would get very slow if we used the modifier directly.
            m_fSpeedModifierPerSecond = 1f / _fDuration;
            // Set the initial value of the movement modifier.
            m_fTemporaryMovementSpeedModifier = 0f;

            // If the lerping is already in progress, the modifier has been reset.
            // Else start the lerping coroutine.
            if (!m_bLerpingMovementSpeedModifier)
            {
                m_bLerpingMovementSpeedModifier = true;
                StartCoroutine(coroIncreaseModifierOverDuration(_bEnableTemporaryCollisionEffectsLayers));
            }
        }

        /// <summary>
        /// Raises the factor by rate * deltaTime * entity time scale each frame. With a duration of
        /// 0 the rate is infinite, so the loop ends after one frame.
        /// </summary>
        private IEnumerator coroIncreaseModifierOverDuration(bool _bEnableTemporaryCollisionEffectsLayers)
        {
            while (m_fTemporaryMovementSpeedModifier < 1f)
            { 
                // Lerp it back to normal speed
                // -> If amount of seconds is 2 seconds we increase it over 0.5s.
                // Solve the division by moving out DeltaTime.
                m_fTemporaryMovementSpeedModifier += m_fSpeedModifierPerSecond * Time.deltaTime * m_entity.fTimeScale;
                yield return null;
            }

            m_bLerpingMovementSpeedModifier = false;
            // has already been set to speed factor 0 so we should reset it here!
            m_fTemporaryMovementSpeedModifier = 1f;

            // skip this step if this method has been called to reset the speed after some seconds in case collision effect layers were updated
            if (_bEnableTemporaryCollisionEffectsLayers || m_bTemporaryCollisionEffectsLayersActive)
            {
                m_bTemporaryCollisionEffectsLayersActive = false;
                bDisableFriction = false;
                bDisableDeceleration = false;
                bAllowVerticalMovement = false;
            }
        }

        /// <summary>
        /// Clears only the actual velocity. The next physics tick recomputes it from input unless a
        /// blocker is registered.
        /// </summary>
        public void ResetMovementDirection()
        {
            m_v3ActualVelocity = Vector3.zero;
        }

        /// <summary>
        /// Custom values are stored individually. Other types are reference counted, and only their
        /// first addition is evaluated. The new value takes over only when it is lower than the
        /// current one: starting at 1, Slowed 0.5 wins, and a later Stationary 0 wins again.
        /// </summary>
        public void AddMovementModifier(MovementModifier _eMovementModifier, float _fCustomModifier = 1f)
        {
            if (_eMovementModifier == MovementModifier.Custom)
            {
                m_liCustomMovementModifiers.Add(_fCustomModifier);
                OnMovementModifierAdded(_fCustomModifier, MovementModifier.Custom);
            }
            else
            {
                int iModifierType = (int)_eMovementModifier;
                m_arActiveMovementModifiers[iModifierType]++;
                if (m_arActiveMovementModifiers[iModifierType] == 1)
                {
                    float fNewModifier = m_entity.EntityConstants.fGetMovementModifier(_eMovementModifier);
                    OnMovementModifierAdded(fNewModifier, _eMovementModifier);
                }
            }
        }

        private void OnMovementModifierAdded(float _fNewModifier, MovementModifier _eType)
        {
            // Strictly lower only, so an equal value leaves the active type unchanged.
            if (_fNewModifier < m_fGeneralMovementSpeedModifier)
            {
                SetActiveMovementModifier(_fNewModifier, _eType);
            }
        }

        /// <summary>
        /// A Custom removal re-evaluates only when Custom is active and the removed value does not
        /// exceed the current one. Other types re-evaluate when their count reaches zero while they
        /// are the active type.
        /// </summary>
        public void RemoveMovementModifier(MovementModifier _eMovementModifier, float _fCustomModifier = 1f)
        {
            if (_eMovementModifier == MovementModifier.Custom)
            {
                if (m_liCustomMovementModifiers.Remove(_fCustomModifier))
                {
                    if (m_eActiveMovementModifier == MovementModifier.Custom && _fCustomModifier <= m_fGeneralMovementSpeedModifier)
                    {
                        OnActiveMovementModifierRemoved((int)MovementModifier.Custom);
                    }
                }
            }
            else
            {
                int iModifierType = (int)_eMovementModifier;
                m_arActiveMovementModifiers[iModifierType]--;
                if (m_arActiveMovementModifiers[iModifierType] == 0)
                {
                    if (m_eActiveMovementModifier == _eMovementModifier)
                    {
                        OnActiveMovementModifierRemoved(iModifierType);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the next lowest value among counted types with enum index below the removed one,
        /// down to index 1 so Unchanged is skipped, and among all custom values. Removing Custom
        /// (3) scans Stationary and Slowed. With nothing found, it falls back to 1 and Unchanged.
        /// </summary>
        private void OnActiveMovementModifierRemoved(int _iModifierType)
        {
            // search for next modifier
            float fNewBestModifier = float.PositiveInfinity;
            MovementModifier eNextModifierType = m_eActiveMovementModifier;

            for (int i = _iModifierType - 1; i >= 1; i--)
            {
                if (m_arActiveMovementModifiers[i] > 0)
                {
                    float fPossibleBestModifier = m_entity.EntityConstants.fGetMovementModifier((MovementModifier)i);
                    if (fPossibleBestModifier < fNewBestModifier)
                    {
                        fNewBestModifier = fPossibleBestModifier;
                        eNextModifierType = (MovementModifier)i;
                    }
                }
            }

            for (int i=0; i < m_liCustomMovementModifiers.Count; i++)
            {
                if (m_liCustomMovementModifiers[i] < fNewBestModifier)
                {
                    fNewBestModifier = m_liCustomMovementModifiers[i];
                    eNextModifierType = MovementModifier.Custom;
                }
            }

            // reset movement speed modifier to default
            if (fNewBestModifier != float.PositiveInfinity)
            {
                SetActiveMovementModifier(fNewBestModifier, eNextModifierType);
            }
            else
            {
                SetActiveMovementModifier(1f, MovementModifier.Unchanged);
            }
        }

        /// <summary>
        /// Besides storing the value, it updates two animator flags: slowed when below 1, and able
        /// to move while casting when above 0.
        /// </summary>
        private void SetActiveMovementModifier(float _fModifier, MovementModifier _eType)
        {
            m_fGeneralMovementSpeedModifier = _fModifier;
            m_eActiveMovementModifier = _eType;
            m_entityAnimation.SetBool(EntityAnimatorParameters.s_iSlowedByAbilityUsageAnimParam, m_fGeneralMovementSpeedModifier < 1f);
            m_entityAnimation.SetBool(EntityAnimatorParameters.s_iCanMoveWhileCastingAnimParam, m_fGeneralMovementSpeedModifier > 0f);
        }

        public void ModifySlowedState(bool _bAdd, object _slowedSource)
        {
            if (_bAdd)
            {
                m_hashSlowedSources.Add(_slowedSource);
            }
            else
            {
                m_hashSlowedSources.Remove(_slowedSource);
            }
            // Slowed stays active while any source remains, and the keyword factor is recomputed
            // on every change.
            m_bIsSlowed = m_hashSlowedSources.Count > 0;
            OnKeywordMovementMultiplierChanged();
        }

        /// <summary>
        /// Makes the entity move faster.
        /// </summary>
        /// <param name="_bAdd">if <see langword="true"/>, the source will be added, making the entity move faster</param>
        /// <param name="_swiftSource">the source granting the swift keyword</param>
        public void ModifySwiftState(bool _bAdd, object _swiftSource)
        {
            if (_bAdd)
            {
                m_hashSwiftSources.Add(_swiftSource);
            }
            else
            {
                m_hashSwiftSources.Remove(_swiftSource);
            }
            m_bIsSwift = m_hashSwiftSources.Count > 0;
            OnKeywordMovementMultiplierChanged();
        }

        private void OnKeywordMovementMultiplierChanged()
        {
            m_fKeywordMovementSpeedModifier = fGetKeywordMultiplier();
        }

        private float fGetKeywordMultiplier()
        {
            // Swift and slowed cancel each other out to a factor of 1.
            if (m_bIsSwift && m_bIsSlowed)
            {
                return 1f;
            }
            else if (m_bIsSwift)
            {
                return GameConstants.GameConstants.Instance.EntityConstants.fSwiftKeywordMovementModifier;
            }
            else if (m_bIsSlowed)
            {
                return GameConstants.GameConstants.Instance.EntityConstants.fSlowedKeywordMovementModifier;
            }

            return 1f;
        }

        /// <summary>
        /// Feeds the animator the move speed (velocity magnitude times time scale), the signed and
        /// absolute yaw angle to the look direction, and world and local movement inputs. World
        /// inputs are multiplied by the move speed.
        /// </summary>
        private void UpdateAnimatorValues()
        {
            float fMoveSpeed = m_characterMovement.velocity.magnitude;
            fMoveSpeed *= m_entity.fTimeScale;
            // Present speed for when the character is walking or running!
            m_entityAnimation.SetFloat(EntityAnimatorParameters.s_iMoveSpeedAnimParam, fMoveSpeed);


            // Calculate look angle and update animation
            m_fLookDirectionAngle = Vector3.SignedAngle(transform.forward, m_v3LookAtDirection, Vector3.up);
            m_fLookDirectionAngleAbs = Mathf.Abs(m_fLookDirectionAngle);
            m_entityAnimation.SetFloat(EntityAnimatorParameters.s_iLookDirectionAngleAnimParam, m_fLookDirectionAngle);
            m_entityAnimation.SetFloat(EntityAnimatorParameters.s_iLookDirectionAngleAbsAnimParam, m_fLookDirectionAngleAbs);

            bool bRawInputs = RewiredControllerManager.InputConstants.bUseClampedMovementSpeed;
                
            // Update movement input values as of world space directions (NOTICE: values are improved raw input values!)
            Vector3 v3WorldMovementInputRaw = bRawInputs ? m_v3WorldMovementInput.normalized : m_v3WorldMovementInput;
            m_entityAnimation.SetFloat(EntityAnimatorParameters.s_iWorldMoveInputHorizontalAnimParam, v3WorldMovementInputRaw.x * fMoveSpeed);
            m_entityAnimation.SetFloat(EntityAnimatorParameters.s_iWorldMoveInputVerticalAnimParam, v3WorldMovementInputRaw.z * fMoveSpeed);

            // Update movement input values as of entity's local space
            Vector2 v2SteafingInput = bRawInputs ? m_v2StrafeMovementInput.normalized : m_v2StrafeMovementInput;
            
            // Give input to players directly (this is a hotfix for small idle animation bug)
            if (m_entity.bIsPlayerEntityOrControlledByPlayer)
            {
                // Player-controlled entities get the strafe input directly, or zero when not
                // moving. Other entities approach it at m_fLerpMoveInputAnimatorParamSpeed per
                // second, for example 5 * 0.02 = 0.1 per frame.
                m_v2LocalMoveInputAnimatorParamsRaw = fMoveSpeed > 0
                        ? v2SteafingInput
                        : Vector2.zero;
            }
            else
            {
                m_v2LocalMoveInputAnimatorParamsRaw = Vector2.MoveTowards(
                    m_v2LocalMoveInputAnimatorParamsRaw,
                    v2SteafingInput,
                    m_fLerpMoveInputAnimatorParamSpeed * Time.deltaTime);
            }
            
            m_entityAnimation.SetFloat(EntityAnimatorParameters.s_iLocalMoveInputHorizontalRawAnimParam, m_v2LocalMoveInputAnimatorParamsRaw.x);
            m_entityAnimation.SetFloat(EntityAnimatorParameters.s_iLocalMoveInputVerticalRawAnimParam, m_v2LocalMoveInputAnimatorParamsRaw.y);
           
            m_entityAnimation.SetFloat(EntityAnimatorParameters.s_iLocalMoveInputHorizontalAnimParam, m_v2LocalMoveInputAnimatorParamsRaw.x * fMoveSpeed);
            m_entityAnimation.SetFloat(EntityAnimatorParameters.s_iLocalMoveInputVerticalAnimParam, m_v2LocalMoveInputAnimatorParamsRaw.y * fMoveSpeed);
        }

        /// <summary>
        /// Static entities ignore forces. Others scale the force by their weight multiplier, so a
        /// multiplier of 0.5 halves a push.
        /// </summary>
        public void ApplyForce(Vector3 _v3Force, ForceMode _eForceMode)
        {
            if (m_entity.DataSheetInstance.bIsStaticEntity)
            {
                return;
            }

            // scale the force based on the entity's weight
            // this weight is referenced, e.g. when calculating the force of a push back effect
            _v3Force *= m_entity.DataSheetInstance.Weight.fPhysicsEffectForceMultiplier;
            // apply the force
            CharacterMovement.ApplyForce(_v3Force, _eForceMode);
        }

        /// <summary>
        /// Torque follows the same static check and weight scaling as ApplyForce.
        /// </summary>
        public void AddTorque(Vector3 _v3Torque, ForceMode _eForceMode)
        {
            if (m_entity.DataSheetInstance.bIsStaticEntity)
            {
                return;
            }
            
            // scale the force based on the entity's weight
            // this weight is referenced, e.g. when calculating the force of a push back effect
            _v3Torque *= m_entity.DataSheetInstance.Weight.fPhysicsEffectForceMultiplier;
            // apply the force
            CharacterMovement.AddTorque(_v3Torque, _eForceMode);
        }
        
        /// <summary>
        /// Stops the body, then moves it to the nearest node position of pathfinding graph 0,
        /// pushed further horizontally by the respawn offset in the direction from the entity to
        /// that point. If the entity is directly above the point, that direction is zero and no
        /// offset is added.
        /// </summary>
        public void ResetToClosestGroundedPosition()
        {
            // Stop entity movement
            CharacterMovement.ResetRigidbodyVelocity();

            // Find the closest ground position and move the entity there
            Vector3 position = AstarPath.active.GetNearest(m_entity.transform.position,
                new NNConstraint { graphMask = GraphMask.FromGraphIndex(0) }).position;
            Vector3 direction = position - m_entity.transform.position;
            direction.y = 0;
            m_entity.transform.position = position + direction.normalized * entityConstants.fKillZoneRespawnOffset;
        }

        #region Debug

        /// <summary>
        /// Draws one sphere at each burst target direction, placed at the pattern's burst distance
        /// for the current data sheet movement modifier.
        /// </summary>
        private void OnDrawGizmos()
        {
            if(m_entity != null && MovementPattern != null
                && MovementPattern != null && MovementPattern.bBurstMovement && MovementPattern.iBurstTargetPoints > 0)
            {
                float fBurstAngleOffset = 360f / MovementPattern.iBurstTargetPoints;
                for (int i=0; i< MovementPattern.iBurstTargetPoints; i++)
                {
                    float angle = i * fBurstAngleOffset + MovementPattern.iBurstRadOffset;
                    float fMoveSpeedModifier = m_entity.DataSheetInstance.fGetMovementModifier();
                    Vector3 pos = Quaternion.Euler(0, angle, 0) * Vector3.forward * 
                        MovementPattern.fGetBurstMovementDistance(fMoveSpeedModifier);
                    Gizmos.DrawWireSphere(transform.position + pos, 0.5f);
                }
            }
        }

        #endregion Debug
    }    
}
