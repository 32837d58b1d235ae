/*
 * Holds player targeting defaults: a penalty debug gradient, a default PlayerTargetingSettings,
 * and three Vector2 limit pairs. With no CreateAssetMenu attribute, this class adds no Create menu
 * entry.
 */
using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.GameConstants
{
    public class PlayerTargetingConstants_SO : ScriptableObject
    {
        [SerializeField]
        private Gradient m_penaltyDebugGradient = null;

        [SerializeField]
        private PlayerTargetingSettings m_defaultTargetingSettings = null;

        /// <summary>
        /// The player-distance pair runs from 0.9 down to 0, the reverse order of the trigger pair
        /// below.
        /// </summary>
        [SerializeField]
        private Vector2 m_v2PlayerDistanceWeightLimits = new Vector2( 0.9f, 0f );

        [SerializeField]
        private Vector2 m_v2TriggerDistanceWeightLimits = new Vector2( 0.1f, 1f );

        [SerializeField]
        private Vector2 m_v2NonHostileEntityPenaltyMultiplierLimits = new Vector2( 1f, 10f );

        public Gradient TargetingPenaltyDebugGradient => m_penaltyDebugGradient;

        public PlayerTargetingSettings DefaultTargetingSettings => m_defaultTargetingSettings;

        public Vector2 v2PlayerDistanceWeights => m_v2PlayerDistanceWeightLimits;

        public Vector2 v2TriggerDistanceWeights => m_v2TriggerDistanceWeightLimits;

        public Vector2 v2NonHostileEntityPenaltyMultiplierLimits => m_v2NonHostileEntityPenaltyMultiplierLimits;
    }
}
