/*
 * Ends possession of the target entity. When activated on a target that has a player controller,
 * it asks that controller to unpossess with the special-effect reason; targets without one are
 * left unchanged.
 */
using ELLEDEX.Entities.PossessionSystem;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
    public class StopPossessionEffect : EntitySpecialEffectData
    {
        public override EntityEffectImplementationBase CreateInstance( EntityEffectImplementationData _effectImplementationData )
        {
            return new StopPossessionEffectImplementation(this, _effectImplementationData);
        }
    }
    
    public class StopPossessionEffectImplementation : EntitySpecialEffectImplementation
    {
        public StopPossessionEffectImplementation(EntitySpecialEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData) { }

        protected override void Activate(float _fTickRate = 0)
        {
            if (EntityTarget == null)
                return;

            // Reads the target through the application data rather than the EntityTarget property.
            // The null-conditional call skips entities that have no PlayerEntityController.
            var controller = m_implementationData.m_applicationData.EntityTarget.PlayerEntityController;
            controller?.TryUnpossessEntity(EntityUnpossessReason.SpecialEffect);
        }
    }
}
