/*
 * ScriptableObject asset holding movement tuning: top speed, air control, turning speed,
 * acceleration and deceleration, mirroring or disabling of each axis, and an optional burst mode
 * with duration, cooldown and target-point settings. Read-only properties expose the values. The
 * burst getters scale them by a modifier, and the setters write straight into this instance, so
 * every object referencing the same asset sees the change.
 */
using WelroRix.Unity.OdinInspector;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ELLEDEX.Entities.EntityMovement
{

    [CreateAssetMenu(fileName = "EntityMovementPattern", menuName = "Entities/MovementPatterns/Standard")]
    public class EntityMovementPattern: ScriptableObject
    {
        /// <summary>
        /// Action base properties
        /// </summary>
        [Header("Movement")]
        [SerializeField]
        [Tooltip("Maximum movement speed (in m/s).")]
        private float m_fMovementSpeed = 0;

        /// <summary>
        /// Range only limits the inspector slider. Code and setters are not clamped.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("When not grounded, the amount of lateral movement control available to the character. 0 - no control, 1 - full control.")]
        private float m_fAirControl = 0.2f;

        [SerializeField]
        [Tooltip("Maximum turning speed (in deg/s).")]
        private float m_fAngularSpeed = 0;

        [SerializeField]
        [Tooltip("The rate of change of velocity.")]
        private float m_fAcceleration = 0;

        [SerializeField]
        [Tooltip("The rate at which the character's slows down.")]
        private float m_fDeceleration = 0;

        [SerializeField]
        private bool m_bMirrorHorizontal = false;
        [SerializeField]
        private bool m_bMirrorVertical = false;
        [SerializeField]
        private bool m_bDisableHorizontal = false;
        [SerializeField]
        private bool m_bDisableVertical = false;
        [SerializeField]
        private bool m_bUseTargetPoints = true;

        [SerializeField]
        private bool m_bBurstMovement = false;
        [SerializeField]
        private float m_fBurstMoveDuration = 0;
        [SerializeField]
        private float m_fBurstMovementCooldown = 0;
        [SerializeField]
        private int m_iBurstTargetPoints = 0; // For Ellipsoid centers.
        [SerializeField]
        [Range(0, 91)]
        private int m_iBurstRadOffset = 0;

        public float fMovementSpeed => m_fMovementSpeed;
        public float fAngularSpeed => m_fAngularSpeed;
        public float fAcceleration => m_fAcceleration;
        public float fDeceleration => m_fDeceleration;
        public float fAirControl => m_fAirControl;
        public bool bMirrorHorizontal => m_bMirrorHorizontal;
        public bool bMirrorVertical => m_bMirrorVertical;
        public bool bDisableHorizontal => m_bDisableHorizontal;
        public bool bDisableVertical => m_bDisableVertical;
        public bool bBurstMovement => m_bBurstMovement;
        public float fBurstMovementCooldown => m_fBurstMovementCooldown;
        public bool bUseTargetPoints => m_bUseTargetPoints;
        public int iBurstTargetPoints => m_iBurstTargetPoints;
        public int iBurstRadOffset => m_iBurstRadOffset;

        /// <summary>
        /// bool to check if this ability is a burst movement ability and uses target points
        /// </summary>
        private bool bUsesBurstMovementAndHasTargetPoints => m_bBurstMovement && m_bUseTargetPoints;
        public const int c_iPlayerPatternOverridePriority = 1;
        public const int c_iHastendOverridePriority = 2;
        public const int c_iImmobilizedOverridePriority = 10;

        /// <summary>
        /// Uses the speed reached after accelerating for the whole duration, capped at top speed,
        /// multiplied by the duration and the modifier. Example: speed 6, acceleration 10 and
        /// duration 0.5 give min(6, 5) × 0.5 = 2.5, or 5 with a modifier of 2.
        /// </summary>
        public float fGetBurstMovementDistance(float _fModifier = 1)
        {
            return Mathf.Min(m_fMovementSpeed, m_fAcceleration * m_fBurstMoveDuration) * m_fBurstMoveDuration * _fModifier;
        }

        public float fGetBurstMovementDuration(float _fModifier = 1)
        {
            // A larger modifier shortens the burst. Example: 0.5 with a modifier of 2 gives 0.25.
            // A modifier of 0 makes 1/0 float infinity rather than throwing.
            return m_fBurstMoveDuration * (1 / _fModifier);
        }

        public float fGetBurstMovementCooldown (float _fModifier = 1)
        {
            // Scaled like the duration: a modifier of 2 halves the cooldown, and 0 yields
            // infinity, or NaN if the cooldown is 0.
            return m_fBurstMovementCooldown *( 1 / _fModifier);
        }

        /// <summary>
        /// Like the other setters, this changes the shared asset instance, not a per-entity copy.
        /// </summary>
        public void SetBurstMovementCooldown(float _fNewCooldown)
        {
            m_fBurstMovementCooldown = _fNewCooldown;
        }

        public void SetBurstMovementDuration(float _fNewDuration)
        {
            m_fBurstMoveDuration = _fNewDuration;
        }

        public void SetMovementSpeed(float _fNewMovementSpeed)
        {
            m_fMovementSpeed = _fNewMovementSpeed;
        }
    }
}
