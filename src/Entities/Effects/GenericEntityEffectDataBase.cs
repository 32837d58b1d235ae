/*
 * Adds a typed factory, so subclasses supply CreateGenericInstance, which returns their own
 * implementation type, alongside the untyped CreateInstance.
 */
using UnityEngine;
using ELLEDEX.Entities.Effects.EffectGroup;


namespace ELLEDEX.Entities.Effects
{
	public abstract class GenericEntityEffectDataBase<TEffectImplementation> : EntityEffectDataBase where TEffectImplementation : EntityEffectImplementationBase
	{
		public abstract TEffectImplementation CreateGenericInstance(EntityEffectImplementationData _effectImplementationData);
	}
}
