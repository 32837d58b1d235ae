/*
 * Holds the inspector settings for a teleport effect and creates a
 * TeleportEntityEffectImplementation for each application. The settings are: which graph type
 * counts as valid; whether a room target is used and, if so, whether a random point within a range
 * is generated for it; whether unwalkable nodes are considered; whether a path is required; and
 * whether the AI movement target is used.
 */
using ELLEDEX.EntityAbilities;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
    public class TeleportEntityEffectData : EntitySpecialEffectData
    {
        [SerializeField]
        private AbilityBase.GraphType m_validGraphType;
        [SerializeField]
        private bool m_bUseRoomTarget;
        /// <summary>
        /// Only meaningful together with m_bUseRoomTarget; m_v2Range sets the range the generated
        /// point is drawn from.
        /// </summary>
        [SerializeField][Tooltip("If true, the room target will be set to a random point within range. Only required when no ability sets room targets. (F.e. when using teleport in an exploit)")]
        private bool m_bGeneratePointForRoomTarget;
        [SerializeField]
        private Vector2 m_v2Range;
        [SerializeField]
        private bool m_bConsiderUnwalkableNodes;
        [SerializeField]
        private bool m_bRequiresPath;
        [SerializeField]
        private bool m_bUseAIMovementTarget;
        
        /// <summary>
        /// Fixed distance of 0.5, exposed internally so code in the same assembly can read it.
        /// </summary>
        internal const float fBackStepDistance = 0.5f;
        
        public AbilityBase.GraphType ValidGraphType => m_validGraphType;
        public bool bUseRoomTarget => m_bUseRoomTarget;
        public bool bGeneratePointForRoomTarget => m_bGeneratePointForRoomTarget;
        public Vector2 v2Range => m_v2Range;
        public bool bConsiderUnwalkableNodes => m_bConsiderUnwalkableNodes;
        public bool bRequiresPath => m_bRequiresPath;
        public bool bUseAIMovementTarget => m_bUseAIMovementTarget;

        public override EntityEffectImplementationBase CreateInstance( EntityEffectImplementationData _effectImplementationData )
        {
            return new TeleportEntityEffectImplementation(this, _effectImplementationData);
        }
    }
}
