/*
 * Special effect data that stores a sleep mode, which defaults to EffectHandlerUpdates, and builds
 * AttachEntityEffectImplementation from itself when instanced.
 */
using UnityEngine;

using ELLEDEX.Entities.Effects.EffectGroup;


namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	public class AttachEntityEffect : EntitySpecialEffectData
	{
		[SerializeField]
		private EntitySleepMode m_eEntitySleepMode = EntitySleepMode.EffectHandlerUpdates;

		public EntitySleepMode eEntitySleepMode => m_eEntitySleepMode;

		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new AttachEntityEffectImplementation(this, _effectImplementationData);
		}
	}
}
