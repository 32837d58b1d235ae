/*
 * Moves the target entity toward the ability area's position while the effect is active, and lets
 * the owner's look input spin it about the vertical axis. Activate caches the target's rigidbody
 * and changes the character controller, gravity, rotation constraints and animator flag;
 * Deactivate undoes each of those changes. OnUpdate turns look input into an angular velocity.
 * OnFixedUpdate then drives the rigidbody's velocity and rotation from that shared state. Static
 * targets and targets without a Rigidbody are skipped in every phase.
 */
using ELLEDEX.AbilityArea;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;
using static ELLEDEX.Entities.SubComponents.EntityCollisionHandler;
using static ELLEDEX.Entities.SubComponents.EntityCharacterController;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Keywords;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
    public class TelekinesisEffectData : EntitySpecialEffectData
    {
        /// <summary>
        /// Smooth time and max speed passed to Vector3.SmoothDamp in OnFixedUpdate.
        /// </summary>
        [SerializeField]
        private float m_fSmoothTime = 0.05f;
        [SerializeField]
        private float m_fMaxSpeed = 0.05f;
        /// <summary>
        /// Added to the target-to-cursor height difference in Activate to form the ability area's
        /// vertical offset.
        /// </summary>
        [SerializeField]
        private float m_fVerticalLift = 0.1f;


        /// <summary>
        /// Max rotation speed divided by this acceleration is the ramp-up time. The defaults 180 /
        /// 20 give 9 seconds for the speed curve to run from 0 to 1.
        /// </summary>
        [SerializeField][Min(0f)]
        private float m_fRotationAcceleration = 20f;
        /// <summary>
        /// Degrees per second of spin removed per second once rotation input stops. With the
        /// default 90, a spin of 180°/s comes to rest in 2 seconds.
        /// </summary>
        [SerializeField][Min(0f)]
        private float m_fRotationDecceleration = 90f;
        [SerializeField][Min(0f)]
        private float m_fMaxRotationSpeed = 180f;
        /// <summary>
        /// Maps ramp progress to a fraction of max speed; the default linear curve returns the
        /// progress unchanged.
        /// </summary>
        [SerializeField]
        private AnimationCurve m_rotationSpeedCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        [SerializeField][Min(0f)][Tooltip("The amount of Input Delta * Time.deltaTime needed to start rotating the object.")]
        private float m_fRotationInputDeltaThreshold = 0.01f;
        [SerializeField][Min(0f)][Tooltip("The time the Input Delta needs to be above the given threshold until the rotation starts.")]
        private float m_fRotationInputTimeThreshold = 0.25f;
        [SerializeField][Min(0f)][Tooltip("The time the Input Delta needs to be 0 until the rotation stops.")]
        private float m_fStopRotationNoInputTime = 0.25f;
        [SerializeField][Min(0f)][Tooltip("The timespan the target move speed is reduced over when rotating.")]
        private float m_fRotationMoveSpeedReductionTime = 0.25f;


        public float fSmoothTime => m_fSmoothTime;
        public float fMaxSpeed => m_fMaxSpeed;
        public float fVerticalLift => m_fVerticalLift;

        public float fRotationAcceleration => m_fRotationAcceleration;
        public float fRotationDecceleration => m_fRotationDecceleration;
        public float fMaxRotationSpeed => m_fMaxRotationSpeed;
        public AnimationCurve RotationSpeedCurve => m_rotationSpeedCurve;
        public float fRotationInputDeltaThreshold => m_fRotationInputDeltaThreshold;
        public float fRotationInputTimeThreshold => m_fRotationInputTimeThreshold;
        public float fStopRotationNoInputTime => m_fStopRotationNoInputTime;
        public float fRotationMoveSpeedReductionTime => m_fRotationMoveSpeedReductionTime;

        public override EntityEffectImplementationBase CreateInstance( EntityEffectImplementationData _effectImplementationData )
        {
            return new TelekinesisEffectImplementation(this, _effectImplementationData);
        }
    }

    public class TelekinesisEffectImplementation : EntitySpecialEffectImplementation, IGravityBlocker
    {
        private const RigidbodyConstraints c_eRigidbodyConstraints = RigidbodyConstraints.FreezeRotationY;
        
        private TelekinesisEffectData m_telekinesisEffectData;
        private EntityEffectImplementationData m_effectImplementationData;
        
        private PlayerEntityController m_playerEntityController;
        private EntityCharacterController m_targetCharacterController;
        private Rigidbody m_targetRigidbody;
        private EntityInputHandler m_inputHandler;
        
        /// <summary>
        /// Velocity state that SmoothDamp reads and writes through ref, carried from one fixed step
        /// to the next.
        /// </summary>
        private Vector3 m_v3Velocity = Vector3.zero;
        private float m_fVerticalOffsetToCursor;
        private static readonly int s_iHasTelekinesisAnimParam = Animator.StringToHash("bHasTelekinesis");


        /// <summary>
        /// Signed angle in degrees between this frame's look input and the previous frame's.
        /// </summary>
        private float m_fAngleInputDelta;
        private float m_fAngleInputDeltaTime;

        private float m_fAngularVelocity;
        private Vector2 m_v2LastRotationInput;

        /// <summary>
        /// Time spent with enough rotation input. It resets only after fStopRotationNoInputTime of
        /// continuous low input, measured by m_fNoInputDeltaTime.
        /// </summary>
        private float m_fInputDeltaTime;
        private float m_fNoInputDeltaTime;
        /// <summary>
        /// Positive while rotating; OnFixedUpdate uses it to fade out the movement velocity.
        /// </summary>
        private float m_fTimeSinceRotationStart;
        private bool m_bRotating;
        
        public TelekinesisEffectImplementation(TelekinesisEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : 
            base( _effectData, _effectImplementationData )
        {
            m_telekinesisEffectData = _effectData;
            m_effectImplementationData = _effectImplementationData;
            m_bHandleTicks = false;
            
            // Null when the owner is not player controlled; OnUpdate then skips moving the cursor
            // when rotation starts.
            m_playerEntityController = _effectImplementationData.m_applicationData.EntityOwner.EntityController as PlayerEntityController;
        }

        protected override void Activate(float _fTickRate = 0)
        {
            if (EntityTarget == null || EntityTarget.bHasKeyword<StaticKeyword>())
                return;

            // The rigidbody is looked up once and reused on later activations; without one, the
            // effect does nothing.
            if (m_targetRigidbody == null)
            {
                m_targetRigidbody = EntityTarget.gameObject.GetComponent<Rigidbody>();
            }

            if (m_targetRigidbody == null)
            {
                return;
            }

            m_inputHandler = EntityOwner.SubComponent<EntityInputHandler>();

            // Height difference between the target's visual centre and the owner's cursor, plus
            // the lift. For example, a centre at y 1.2, a cursor at y 0.2 and lift 0.1 give 1.1.
            // The result is handed to the ability area's movement as its target vertical offset.
            m_fVerticalOffsetToCursor = m_telekinesisEffectData.fVerticalLift + Mathf.Abs(EntityTarget.tVisualCenterAnchor.position.y - EntityOwner.EntityCursor.transform.position.y);
            m_effectImplementationData.m_applicationData.AbilityArea.GetComponent<AbilityAreaMovement>().m_fMoveTargetVerticalOffset = m_fVerticalOffsetToCursor;
            
            // The stored controller reference is what Deactivate checks to undo these four
            // changes.
            if (EntityTarget.bTryGetSubComponent(out EntityCharacterController targetCharacterController ))
            {
                m_targetCharacterController = targetCharacterController;
                m_targetCharacterController.IAddInputBlocker(EntityOwner);
                m_targetCharacterController.DisableDecelerationUsage(true);
                m_targetCharacterController.DisableFrictionUsage( true );
                m_targetCharacterController.EnableFixedMaxMovementSpeed(true);
            }

            if (EntityTarget.bTryGetSubComponent(out EntityCollisionHandler subComponent ))
            {
                subComponent.AddGravityBlocker(this);
            }
            
            EntityTarget.AddRigidbodyConstraints(c_eRigidbodyConstraints);

            if (EntityTarget.bTryGetSubComponent(out EntityAnimation entityAnimation))
            {
                entityAnimation.SetBool(s_iHasTelekinesisAnimParam, true);
            }
        }

        protected override void OnUpdate(float _fDeltaTime, float _fTimeSinceApplied)
        {
            if (EntityTarget == null || EntityTarget.bHasKeyword<StaticKeyword>() || m_targetRigidbody == null)
                return;
            
            // Zero look input gives no angle. Otherwise the sign follows SignedAngle from the
            // current input to the previous one, so input turning counterclockwise yields a
            // negative angle.
            m_fAngleInputDelta = m_inputHandler.v2LookDirectionInput.sqrMagnitude > 0f ? Vector2.SignedAngle(m_inputHandler.v2LookDirectionInput, m_v2LastRotationInput) : 0f;
            // The angle is weighted by frame time. For example, 2° in a 0.016 s frame gives 0.032,
            // which is above the default 0.01 threshold.
            m_fAngleInputDeltaTime = Mathf.Abs(m_fAngleInputDelta) * _fDeltaTime;

            if( m_fAngleInputDeltaTime >= m_telekinesisEffectData.fRotationInputDeltaThreshold )
            {
                m_fInputDeltaTime += _fDeltaTime;
                m_fNoInputDeltaTime = 0f;
            }
            else
            {
                m_fNoInputDeltaTime += _fDeltaTime;
                // Pauses shorter than fStopRotationNoInputTime keep the accumulated input time, so
                // brief gaps do not restart the start delay.
                if( m_fNoInputDeltaTime >= m_telekinesisEffectData.fStopRotationNoInputTime )
                {
                    m_fInputDeltaTime = 0f;
                }
            }
            
            if( m_fInputDeltaTime >= m_telekinesisEffectData.fRotationInputTimeThreshold )
            {
                // Ramp progress is the time past the start threshold divided by the ramp-up time.
                // For example, 0.5 s of input with a 0.25 s threshold and the default 9 s ramp
                // gives 0.25 / 9 ≈ 0.028.
                float relativeRotationEvaluationTimespan = (m_fInputDeltaTime - m_telekinesisEffectData.fRotationInputTimeThreshold) / (m_telekinesisEffectData.fMaxRotationSpeed / m_telekinesisEffectData.fRotationAcceleration);
                // Mathf.Lerp clamps the curve value to 0..1, so the spin never exceeds
                // fMaxRotationSpeed. Direction comes from this frame's angle, and Mathf.Sign
                // returns 1 for an angle of 0.
                m_fAngularVelocity = Mathf.Lerp(0f, Mathf.Sign(m_fAngleInputDelta) * m_telekinesisEffectData.fMaxRotationSpeed, m_telekinesisEffectData.RotationSpeedCurve.Evaluate(relativeRotationEvaluationTimespan));
                
                m_fTimeSinceRotationStart += _fDeltaTime;

                if( !m_bRotating )
                {
                    m_bRotating = true;
                    // Only on the frame rotation begins, and only for player-controlled owners,
                    // the cursor is moved to the target.
                    if (m_playerEntityController != null)
                        m_playerEntityController.CursorController.MoveCursorToTarget(_fDeltaTime);
                }
            }
            else
            {
                // Below the input threshold, the spin eases toward zero at the deceleration rate,
                // and the rotation timers reset.
                m_fAngularVelocity = Mathf.MoveTowards(m_fAngularVelocity, 0f, m_telekinesisEffectData.fRotationDecceleration * _fDeltaTime);
                m_fTimeSinceRotationStart = 0f;
                m_bRotating = false;
            }

            // Kept for next frame's angle comparison.
            m_v2LastRotationInput = m_inputHandler.v2LookDirectionInput;
        }

        protected override void OnFixedUpdate(float _fFixedDeltaTime, float _fTimeSinceApplied)
        {
            if (EntityTarget == null || EntityTarget.bHasKeyword<StaticKeyword>())
                return;
            
            if (m_targetRigidbody == null)
            {
                return;
            }

            Vector3 vEntityToUseCenterPosition = EntityTarget.tVisualCenterAnchor.position;
            Vector3 vTargetPosition = m_effectImplementationData.m_applicationData.AbilityArea.transform.position;

            // The returned position is discarded. Only the velocity that SmoothDamp updates
            // through ref is used, and it is assigned to the rigidbody below.
            Vector3.SmoothDamp( vEntityToUseCenterPosition , vTargetPosition, ref m_v3Velocity, m_telekinesisEffectData.fSmoothTime, m_telekinesisEffectData.fMaxSpeed );
            
            if( m_fTimeSinceRotationStart > 0f )
            {
                // Fades movement out while rotating. For example, 0.1 s into rotation with a 0.25
                // s reduction time keeps 60%, and from 0.25 s on nothing is kept. The scaled value
                // is written back into the SmoothDamp state, so the reduction compounds across
                // steps.
                m_v3Velocity *= 1f - Mathf.Clamp01(m_fTimeSinceRotationStart / m_telekinesisEffectData.fRotationMoveSpeedReductionTime);
            }
            
            m_targetRigidbody.velocity = m_v3Velocity;
            if( m_fAngularVelocity != 0f)
            {
                // Angular velocity is in degrees per second, so scaling by the fixed step gives
                // this step's yaw. For example, 180°/s over a 0.02 s step turns 3.6°.
                m_targetRigidbody.MoveRotation(m_targetRigidbody.rotation * Quaternion.Euler(0f, m_fAngularVelocity * _fFixedDeltaTime, 0f));
            }
        }

        protected override void Deactivate(EntityEffectRemovalData _effectGroupRemovalData)
        {
            if (EntityTarget == null || EntityTarget.bHasKeyword<StaticKeyword>())
                return;
            
            if (m_targetRigidbody == null)
            {
                return;
            }
            
            if (EntityTarget.bTryGetSubComponent(out EntityCollisionHandler subComponent ))
            {
                subComponent.RemoveGravityBlocker(this);
            }

            // Horizontal velocity is zeroed and vertical velocity is kept, so the target drops
            // freely once the gravity blocker is gone.
            m_targetRigidbody.velocity = new Vector3(0f, m_targetRigidbody.velocity.y, 0f);

            
            // Only a controller changed in Activate is restored.
            if (m_targetCharacterController != null)
            {
                m_targetCharacterController.IRemoveInputBlocker(EntityOwner);
                
                m_targetCharacterController.DisableDecelerationUsage(false);
                m_targetCharacterController.DisableFrictionUsage(false);
                m_targetCharacterController.EnableFixedMaxMovementSpeed(false);
            }

            EntityTarget.RemoveRigidbodyConstraints(c_eRigidbodyConstraints);
            
            if (EntityTarget.bTryGetSubComponent(out EntityAnimation entityAnimation))
            {
                entityAnimation.SetBool(s_iHasTelekinesisAnimParam, false);
            }
        }
        
        /// <summary>
        /// Drops the cached component references so the disposed instance no longer holds them.
        /// </summary>
        protected override void DisposeInternal()
        {
            m_targetCharacterController = null;
            m_targetRigidbody = null;
            m_inputHandler = null;
            m_playerEntityController = null;
        }
    }
}
