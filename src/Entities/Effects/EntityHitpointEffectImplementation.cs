using ELLEDEX.Entities.Effects.EffectGroup;

namespace ELLEDEX.Entities.Effects
{ 
    /// <summary>
    /// Effect implementation for the data object EntityHitpointEffectData which applies hitpoint effects to the effected entity.
    /// </summary>
    public class EntityHitpointEffectImplementation : GenericEntityEffectImplementationBase<EntityHitpointEffectData>
    {

        /*********************************************************
        *	                  P U B L I C                         *
        ********************************************************/

        public bool bRespectClampValues { get; set; }

        /// <summary>
        /// The clamp flag is copied into a settable property, so callers can change it per instance
        /// without touching the shared data.
        /// </summary>
        public EntityHitpointEffectImplementation(EntityHitpointEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData) 
        {
            bRespectClampValues = _effectData.bRespectClampValues;
        }

        protected override void RegisterInEffectGroup(EntityEffectGroup _effectGroup)
        {
            _effectGroup.RegisterEffectImplementation(this);
        }

        /// <summary>
        /// Applies the effect. Immediate effects will be deactivated directly after the call to this method.
        /// </summary>
        protected override void Activate(float _fTickRate = 0)
        {
            if (EffectData.bUseCustomTickRate)
            {
                // Example: with a 0.5 tick and a 1.5 custom rate, the health change happens on
                // every third tick.
                m_fTickTimer += _fTickRate;

                if (m_fTickTimer < EffectData.fCustomTickRate)
                {
                    return;
                }
            }
            
            // The timer is reset whenever the effect applies, including when no custom rate is
            // used.
            m_fTickTimer = 0;
            
            if (EntityTarget == null)
            {
                return;
            }

            // The signed modifier is scaled by the ability's hitpoint potency, so a negative value
            // deals damage.
            EntityTarget.ModifyHealthByEffect(EffectData.fHitpointModifier * m_implementationData.m_applicationData.AbilityPotency.fHitpointModifier, this);
        }
        
        protected override bool bContinuousOnlyActivateOnTick()
        {
            return true;
        }


        /*********************************************************
        *	            P R I V A T E | P R O T E C T E D         *
        ********************************************************/
        
        private float m_fTickTimer;
    }
}
