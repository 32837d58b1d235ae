using ELLEDEX.Entities.EntityMovement;
using UnityEngine;

namespace ELLEDEX.Entities.Effects
{
    /// <summary>
    /// Effect that can be applied to overwrite the movement pattern of an entity.
    /// </summary>
    public class EntityMovementEffectData : EntityEffectDataBase
    {
        /*********************************************************
        *	                  P U B L I C                         *
        *********************************************************/
       
        public EntityMovementPattern OverridePattern => m_overridePattern;
        /// <summary>
        /// A duration of 0 means movement is not blocked after the effect ends.
        /// </summary>
        public float fBlockMovementDuration => m_fBlockMovementDuration;

        public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
        {
            return new EntityMovementEffectImplementation(this, _effectImplementationData);
        }
        
        
        /*********************************************************
       *	            P R I V A T E | P R O T E C T E D         *
       *********************************************************/
       
        [SerializeField] private EntityMovementPattern m_overridePattern;
        /// <summary>
        /// This value is handed to the character controller together with the override pattern.
        /// </summary>
        [SerializeField, Tooltip("After the movement effect ends, blocks the movement of the entity for the specified duration.")] private float m_fBlockMovementDuration;
    }
}
