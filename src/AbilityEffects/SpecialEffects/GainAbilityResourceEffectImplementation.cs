/*
 * Special-effect implementation that, on each application, adds the effect's configured
 * iGainResource amount to the owner entity rather than the target. On removal it drops its
 * reference to the effect asset.
 */
using ELLEDEX.Entities;
using System.Linq;

namespace ELLEDEX.AbilityEffects.SpecialEffects
{
    /// <summary>
    /// Add or remove resources from the owner
    /// </summary>
    public class GainAbilityResourceEffectImplementation : SpecialEffectImplementation
    {
        GainAbilityResourceEffect m_gainAbilityResourceEffect;


        public GainAbilityResourceEffectImplementation(GainAbilityResourceEffect _abilityEffect, AbilityEffectImplementationData _effectImplementationData) : base(_abilityEffect, _effectImplementationData)
        {
            m_gainAbilityResourceEffect = _abilityEffect;
        }

        protected override void OnApplyToTarget(float _fTickRate = 0)
        {
            base.OnApplyToTarget();
            // Each application calls GainResource again, so repeated applications add the amount
            // repeatedly.
            m_implementationData.m_entityOwner.GainResource(m_gainAbilityResourceEffect.iGainResource);
        }

        protected override void OnEffectRemoved(EffectRemovalData _effectRemovalData)
        {
            base.OnEffectRemoved(_effectRemovalData);
            m_gainAbilityResourceEffect = null;
        }
    }
}
