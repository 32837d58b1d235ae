/*
 * Makes an entity drop the effect group this effect belongs to the first time it takes damage
 * after activation. Activate subscribes a handler to OnAfterTakeDamage on the health component of
 * the target or the owner, chosen by bUseOnTarget. The first damage event unsubscribes the
 * handler, can apply a follow-up shield group with the owner as source, and removes the owning
 * group instance. Deactivate also unsubscribes, so the handler does not stay attached when the
 * effect ends some other way.
 */
using ELLEDEX.EntityAbilities;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
    public class RevertTransformOnDamageEffect : EntitySpecialEffectData
    {
        [SerializeField][BehaviorDesigner.Runtime.Tasks.Tooltip("If null, will not be applied.")]
        private EntityEffectGroup m_postDamageShieldEffect;
        [SerializeField][BehaviorDesigner.Runtime.Tasks.Tooltip("If true, the EntityTarget will subscribe to OnAfterTakeDamage effect and remove the effect group accordingly.")]
        private bool m_bUseOnTarget;

        internal EntityEffectGroup PostDamageShieldEffect => m_postDamageShieldEffect;
        internal bool bUseOnTarget => m_bUseOnTarget;
        
        public override EntityEffectImplementationBase CreateInstance( EntityEffectImplementationData _effectImplementationData )
        {
            return new RevertTransformOnDamageEffectImplementation(this, _effectImplementationData);
        }
    }
    
    public class RevertTransformOnDamageEffectImplementation : EntitySpecialEffectImplementation
    {
        private RevertTransformOnDamageEffect effectData;

        public RevertTransformOnDamageEffectImplementation( EntitySpecialEffectData _effectData, EntityEffectImplementationData _effectImplementationData ) : 
            base( _effectData, _effectImplementationData )
        {
            // Per-tick handling is off; this effect does its work from the damage event instead.
            m_bHandleTicks = false;
            // Cast from the base's EffectData; a data asset of another type would leave this null.
            effectData = EffectData as RevertTransformOnDamageEffect;
        }

        protected override void Activate(float _fTickRate = 0)
        {
            // All three methods make the same target-or-owner choice, so subscription and
            // unsubscription hit the same health component as long as EntityTarget and EntityOwner
            // stay the same.
            Entity applicationTarget = effectData.bUseOnTarget ? EntityTarget : EntityOwner;
            
            if (applicationTarget == null)
                return;
            
            applicationTarget.SubComponent<EntityHealth>().OnAfterTakeDamage += OnAfterTakeDamage;
        }

        private void OnAfterTakeDamage( EntityTakeDamageEvent _takeDamageEvent )
        {
            Entity applicationTarget = effectData.bUseOnTarget ? EntityTarget : EntityOwner;
            
            if (applicationTarget == null)
                return;
            
            // Unsubscribing first makes the handler one-shot, so later damage events do not run it
            // again.
            applicationTarget.SubComponent<EntityHealth>().OnAfterTakeDamage -= OnAfterTakeDamage;
            
            if( effectData.PostDamageShieldEffect != null)
            {
                applicationTarget.TryApplyEffectGroup(effectData.PostDamageShieldEffect, EntityOwner, EntityOwner);
            }
            
            // The removal records the damaging effect's data as the cause. The null-conditional
            // gives null when the damage came without an effect implementation.
            applicationTarget.RemoveEffectGroupInstance(EffectGroupOwnerInstance, new EntityEffectRemovalData(_takeDamageEvent.m_effectImplementation?.EffectData));
        }
        
        protected override void Deactivate( EntityEffectRemovalData _effectGroupRemovalData )
        {
            Entity applicationTarget = effectData.bUseOnTarget ? EntityTarget : EntityOwner;
            
            if (applicationTarget == null)
                return;
            
            // Removing a handler that OnAfterTakeDamage already removed does nothing on a C#
            // event, so this is also correct after a damage-triggered removal.
            applicationTarget.SubComponent<EntityHealth>().OnAfterTakeDamage -= OnAfterTakeDamage;
        }
    }
}
