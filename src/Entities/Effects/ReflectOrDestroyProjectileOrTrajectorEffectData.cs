/*
 * Provides the factory step for a special effect: CreateInstance builds a
 * ReflectOrDestroyProjectileOrTrajectorEntityEffectImplementation from this data and the given
 * implementation data.
 */
namespace ELLEDEX.Entities.Effects
{
    /// <summary>
    /// Effect data that creates a <see cref="ReflectOrDestroyProjectileOrTrajectorEntityEffectImplementation"/>.
    /// </summary>
    public class ReflectOrDestroyProjectileOrTrajectorEffectData : EntitySpecialEffectData
    {
        public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
        {
            return new ReflectOrDestroyProjectileOrTrajectorEntityEffectImplementation(this, _effectImplementationData);
        }
    }
}
