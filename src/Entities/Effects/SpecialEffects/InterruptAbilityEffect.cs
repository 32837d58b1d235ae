/*
 * Calls IInterruptAbility with the InterruptedBySpecialEffect mode on the EntityAbilityHandler of
 * either the effect's target or its owner, as chosen in the data.
 */
using ELLEDEX.EntityAbilities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Keywords;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	public class InterruptAbilityEffectData : EntitySpecialEffectData
	{
		[SerializeField]
		private InterruptionTarget m_eInterruptionTaret;

		internal InterruptionTarget eInterruptionTarget => m_eInterruptionTaret;

		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new InterruptAbilityEffectImplementation(this, _effectImplementationData);
		}

		
		/// <summary>
		/// Chooses which entity of the effect has its ability interrupted.
		/// </summary>
		internal enum InterruptionTarget
		{
			EntityTarget, EntityOwner
		}
	}

	public class InterruptAbilityEffectImplementation : EntitySpecialEffectImplementation
	{
		public InterruptAbilityEffectImplementation(InterruptAbilityEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData) { }

		
		protected override void Activate(float _fTickRate = 0)
		{
			InterruptAbilityEffectData.InterruptionTarget interruptionTarget = (EffectData as InterruptAbilityEffectData).eInterruptionTarget;

			Entity entity;

			// An enum value outside both cases returns without interrupting anything.
			switch (interruptionTarget)
			{
				case InterruptAbilityEffectData.InterruptionTarget.EntityTarget:
					entity = EntityTarget;
					break;
				case InterruptAbilityEffectData.InterruptionTarget.EntityOwner:
					entity = EntityOwner;
					break;
				default:
					return;
			}

			// Null entities and entities without an EntityAbilityHandler are skipped without any
			// message.
			if (entity != null && entity.bTryGetSubComponent(out EntityAbilityHandler entityAbilityHandler))
				entityAbilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedBySpecialEffect);
		}
	}
}
