namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	using ELLEDEX.Entities.SubComponents;

	/// <summary>
	/// This effect attaches the owner Entity to the target Entity, if the target has a free nesting slot.
	/// </summary>
	public class AttachEntityEffectImplementation : EntitySpecialEffectImplementation
	{
		public AttachEntityEffectImplementation(EntitySpecialEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData) { }

		/// <summary>
		/// Does nothing when the target is missing, has no nesting component or has no free slot,
		/// so a full target leaves the owner unattached.
		/// </summary>
		protected override void Activate(float _fTickRate = 0)
		{
			if (EntityTarget == null)
				return;

			EntityNestingComponent nestingSubComponent = EntityTarget.SubComponent<EntityNestingComponent>();
			
			if (nestingSubComponent != null && nestingSubComponent.bHasFreeSlots())
				nestingSubComponent.RequestReattach(EntityOwner, ((AttachEntityEffect)EffectData).eEntitySleepMode);
		}
	}
}
