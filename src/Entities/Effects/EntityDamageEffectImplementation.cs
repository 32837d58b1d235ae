using ELLEDEX.Entities.Effects.EffectGroup;
using static ELLEDEX.Entities.SubComponents.Damage;
using ELLEDEX.Entities.SubComponents;
using WelroRix.Singletons;
using ELLEDEX.GameConstants;

namespace ELLEDEX.Entities.Effects
{ 
    /// <summary>
    /// Effect implementation of the (data) EntityDamageEffectData. Defines how to apply the damage effect data.
    /// </summary>
    public class EntityDamageEffectImplementation : GenericEntityEffectImplementationBase<EntityDamageEffectData>
    {

        /*********************************************************
        *	                  P U B L I C                         *
        ********************************************************/

        /// <summary> The duration of the effect group currently containing this effect! Required for calculating the damage over duration portion of the effect. </summary>
        public float m_fGroupDuration;

        /// <summary> The duration type of the effect group currently containing this effect! Required for knowing how to deal with the damage per second portion of the effect. </summary>
        public EntityEffectDataEnums.DurationType m_eGroupDurationType;


        /// <summary>
        /// Create the effect implementation and register its persistent data to the specified entity. Will respect preconditions, timing,
        /// and duration types. I.e. when activated, will only "activate" the persistent data if the effect's preconditions evaluate to true.
        /// </summary>
        /// <param name="_effectData">The effect data concerning what the effect does. Behaviour heavily depends on the effect's persistent data.</param>
        /// <param name="_effectImplementationData">The effect data concerning how this effect is to be applied. I.e. if the effect is persistent, will consume/gain a stack 
        /// of the persistent data based off of this effect's preconditions and timing. In fact the entire point of this container.</param>
        public EntityDamageEffectImplementation(EntityDamageEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData) { }

        /// <summary>
        /// Caches the group's duration data here because Activate needs it on every tick.
        /// </summary>
        protected override void RegisterInEffectGroup(EntityEffectGroup _effectGroup)
        {
            _effectGroup.RegisterEffectImplementation(this);

            // A zero duration is stored for non-temporary groups. Activate only divides by it in
            // the temporary branch.
            m_fGroupDuration = _effectGroup.eDurationType == EntityEffectDataEnums.DurationType.Temporary ? _effectGroup.fCalculatedDuration : 0; // only needed if damage over duration is applied; hence the store it only if the effect is temporary!
            m_eGroupDurationType = _effectGroup.eDurationType; // store it! Required for knowing how to deal with the damage per second portion of the effect.
        }

        /// <summary>
        /// A tick rate above zero marks a tick. Zero marks a one-off activation, which only applies
        /// instant damage.
        /// </summary>
        protected override void Activate(float _fTickRate = 0)
        {
            if (EntityTarget == null)
            {
                return;
            }

            // First check if it is a tickable effect.
            // Then check which damage the effect applies. It can either be damage per second, over duration, or an instant damage effect!
            if (_fTickRate > 0)
            {
                // effect is tickable!
                if (m_eGroupDurationType == EntityEffectDataEnums.DurationType.Temporary)
                {
                    // Damage effect is "Damage over duration". Deal with it according to the tick rate.
                    // But first check if it even applies any DamageOverDuration effect.
                    if (EffectData.DamageOverDuration.m_fDamage > 0)
                    { 
                        // The damage over duration is split into the portion that falls on this tick.
                        m_fCurrentPotencyModifier = m_implementationData.m_applicationData.AbilityPotency.fDamageOverDurationModifier;
                        // The damage type, health type and potency are stored as fields before
                        // damage is dealt, so the receiver can read them back through the getters
                        // during the damage call.
                        m_eCurrentDamageType = EffectData.DamageOverDuration.m_eDamageType;

                        m_eCurrentHealthType = EffectData.DamageOverDuration.m_eHealthType;
                        // Example: 30 damage over a 3 second group with a 0.5 second tick gives 30
                        // / 3 * 0.5 = 5 damage per tick.
                        var fDamage = (EffectData.DamageOverDuration.m_fDamage / m_fGroupDuration) * _fTickRate;
                        DealDamageToEntity( fDamage, _fTickRate );

                        return; // apply no other damage!
                    }
                }
                else if (m_eGroupDurationType == EntityEffectDataEnums.DurationType.Continuous)
                {
                    // Don't even check the effect timing, the duration type defines it without a doubt. Deal with it immediately!
                    if (EffectData.DamagePerSecond.m_fDamage > 0)
                    {
                        m_fCurrentPotencyModifier = m_implementationData.m_applicationData.AbilityPotency.fDamagePerSecondModifier;
                        m_eCurrentDamageType = EffectData.DamagePerSecond.m_eDamageType;

                        m_eCurrentHealthType = EffectData.DamagePerSecond.m_eHealthType;
                        // The damage is scaled by the global continuous tick rate, not by the tick
                        // rate that was passed in. The two must agree, or the damage per second
                        // will be off.
                        var fGameConstantResetStaminaEffectRate = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EffectConstants.fContinuousEffectTickRate;
                        // Example: 10 damage per second at a 0.5 second constant tick deals 5
                        // damage per tick.
                        var fDamage = (EffectData.DamagePerSecond.m_fDamage * fGameConstantResetStaminaEffectRate);
                        DealDamageToEntity(fDamage, _fTickRate);

                        return; // same as noted above!
                    }
                }
            }
            else if (EffectData.InstantDamage.m_fDamage > 0)
            {
                m_fCurrentPotencyModifier = m_implementationData.m_applicationData.AbilityPotency.fInstantDamageModifier;
                m_eCurrentDamageType = EffectData.InstantDamage.m_eDamageType;

                m_eCurrentHealthType = EffectData.InstantDamage.m_eHealthType;
                // Instant damage is skipped on ticks, so it is only dealt by a one-off activation.
                DealDamageToEntity(EffectData.InstantDamage.m_fDamage, _fTickRate);
            }
        }

        private void DealDamageToEntity(float _fDamage, float _fTickRate)
        {
            // When there is an owner, the damage goes through the owner, so the owner's side
            // handles it. Without one, the target takes it directly, using the stored potency
            // multiplier.
            if (EntityOwner!= null) // Only required if this effect is initiated viaa ability, otherwise owner can remain null!
            {
                EntityOwner.DealDamageToEntity(_fDamage, this ,EntityTarget, _fTickRate);
                return;
            }
            EntityTarget.TakeDamage(_fDamage, GetPotencyDamageMultiplier(), this, _fTickRate);
        }

        protected override bool bContinuousOnlyActivateOnTick()
        {
            return true;
        }

        /// <summary>Gets the multiplier for damage based on the ability's potency.</summary>
        /// <returns>The multiplier for damage.</returns>
        public float GetPotencyDamageMultiplier()
        {
            return m_fCurrentPotencyModifier;
        }
        
        /// <summary>Gets the type of damage being currently applied.</summary>
        /// <returns>The type of damage being applied.</returns>
        public DamageType eGetCurrentDamageType()
        {
            return m_eCurrentDamageType;
        }
        
        /// <summary>Gets the type of health being currently affected.</summary>
        /// <returns>The type of health being affected.</returns>
        public EntityHealth.HealthType eGetCurrentHealthType()
        {
            return m_eCurrentHealthType;
        }


        /*********************************************************
        *	            P R I V A T E | P R O T E C T E D         *
        ********************************************************/

        private DamageType m_eCurrentDamageType;
        private EntityHealth.HealthType m_eCurrentHealthType;
        /// <summary>
        /// Starts at 1, so the multiplier leaves damage unchanged until a branch sets it.
        /// </summary>
        private float m_fCurrentPotencyModifier = 1f;
    }
}
