/*
 * Gives implementations a typed handle on their data. EffectData is set once in the constructor
 * and, unlike EffectDataBase, does not read through the bundle that Dispose clears.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;

using ELLEDEX.Entities.Effects.EffectGroup;


namespace ELLEDEX.Entities.Effects
{
	public abstract class GenericEntityEffectImplementationBase<TEntityEffectData> : EntityEffectImplementationBase where TEntityEffectData : EntityEffectDataBase
	{
		public TEntityEffectData EffectData { get; private set; }

		public GenericEntityEffectImplementationBase(TEntityEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectImplementationData)
		{
			EffectData = _effectData;
		}
	}
}
