/*
 * Declares a special effect asset with no settings of its own. It creates a
 * SpecialEffectImplementation for each application, and subclasses such as
 * GainAbilityResourceEffect replace that instance.
 */
using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    [CreateAssetMenu(fileName = "SpecialEffect_", menuName = "Effects/Old/Special/Generic")]
    public class SpecialEffect : GenericAbilityEffectBase<SpecialEffectImplementation>
    {
        public override AbilityEffectImplementationBase TryApplyToTarget(Entity _entityOwner, Entity _entityTarget, bool _bInnateEffect = false, AbilityArea.AbilityAreaObject _abilityAreaOwner = null)
        {
            return null;
        }

        public override SpecialEffectImplementation CreateGenericInstance(AbilityEffectImplementationData _effectImplementationData)
        {
            return new SpecialEffectImplementation(this, _effectImplementationData);
        }
    }
}
