/*
 * Holds AI tuning values as a Unity asset created from the GameConstants/AI menu. Each private
 * serialized field is set in the inspector and read through a matching read-only property, so
 * runtime code can read these values but cannot change them. Nothing here clamps or validates
 * them, so zero or negative entries reach callers unchanged.
 */
using UnityEngine;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = "AIConstants", menuName = "GameConstants/AI")]
    public class AIConstants : ScriptableObject
    {
        [SerializeField] private int m_iDebugPenaltyThreshhold;
        [SerializeField] private Gradient m_DebugPenaltyGradient;

        [SerializeField] private float m_fTaskTickRateInSec;

        [SerializeField] private float m_fRandomTargetingRange;

        [UnityEngine.SerializeField, UnityEngine.Tooltip("Once reached, the outer movement threshhold is used for successive target reached evaluations.")]
        private float m_fInnerSuccessfulMovementThreshold = 0.1f;
        [UnityEngine.SerializeField, UnityEngine.Tooltip("The outer threshold is used, once the inner threshhold has been reached.")]
        private float m_fOuterSuccessfulMovementThreshhold = 0.25f;

        /// <summary>
        /// The cooldown default is 0, so unless it is set in the asset, an agent is not held in a
        /// new aggro state at all.
        /// </summary>
        [UnityEngine.SerializeField, UnityEngine.Tooltip("The amount an agent has to remain in a new aggro state after switching")]
        private float m_fAggroStateSwitchCooldown;

        [UnityEngine.Tooltip("The offset that is added to local avoidance trigger. The local avoidance trigger size is calculated accordings to the entity's collider.")]
        [UnityEngine.SerializeField] private float m_fLocalAvoidanceTriggerSizeOffset = 0.25f;

        public int iDebugPenaltyThreshhold { get { return m_iDebugPenaltyThreshhold; } }
        public Gradient DebugPenaltyGradient { get { return m_DebugPenaltyGradient; } }

        /// <summary>
        /// This property returns the field that stores the value in seconds, so callers should
        /// treat fTaskTickRate as an interval in seconds despite the shorter name.
        /// </summary>
        public float fTaskTickRate { get { return m_fTaskTickRateInSec; } }

        public float fRandomTargetingRange { get { return m_fRandomTargetingRange; } }

        public float fInnerSuccessfulMovementThreshhold { get { return m_fInnerSuccessfulMovementThreshold; } }
        public float fOuterSuccessfulMovementThreshhold { get { return m_fOuterSuccessfulMovementThreshhold; } }

        public float fAggroStateSwitchCooldown { get { return m_fAggroStateSwitchCooldown; } }
        public float fLocalAvoidanceTriggerSizeOffset { get { return m_fLocalAvoidanceTriggerSizeOffset; } }
    }
}
