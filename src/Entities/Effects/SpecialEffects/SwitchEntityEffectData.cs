/*
 * Swaps the positions of the effect owner and the target entity. Each keeps its own rotation, and
 * each raises its teleported-by-effect event right after it moves.
 */
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
    public class SwitchEntityEffectData : EntitySpecialEffectData
    {
        public override EntityEffectImplementationBase CreateInstance( EntityEffectImplementationData _effectImplementationData )
        {
            return new SwitchEntityEffectImplementation(this, _effectImplementationData);
        }
    }
    
    public class SwitchEntityEffectImplementation : EntitySpecialEffectImplementation
    {
        /// <summary>
        /// Transforms of both entities, cached at activation and used there to read positions and
        /// rotations.
        /// </summary>
        private Transform m_tOwnerTransform;
        private Transform m_tTargetTransform;

        public SwitchEntityEffectImplementation( SwitchEntityEffectData 
            _effectData, EntityEffectImplementationData _effectImplementationData ) : 
            base( _effectData, _effectImplementationData ) { }

        protected override void Activate(float _fTickRate = 0)
        {
            if (EntityTarget == null)
                return;
            
            m_tOwnerTransform = EntityOwner.transform;
            m_tTargetTransform = EntityTarget.transform;
            // The owner's position is copied before the owner moves, because it is the target's
            // destination and the owner's transform will have changed by then.
            Vector3 v3OwnerPosition = m_tOwnerTransform.position;

            EntityOwner.Teleport(m_tTargetTransform.transform.position, m_tOwnerTransform.rotation);
            EntityOwner.InvokeTeleportedByEffectEvent();
            
            // The target goes to the copied old owner position, not the owner's current one, which
            // now equals the target's own position.
            EntityTarget.Teleport(v3OwnerPosition, m_tTargetTransform.rotation);
            EntityTarget.InvokeTeleportedByEffectEvent();
            
        }
    }
}
