/*
 * Asset holding a projectile's speed, turning and homing settings, which Projectile reads every
 * frame.
 */
using UnityEngine;

namespace ELLEDEX.EntityAbilities.Projectiles
{
    [CreateAssetMenu(fileName = "ProjectileMovementData", menuName = "Entities/Abilities/Projectile/ProjectileMovementData")]
    public class ProjectileMovementData : ScriptableObject
    {
        /// <summary>
        /// World units per second, scaled by the lifetime and arc curves when they are enabled.
        /// </summary>
        [SerializeField] private float m_fMoveSpeed;
        
        public float fMoveSpeed => m_fMoveSpeed;

        [SerializeField] private bool m_bUseMoveSpeedMultiplier;
        
        public bool bUseMoveSpeedMultiplier => m_bUseMoveSpeedMultiplier;

        /// <summary>
        /// Sampled at the elapsed lifetime fraction. The default curve is flat at 1, so enabling it
        /// changes nothing until the curve is edited.
        /// </summary>
        [SerializeField] private AnimationCurve m_moveSpeedMultiplier = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        public AnimationCurve MoveSpeedMultiplier => m_moveSpeedMultiplier;
        
        
        [SerializeField] private bool m_bUseArcBasedMoveSpeedMultiplier;
        public bool bUseArcBasedMoveSpeedMultiplier => m_bUseArcBasedMoveSpeedMultiplier;
        
        /// <summary>
        /// Sampled by projectile index across the volley: 0 for the first projectile and 1 for the
        /// last.
        /// </summary>
        [SerializeField] private AnimationCurve m_arcBasedMoveSpeedMultiplier = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        public AnimationCurve ArcBasedMoveSpeedMultiplier => m_arcBasedMoveSpeedMultiplier;
        
        
        /// <summary>
        /// Homing steers toward the stored target; without a target, the projectile keeps its
        /// forward.
        /// </summary>
        [SerializeField] private bool m_bHoming;
        public bool bHoming => m_bHoming;
        
        /// <summary>
        /// Degrees per second, passed to Quaternion.RotateTowards.
        /// </summary>
        [SerializeField] private float m_fTurnSpeed;
        
        public float fTurnSpeed => m_fTurnSpeed;
        
        [SerializeField] private bool m_bUseTurnSpeedMultiplier;
        public bool bUseTurnSpeedMultiplier => m_bUseTurnSpeedMultiplier;

        [SerializeField] private AnimationCurve m_turnSpeedMultiplier = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        public AnimationCurve TurnSpeedMultiplier => m_turnSpeedMultiplier;
    }
}
