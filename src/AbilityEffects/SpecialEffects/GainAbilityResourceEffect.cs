/*
 * Special effect asset that holds an integer resource amount, 10 by default. It overrides instance
 * creation to return a GainAbilityResourceEffectImplementation built from this asset.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.AbilityEffects.SpecialEffects
{
    [CreateAssetMenu(fileName = "SpecialEffect_Resource", menuName = "Effects/Old/Special/Gain Resource")]
    public class GainAbilityResourceEffect : SpecialEffect
    {
        [SerializeField]
        int m_iGainResource = 10;
        public int iGainResource => m_iGainResource;

        public override SpecialEffectImplementation CreateGenericInstance(AbilityEffectImplementationData _effectImplementationData)
        {
            return new GainAbilityResourceEffectImplementation(this, _effectImplementationData);
        }
    }
}
