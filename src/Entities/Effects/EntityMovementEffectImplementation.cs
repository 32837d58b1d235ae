using ELLEDEX.Entities.EntityMovement;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Entities.Effects
{ 
    /// <summary>
    /// Effect implementation for the data object EntityMovementEffectData which applies movement overwrite effects to the effected entity.
    /// </summary>
    public class EntityMovementEffectImplementation : GenericEntityEffectImplementationBase<EntityMovementEffectData>
    {
        /*********************************************************
        *	                  P U B L I C                         *
        ********************************************************/

        public EntityMovementEffectImplementation(EntityMovementEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData) { }

        protected override void RegisterInEffectGroup(EntityEffectGroup _effectGroup)
        {
            _effectGroup.RegisterEffectImplementation(this);
        }

        /// <summary>
        /// Applies the effect. Immediate effects will be deactivated directly after the call to this method.
        /// </summary>
        protected override void Activate(float _fTickRate = 0)
        {
            // With no override pattern the effect does nothing. Deactivate also skips the restore,
            // because no original pattern was stored.
            if (EffectData.OverridePattern == null)
                return;

            // The original pattern is read from the data sheet instance, not from the controller's
            // current state, so an earlier override is not what gets restored.
            m_originalMovementPattern = EntityTarget.DataSheetInstance.MovementPattern;
            
            // Clears the current direction so the old movement does not carry over into the
            // override.
            EntityTarget.SubComponent<EntityCharacterController>().ResetMovementDirection();
            EntityTarget.SubComponent<EntityCharacterController>().SetOverrideMovementPattern(EffectData.OverridePattern, EffectData.fBlockMovementDuration);
        }

        /// <summary>
        /// Called when the effect group containing the data is deactivated.
        /// </summary>
        protected override void Deactivate(EntityEffectRemovalData _effectGroupRemovalData)
        {
            // Restores only if Activate stored a pattern, and clears the stored pattern
            // afterwards, so a repeated deactivate does nothing.
            if (m_originalMovementPattern != null)
            {
                EntityTarget.SubComponent<EntityCharacterController>().SetOverrideMovementPattern(null, 0);
                EntityTarget.SubComponent<EntityCharacterController>().ResetMovementDirection();
                EntityTarget.SubComponent<EntityCharacterController>().SetMovementPattern(m_originalMovementPattern);

                m_originalMovementPattern = null;
            }
        }


        /*********************************************************
        *	            P R I V A T E | P R O T E C T E D         *
        ********************************************************/

        /// <summary> Stores the target's movement pattern from before the override was applied. </summary>
        private EntityMovementPattern m_originalMovementPattern;
    }
}
