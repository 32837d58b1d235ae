/*
 * Destroys the target entity unless it has IndestructibleKeyword, using destroy data that carries
 * either a configured destroy reason or this effect.
 */
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Keywords;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
    public class DestroyEntityEffectData : EntitySpecialEffectData
    {
		/// <summary>
		/// When set, m_eDestroyReason is used for the destroy data instead of this effect.
		/// </summary>
		[SerializeField]
		private bool m_bUseDestroyReason;
		[SerializeField]
		private EntityDestroyData.DestroyReason m_eDestroyReason;

		public bool bUseDestroyReason => m_bUseDestroyReason;
		public EntityDestroyData.DestroyReason eDestroyReason => m_eDestroyReason;

		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new DestroyEntityEffectImplementation(this, _effectImplementationData);
		}
	}

	
    public class DestroyEntityEffectImplementation : EntitySpecialEffectImplementation
	{
		
		public DestroyEntityEffectImplementation(EntitySpecialEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData){ }

		/// <summary>
		/// Destroys the targeted entity.
		/// </summary>
		protected override void Activate(float _fTickRate = 0)
		{
			if (EntityTarget == null)
				return;

			if (!EntityTarget.bHasKeyword<IndestructibleKeyword>())
			{
				EntityDestroyData destroyData;

				DestroyEntityEffectData destroyEntityEffectData = EffectData as DestroyEntityEffectData;
				// Example: with bUseDestroyReason true, the data is built from eDestroyReason
				// alone; with it false, the data is built from this implementation.
				if (destroyEntityEffectData.bUseDestroyReason)
					destroyData = new EntityDestroyData(destroyEntityEffectData.eDestroyReason);
				else
					destroyData = new EntityDestroyData(this);

				EntityTarget.DestroyEntity(destroyData, true);
			}
		}
	}
}
