/*
 * Holds agent movement ranges and a task tick rate as a Unity asset created from the
 * GameConstants/Agent menu. Every value is set in the inspector and exposed through a read-only
 * property. For each of four modes (undefined, following, orbiting and avoiding) it stores a close
 * range, a middle range and a far range. Nothing here orders, validates or clamps these values, so
 * a close range larger than a far range is passed through unchanged.
 */
using UnityEngine;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = "AgentConstants", menuName = "GameConstants/Agent")]
    public class AgentConstants : ScriptableObject
    {
        [SerializeField] private float m_fTaskTickRateInSec;

        [SerializeField] private float m_fRandomTargetingRange;

        [SerializeField] private float m_fUndefinedCloseRange;
        /// <summary>
        /// The undefined mode's middle range is a Vector2 holding two numbers, unlike the single
        /// float used by the other modes. This asset neither defines which component is which nor
        /// requires x to be smaller than y.
        /// </summary>
        [SerializeField] private Vector2 m_v2UndefinedRange;
        [SerializeField] private float m_fUndefinedFarRange;

        [SerializeField] private float m_fFollowingCloseRange;
        [SerializeField] private float m_fFollowingRange;
        [SerializeField] private float m_fFollowingFarRange;

        [SerializeField] private float m_fOrbitingCloseRange;
        [SerializeField] private float m_fOrbitingRange;
        [SerializeField] private float m_fOrbitingFarRange;

        [SerializeField] private float m_fAvoidingCloseRange;
        [SerializeField] private float m_fAvoidingRange;
        [SerializeField] private float m_fAvoidingFarRange;

        /// <summary>
        /// This property returns the field that stores the value in seconds, so callers should
        /// treat fTaskTickRate as an interval in seconds.
        /// </summary>
        public float fTaskTickRate { get { return m_fTaskTickRateInSec; } }

        public float fRandomTargetingRange { get { return m_fRandomTargetingRange; } }

        public float fUndefinedCloseRange { get { return m_fUndefinedCloseRange; } }
        public Vector2 v2UndefinedRange { get { return m_v2UndefinedRange; } }
        public float fUndefinedFarRange { get { return m_fUndefinedFarRange; } }

        public float fFollowingCloseRange { get { return m_fFollowingCloseRange; } }
        public float fFollowingRange { get { return m_fFollowingRange; } }
        public float fFollowingFarRange { get { return m_fFollowingFarRange; } }

        public float fOrbitingCloseRange { get { return m_fOrbitingCloseRange; } }
        public float fOrbitingRange { get { return m_fOrbitingRange; } }
        public float fOrbitingFarRange { get { return m_fOrbitingFarRange; } }

        public float fAvoidingCloseRange { get { return m_fAvoidingCloseRange; } }
        public float fAvoidingRange { get { return m_fAvoidingRange; } }
        public float fAvoidingFarRange { get { return m_fAvoidingFarRange; } }
    }
}
