namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	using System;
	using UnityEngine;

	/// <summary>
	/// Grants the owner the amount of ability resource determined by this effect.
	/// </summary>
	[Serializable]
	public class GainAbilityResourceEffectData : EntitySpecialEffectData
	{
		/// <summary>
		/// Default grant of 10 resource per activation.
		/// </summary>
		[SerializeField]
		private int m_iGainResource = 10;

		public int iGainResource => m_iGainResource;

		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new GainAbilityResourceEffectImplementation(this, _effectImplementationData);
		}
	}

	/// <summary>
	/// Grants resource to the owner, not the target, once per activation.
	/// </summary>
	public class GainAbilityResourceEffectImplementation : EntitySpecialEffectImplementation
	{
		private GainAbilityResourceEffectData m_gainAbilityResourceEffectData;

		public GainAbilityResourceEffectImplementation(GainAbilityResourceEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData)
		{
			m_gainAbilityResourceEffectData = _effectData;
		}

		/// <summary>
		/// Activates the implementation of the effect. Is called once when the status effect with the specific <see cref="EntitySpecialEffectData"/> is applied to a <see cref="Entity"/> entity.
		/// </summary>
		protected override void Activate(float _fTickRate = 0)
		{
			// The amount is passed as configured; no clamping happens here, so a negative value is
			// forwarded unchanged.
			EntityOwner.GainResource(m_gainAbilityResourceEffectData.iGainResource);
		}

		protected override void DisposeInternal()
		{
			m_gainAbilityResourceEffectData = null;
		}
	}
}
