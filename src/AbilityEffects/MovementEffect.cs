/*
 * Declares a movement effect asset with no settings beyond the shared base fields. It creates a
 * MovementEffectImplementation for each application.
 */
using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    [CreateAssetMenu(fileName = "MovementEffect_", menuName = "Effects/Old/Movement/Generic")]

    public class MovementEffect : GenericAbilityEffectBase<MovementEffectImplementation>
    {
        public override MovementEffectImplementation CreateGenericInstance(AbilityEffectImplementationData _effectImplementationData)
        {
            return new MovementEffectImplementation(this, _effectImplementationData);
        }

        public override AbilityEffectImplementationBase TryApplyToTarget(Entity _entityOwner, Entity _entityTarget, bool _bInnateEffect = false, AbilityArea.AbilityAreaObject _abilityAreaOwner = null)
        {
            return null;
        }
    }
}
