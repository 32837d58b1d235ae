/*
 * A special effect implementation built by ReflectOrDestroyProjectileOrTrajectorEffectData; its
 * constructor passes both data objects to the base class, keeps the implementation data and turns
 * off tick handling.
 */
using UnityEngine;

namespace ELLEDEX.Entities.Effects
{
    public class ReflectOrDestroyProjectileOrTrajectorEntityEffectImplementation : EntitySpecialEffectImplementation
    {
        EntityEffectImplementationData m_entityEffectImplementationData;

        /// <summary>
        /// The data parameter has the concrete data type, so no cast is needed, unlike
        /// AddTagEffectImplementation, which casts a base-typed argument.
        /// </summary>
        public ReflectOrDestroyProjectileOrTrajectorEntityEffectImplementation(ReflectOrDestroyProjectileOrTrajectorEffectData _effectData,
                                                                               EntityEffectImplementationData _effectImplementationData)
                : base(_effectData, _effectImplementationData)
        {
            m_entityEffectImplementationData = _effectImplementationData;

            // Don't need to handle any ticks.
            m_bHandleTicks = false;
        }

        protected override void Activate(float _fTickRate = 0)
        {
        }

        protected override void Deactivate(EffectGroup.EntityEffectRemovalData _effectGroupRemovalData)
        {
        }
    }
}
