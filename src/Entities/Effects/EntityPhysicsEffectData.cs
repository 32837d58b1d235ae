/*
 * Serialized settings for a physics push. The force is either a vector in the source's local space
 * or an explosion from the area with a distance falloff curve. Optional extras are a Y-axis
 * torque, a temporary movement lock and a timed collision-mask override. CreateInstance builds
 * EntityPhysicsEffectImplementation, which reads all of this through the getters.
 */
using UnityEngine;
using Sirenix.OdinInspector;

using ELLEDEX.Entities.Effects.EffectGroup;

namespace ELLEDEX.Entities.Effects
{
	public class EntityPhysicsEffectData : EntityEffectDataBase
	{
		[SerializeField]
		private bool m_bApplyForce = true;
		[SerializeField]
		private ForceMode m_eForceMode = ForceMode.Impulse;
		[SerializeField, Tooltip("If true, the force will be applied in the local space of the source transform. Otherwise it will act as an explosion force originating from the ability area.")]
		private bool m_bLocalForce;
		[SerializeField]
		private bool m_bInvertDirection;

		[SerializeField]
		private float m_fExplosionForce;
		/// <summary>
		/// Sampled with distance divided by the area radius, 0 at the source and 1 at the edge; the
		/// default falls linearly from 1 to 0, so a target halfway out gets half the force.
		/// </summary>
		[SerializeField]
		private AnimationCurve m_explosionDistanceFallofCurve = AnimationCurve.Linear(0, 1, 1, 0);
		[SerializeField, Tooltip("If true, the explosion force distance fallof applied by the curve will be inverted.")]
		private bool m_bInvertDistanceFallof;

		/// <summary>
		/// Used only when m_bLocalForce is set; the explosion path uses m_fExplosionForce instead.
		/// </summary>
		[SerializeField]
		private Vector3 m_v3LocalForce;

		/// <summary>
		/// Zero or less skips the movement lock; otherwise the value is multiplied by the ability
		/// potency's duration factor.
		/// </summary>
		[SerializeField]
		private float m_fDisableMovementDuration;

		[SerializeField, Tooltip("If true, the affected entity will now only ignore collision layers that are defined in the OverrideIgnoreCollisionLayerMask of the physics constants. This only affects NonEntityCollisions!")]
		private bool m_bEnableOverrideIgnoreCollisionLayerMasks;
		/// <summary>
		/// Passed on as the override duration when m_bEnableOverrideIgnoreCollisionLayerMasks is
		/// set.
		/// </summary>
		[SerializeField]
		private float m_fOverrideIgnoreCollisionLayerMaskUsageDuration = 0.5f;

		[SerializeField]
		private bool m_bApplyTorque;
		/// <summary>
		/// Applied as (0, m_fYTorque, 0), so the other axes are always zero.
		/// </summary>
		[SerializeField]
		private float m_fYTorque;
		[SerializeField]
		private ForceMode m_eTorqueForceMode = ForceMode.Impulse;

		public bool bApplyForce => m_bApplyForce;
		public bool bLocalForce => m_bLocalForce;
		public bool bInvertDirection => m_bInvertDirection;
		public ForceMode eForceMode => m_eForceMode;
		public float fExplosionForce => m_fExplosionForce;
		public AnimationCurve ExplosionDistanceFallofCurve => m_explosionDistanceFallofCurve;
		public bool bInvertDistanceFallof => m_bInvertDistanceFallof;

		public Vector3 v3LocalForce => m_v3LocalForce;

		public float fDisableMovementDuration => m_fDisableMovementDuration;
		public bool bEnableOverrideIgnoreCollisionLayerMasks => m_bEnableOverrideIgnoreCollisionLayerMasks;
		public float fOverrideIgnoreCollisionLayerMaskUsageDuration => m_fOverrideIgnoreCollisionLayerMaskUsageDuration;

		public bool bApplyTorque => m_bApplyTorque;
		public float fYTorque => m_fYTorque;
		public ForceMode eTorqueForceMode => m_eTorqueForceMode;


		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new EntityPhysicsEffectImplementation(this, _effectImplementationData);
		}
	}
}
