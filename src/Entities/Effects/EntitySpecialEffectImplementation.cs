/*
 * Base for special effects whose work lives in subclasses. It registers itself with the owning
 * group, and its Activate does nothing, so plain special data only plays the configured particles.
 */
using UnityEngine;
using ELLEDEX.Entities.Effects.EffectGroup;


namespace ELLEDEX.Entities.Effects
{
	public class EntitySpecialEffectImplementation : GenericEntityEffectImplementationBase<EntitySpecialEffectData>
	{
		public EntitySpecialEffectImplementation(EntitySpecialEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData)
		{
		}

		protected override void RegisterInEffectGroup(EntityEffectGroup _effectGroup)
		{
			_effectGroup.RegisterEffectImplementation(this);
		}

		protected override void Activate(float _fTickRate = 0)
		{
		}
	}
}
