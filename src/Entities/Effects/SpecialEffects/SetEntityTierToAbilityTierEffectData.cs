/*
 * Sets the target entity's tier to the tier of the ability that applied the effect, for as long as
 * the effect is active. Activate caches the current tier before overwriting it, and Deactivate
 * writes the cached value back. The two must therefore run as a pair on the same target.
 */
using ELLEDEX.Entities.Effects.EffectGroup;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
    public class SetEntityTierToAbilityTierEffectData : EntitySpecialEffectData
    {
        public override EntityEffectImplementationBase CreateInstance( EntityEffectImplementationData _effectImplementationData )
        {
            return new SetEntityTierToAbilityTierEffectImplementation(this, _effectImplementationData);
        }
    }
    
    public class SetEntityTierToAbilityTierEffectImplementation : EntitySpecialEffectImplementation
    {
        /// <summary>
        /// Tier the target had before activation, written back on deactivation.
        /// </summary>
        private int m_iCachedTier;
        public SetEntityTierToAbilityTierEffectImplementation(SetEntityTierToAbilityTierEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : 
            base(_effectData, _effectImplementationData)
        {
            m_bHandleTicks = false;
        }

        protected override void Activate(float _fTickRate = 0)
        {
            if (EntityTarget == null)
                return;

            m_iCachedTier = EntityTarget.DataSheetInstance.iEntityTier;

            // The ability's integer tier is cast straight to the Tier enum, so both must use the
            // same numbering.
            EntityTarget.DataSheetInstance.SetEntityTier((EntityDataEnums.Tier)m_implementationData.m_applicationData.AbilityUsageData.Ability.iAbilityTier);
        }

        protected override void Deactivate(EntityEffectRemovalData _effectGroupRemovalData)
        {
            if (EntityTarget == null)
                return;
            
            // The cached integer is cast back to the enum, undoing the change made in Activate.
            EntityTarget.DataSheetInstance.SetEntityTier((EntityDataEnums.Tier)m_iCachedTier);
        }
    }
}
