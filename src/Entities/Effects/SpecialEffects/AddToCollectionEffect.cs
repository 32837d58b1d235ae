/*
 * Special effect data that names which collection a target joins. The enum is internal, so only
 * this assembly can read eCollection. CreateInstance builds AddToCollectionEffectImplementation.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;

using UnityEngine;

using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.PlayerProgression;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	public class AddToCollectionEffect : EntitySpecialEffectData
	{
		internal enum Collection
		{
			Imitate,
			Partner,
			Rebuke
		}
		[SerializeField]
		private Collection m_eCollection;

		internal Collection eCollection => m_eCollection;

		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new AddToCollectionEffectImplementation(this, _effectImplementationData);
		}
	}
}
