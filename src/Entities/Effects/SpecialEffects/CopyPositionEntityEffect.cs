/*
 * Keeps the owner entity at the transform returned by its ability handler's tGetAbilityTarget,
 * teleporting it there on Activate and on every fixed update, and can hide the owner's visuals for
 * as long as the effect is active.
 */
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using System;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	public class CopyPositionEntityEffectData : EntitySpecialEffectData
	{
		[SerializeField]
		private bool m_bDisableOwnerVisual;

		public bool bDisableOwnerVisual => m_bDisableOwnerVisual;

		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new CopyPositionEntityImplementation(this, _effectImplementationData);
		}
	}

	public class CopyPositionEntityImplementation : EntitySpecialEffectImplementation
	{
		public event Action IOnTargetableConditionStateChanged;
		private Transform m_tAbilityTarget;
		private CopyPositionEntityEffectData m_effectData;

		public CopyPositionEntityImplementation(CopyPositionEntityEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData)
		{
			// The tick-handling flag is cleared; following the target is done in OnFixedUpdate.
			m_bHandleTicks = false;
			m_effectData = _effectData;
		}

		protected override void OnBeforeApplyImplementation()
		{
			// The target transform is read once here; if it is null, Activate and OnFixedUpdate do
			// nothing.
			m_tAbilityTarget = EntityOwner.SubComponent<EntityAbilityHandler>().tGetAbilityTarget();

			if (m_effectData.bDisableOwnerVisual)
			{
				// Visibility is blocked as well as disabled; Deactivate undoes both, but only when
				// the same flag is set.
				EntityOwner.SetRenderVisibilityBlocked(true);
				EntityOwner.IEnableVisuals(false);
			}
		}

		/// <summary>
		/// Activates the implementation of the effect. Is called once when the status effect with the specific <see cref="EntitySpecialEffectData"/> is applied to a <see cref="Entity"/> entity.
		/// </summary>
		protected override void Activate(float _fTickRate = 0)
		{
			if (m_tAbilityTarget == null)
				return;

			EntityOwner.Teleport(m_tAbilityTarget.position, m_tAbilityTarget.rotation);
		}

		protected override void OnFixedUpdate(float _fFixedDeltaTime, float _fTimeSinceApplied)
		{
			if (m_tAbilityTarget == null)
				return;

			// Position and rotation both follow the target on each physics step.
			EntityOwner.Teleport(m_tAbilityTarget.position, m_tAbilityTarget.rotation);

		}

		protected override void Deactivate(EntityEffectRemovalData _effectGroupRemovalData)
		{
			if (m_effectData.bDisableOwnerVisual)
			{
				EntityOwner.SetRenderVisibilityBlocked(false);
				EntityOwner.IEnableVisuals(true);
			}
		}
	}
}
