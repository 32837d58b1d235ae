/*
 * Brings a defeated target entity back. It removes the target's effect groups that carry the
 * defeated keyword, then calls RestoreEntity with either a fraction of health or a fixed number of
 * hitpoints. The data asset holds the inspector settings and creates one implementation per
 * application. Activate reads those settings when the effect fires.
 */
using ELLEDEX.Entities.Effects.EffectGroup;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
    public class RestoreEntityEffectData : EntitySpecialEffectData
    {
        [SerializeField][Tooltip("If true, Entity is restored with relative instead of absolute Health.")]
        private bool m_bRelativeHealth;
        [SerializeField][Range(1f, 100f)]
        private float m_fRestoreHitpointPercentage;
        [SerializeField][Min(1f)]
        private float m_fRestoreAbsoluteHitpoints;

        internal bool bRelativeHealth => m_bRelativeHealth;
        /// <summary>
        /// Converts the 1–100 inspector percentage to a fraction, e.g. 50 becomes 0.5. This
        /// fraction is what RestoreEntity receives in relative mode.
        /// </summary>
        internal float fRestoreHitpointPercentage => m_fRestoreHitpointPercentage / 100f;
        internal float fRestoreAbsoluteHitpoints => m_fRestoreAbsoluteHitpoints;
        
        public override EntityEffectImplementationBase CreateInstance( EntityEffectImplementationData _effectImplementationData )
        {
            return new RestoreEntityEffectImplementation(this, _effectImplementationData);
        }
    }
    
    public class RestoreEntityEffectImplementation : EntitySpecialEffectImplementation
    {
        private RestoreEntityEffectData m_entityEffectData;
        private EntityEffectImplementationData m_effectImplementationData;

        public RestoreEntityEffectImplementation(RestoreEntityEffectData 
            _effectData, EntityEffectImplementationData _effectImplementationData ) : 
            base( _effectData, _effectImplementationData )
        {
            m_entityEffectData = _effectData;
            m_effectImplementationData = _effectImplementationData;
        }

        protected override void Activate(float _fTickRate = 0)
        {
            if (EntityTarget == null)
                return;
            
            // Defeated-keyword groups are cleared before the restore call, and this effect's data
            // is passed along as the removal cause.
            EntityTarget.SubComponent<SubComponents.EntityEffectHandler>().RemoveEffectGroupsWithKeyword<Keywords.DefeatedKeyword>(new EntityEffectRemovalData(m_entityEffectData));
            // Despite its name, this holds either the fraction (relative mode) or the absolute
            // hitpoints. The boolean passed with it tells RestoreEntity which meaning applies.
            float relativeHealth = m_entityEffectData.bRelativeHealth ? m_entityEffectData.fRestoreHitpointPercentage : m_entityEffectData.fRestoreAbsoluteHitpoints;
            
            EntityTarget.RestoreEntity(relativeHealth, m_entityEffectData.bRelativeHealth);
        }
    }
}
