/*
 * PartnerEntityEffectData holds a movement speed offset and creates
 * PartnerAbilityEffectImplementation, which keeps that data and clears its tick-handling flag. Its
 * Activate, Deactivate and event handler methods have empty bodies.
 */
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	public class PartnerEntityEffectData : EntitySpecialEffectData
	{
		/// <summary>
		/// Serialized movement speed offset, read through fMovementSpeedOffset.
		/// </summary>
		[SerializeField]
		private float m_fMovementSpeedOffset;

		public float fMovementSpeedOffset => m_fMovementSpeedOffset;

		/// <summary>
		/// Each application gets a new implementation bound to this data.
		/// </summary>
		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new PartnerAbilityEffectImplementation(this, _effectImplementationData);
		}
	}

	public class PartnerAbilityEffectImplementation : EntitySpecialEffectImplementation
	{
		private EntityAIAgent m_aiAgent;
		private PartnerEntityEffectData m_effectData;

		public PartnerAbilityEffectImplementation(PartnerEntityEffectData _effectData, EntityEffectImplementationData _effectImplementationData): base(_effectData, _effectImplementationData)
		{
			m_effectData = _effectData;
			m_bHandleTicks = false;
		}

		/// <summary>
		/// Activates the implementation of the effect. Is called once when the status effect with the specific <see cref="EntitySpecialEffectData"/> is applied to a <see cref="Entity"/> entity.
		/// </summary>
		protected override void Activate(float _fTickRate = 0)
		{

		}

		
		private void OnEntityRuntimeDataSheetChanged(EntityRuntimeDataSheetChangedEvent _event)
		{
		}

		private void OnPathfindingGridAdjusted()
		{
		}

		protected override void Deactivate(EntityEffectRemovalData _effectGroupRemovalData)
		{

		}
	}
}
