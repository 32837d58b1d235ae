using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Entities.Effects
{
    /// <summary>
    /// Applies hitpoint to the specified entity. Can either be hitpoint temporarily, continuously, by percent or by default value.
    /// </summary>
    public class EntityHitpointEffectData : EntityEffectDataBase
    {
        /*********************************************************
        *	                  P U B L I C                         *
        ********************************************************/
        
        public float          fHitpointModifier  => m_fHitpointModifier;
        /// <summary>
        /// Selects which kind of health the modifier changes.
        /// </summary>
        public EntityHealth.HealthType eHealthType => m_eHealthType;
        
        public bool bRespectClampValues => m_bRespectClampValues;

        public bool bUseCustomTickRate =>  m_bUseCustomTickRate;
        public float fCustomTickRate => m_fCustomTickRate;
        
        /// <summary>
        /// Create an instance of this data type that handles actually applying the effect.
        /// </summary>
        /// <param name="_effectImplementationData">Required data object for applying the effect data.</param>
        /// <returns>The instance of this data type.</returns>
        public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
        {
            return new EntityHitpointEffectImplementation(this, _effectImplementationData);
        }

        
        
        /*********************************************************
        *	            P R I V A T E | P R O T E C T E D         *
        ********************************************************/
        
        [SerializeField] private float m_fHitpointModifier;
        /// <summary>
        /// The timer grows by one tick rate per call, so the interval is only reached on whole
        /// multiples of the global tick.
        /// </summary>
        [SerializeField, Tooltip("The interval in which the effect should activate. NOTE: Only works in multipliers of our constant global continuous tick rate, i.e 0.5f!")]
        private float m_fCustomTickRate = 0.5f;
        [SerializeField] private EntityHealth.HealthType m_eHealthType;
        /// <summary>
        /// Only applies to negative modifiers, which lower health.
        /// </summary>
        [SerializeField, Tooltip("If true, negative values will respect the target entities clamp values of the data sheet.")] 
        private bool m_bRespectClampValues;
        
        /// <summary>
        /// Immediate effects only activate once, so the custom interval would never be reached for
        /// them.
        /// </summary>
        [SerializeField, Tooltip("Only works for continuous or temporary effects!")]
        private bool m_bUseCustomTickRate;
    }
}
