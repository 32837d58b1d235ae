/*
 * Defines an asset, creatable from the AI menu, that holds one block of AI behaviour settings.
 * These cover the targeting setup, an optional separate movement targeting, destination search
 * ranges with priorities, a movement modifier, and which agent states it overrides and which state
 * follows. The nested data class is serializable, so the same settings can also be built in code
 * through its constructor.
 */
using UnityEngine;

namespace ELLEDEX.AI.Behaviors.Movement
{
    [CreateAssetMenu(fileName = "AIBehaviourPreset", menuName = "AI/AIBehaviourPreset")]
    public class AIBehaviourPreset : ScriptableObject
    {
        [System.Serializable]
        public class AIBehaviourPresetData
        {
            [SerializeField]
            private AITargeting m_AITargeting = new AITargeting();
            [SerializeField]
            private bool m_bDisableLocalAvoidance = false;
            [SerializeField]
            private bool m_bUseSeperateMovementTarget = false;
            [SerializeField]
            private AITargeting m_movementTargeting = new AITargeting();
            [SerializeField]
            private float m_fDestinationCheckCooldown;
            /// <summary>
            /// Range only limits the inspector slider to 0–10; values set through the constructor
            /// are not clamped.
            /// </summary>
            [Range(0, 10), SerializeField]
            private float m_fMovementModifier = 1.0f;


            //Destination search
            public enum DestinationPriority { None, RangeExact, RangeLower, RangeHigher }

            [SerializeField]
            private float m_fAgentDestinationRange;
            [SerializeField]
            private DestinationPriority m_eAgentDestinationPriority = default;
            [SerializeField]
            private float m_fTargetDestinationRange;
            [SerializeField]
            private DestinationPriority m_eTargetDestinationPriority = default;

            /// <summary>
            /// Both defaults are Custom; these are AIAgentStates flag values, so several states can
            /// be combined in one field.
            /// </summary>
            [SerializeField, TooltipAttribute("The states of the agent that will be overwritten.")]
            private AIAction.AIAgentStates m_eOverwriteState = AIAction.AIAgentStates.Custom;
            [SerializeField, TooltipAttribute("The state the agent will enter after his state were overwritten")]
            private AIAction.AIAgentStates m_eAfterOverwriteEnterState = AIAction.AIAgentStates.Custom;

            public AITargeting AITargeting => m_AITargeting;
            public bool bDisableLocalAvoidance => m_bDisableLocalAvoidance;
            public bool bUseSeperateMovementTarget => m_bUseSeperateMovementTarget;
            public AITargeting MovementTargeting => m_movementTargeting;
            public float fDestinationCheckCooldown => m_fDestinationCheckCooldown;
            public float fMovementModifier => m_fMovementModifier;
            //Destination search
            public float fAgentDestinationRange => m_fAgentDestinationRange;
            public DestinationPriority eAgentDestinationPriority => m_eAgentDestinationPriority;
            public float fTargetDestinationRange => m_fTargetDestinationRange;
            public DestinationPriority eTargetDestinationPriority => m_eTargetDestinationPriority;

            public AIAction.AIAgentStates eOverwriteStates => m_eOverwriteState;
            public AIAction.AIAgentStates eAfterOverwriteEnterState => m_eAfterOverwriteEnterState;

            /// <summary>
            /// Only the targeting, cooldown, modifier and destination-search values are set here.
            /// Local avoidance, separate movement targeting, its AITargeting and both override
            /// states keep their field initializer values.
            /// </summary>
            public AIBehaviourPresetData(AITargeting _aiTargeting, float _fDestinationCheckCooldown, float _fMovementModifier,
                float _fAgentDestinationRange, DestinationPriority _eAgentDestinationPriority,
                float _fTargetDestinationRange, DestinationPriority _eTargetDestinationPriority)
            {

                m_AITargeting = _aiTargeting;
                m_fDestinationCheckCooldown = _fDestinationCheckCooldown;
                m_fMovementModifier = _fMovementModifier;
                m_fAgentDestinationRange = _fAgentDestinationRange;
                m_eAgentDestinationPriority = _eAgentDestinationPriority;
                m_fTargetDestinationRange = _fTargetDestinationRange;
                m_eTargetDestinationPriority = _eTargetDestinationPriority;
            }
        }

        [SerializeField]
        private AIBehaviourPresetData m_behaviourPresetData;
        public AIBehaviourPresetData BehaviourPresetData => m_behaviourPresetData;
    }
}
