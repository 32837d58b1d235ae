/*
 * Pushes the receiver named in the application data with force and torque. Before apply, the
 * ability area's radius is cached. Activate computes either a local-space force or an explosion
 * force with distance falloff, scales it by the target's physics modifier and sends it through
 * IPhysicsEffectReceiver. It can also lock movement and override collision masks. Ticks are
 * disabled, so when the data includes Continuous the work repeats every frame from OnUpdate with
 * the frame delta.
 */
using UnityEngine;
using Rewired;
using WelroRix.Maths;

using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Entities.Effects
{
	public class EntityPhysicsEffectImplementation : GenericEntityEffectImplementationBase<EntityPhysicsEffectData>
	{
		/// <summary>
		/// Area radius used for explosion falloff. It stays 0 without ability usage data, which
		/// turns off both the falloff and the range cutoff.
		/// </summary>
		private float m_fRadius;

		public EntityPhysicsEffectImplementation(EntityPhysicsEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData)
		{
			m_bHandleTicks = false;
		}

		protected override void RegisterInEffectGroup(EntityEffectGroup _effectGroup)
		{
			_effectGroup.RegisterEffectImplementation(this);
		}

		protected override void OnBeforeApplyImplementation()
		{
			UpdateRadius();
		}

		private void UpdateRadius()
		{
			if (AbilityUsageData != null)
			{
				m_fRadius = AbilityUsageData.GetAreaDataByPowerlevel().AreaShape.fGetRadius();
			}
		}

		protected override void Activate(float _fTickRate = 0)
		{
			if (EffectData.bApplyForce)
			{
				ApplyForce(_fTickRate);
			}

			if (EffectData.bApplyTorque)
			{
				ApplyTorque(_fTickRate);
			}
		}

		protected override void OnUpdate(float _fDeltaTime, float _fTimeSinceApplied)
		{
			// Checks the data's timing flags, not the timing this instance was applied for.
			if (!EffectDataBase.eTiming.HasFlag(EntityEffectDataEnums.EffectTiming.Continuous))
			{
				return;
			}
			Activate(_fDeltaTime);
		}

		private void ApplyForce(float _fTickRate)
		{
			// The source falls back from the ability area, to the owner, to the target itself;
			// with the target as the source, the explosion vector is zero and gives no push.
			Transform sourceTransform = m_implementationData.m_applicationData.AbilityArea != null ? m_implementationData.m_applicationData.AbilityArea.transform : EntityOwner?.transform;
			Transform targetTransform = m_implementationData.m_applicationData.IPhysicsEffectReceiver.tPhysicsTargetTransform;
			if (sourceTransform == null)
			{
				sourceTransform = targetTransform;
			}

			Vector3 v3Force = EffectData.bLocalForce ? CalculateLocalForce(sourceTransform, targetTransform) : CalculateExplosionForce(sourceTransform, targetTransform);

			v3Force = v3TryApplyPhysicsEffectMultiplier(v3Force);

			// The timing this instance was applied for decides: applied for Continuous, it pushes
			// per frame from OnUpdate; applied for another timing, it pushes once, also when the
			// data's timing includes Continuous.
			if (bIsContinuous())
			{
				// A zero interval, as on the immediate Activate call, pushes nothing for
				// continuous instances.
				if (_fTickRate > 0)
				{
					if (m_implementationData.m_effectDataBase.eTiming.HasFlag(EntityEffectDataEnums.EffectTiming.Continuous))
					{
						// Scaled by 100 before the frame delta is applied: a force of 5 at 0.02 s
						// per frame becomes 5 * 100 * 0.02 = 10 each frame.
						v3Force *= 100;
					}
					m_implementationData.m_applicationData.IPhysicsEffectReceiver.ApplyRbMovementForce(v3Force * _fTickRate, EffectData.eForceMode);
				}
			}
			else
			{
				m_implementationData.m_applicationData.IPhysicsEffectReceiver.ApplyRbMovementForce(v3Force, EffectData.eForceMode);
			}

			// The movement lock needs an Entity target with a character controller; other
			// receivers still get the force.
			if (EffectData.fDisableMovementDuration > 0
				&& EntityTarget != null
				&& EntityTarget.bTryGetSubComponent<EntityCharacterController>(out EntityCharacterController _charController))
			{
				_charController.SetTemporaryMovementModifier(EffectData.fDisableMovementDuration * m_implementationData.m_applicationData.AbilityPotency.fDisableMovementDuration, EffectData.bEnableOverrideIgnoreCollisionLayerMasks);
			}

			if (EffectData.bEnableOverrideIgnoreCollisionLayerMasks && EntityTarget != null)
			{
				// Unlike the check above, this assumes the target has a collision handler.
				EntityTarget.SubComponent<EntityCollisionHandler>().EnableUsageOfOverrideIgnoreCollisionEffectsLayerMask(EffectData.fOverrideIgnoreCollisionLayerMaskUsageDuration);
			}
		}

		private Vector3 CalculateLocalForce(Transform _tSource, Transform _tTarget)
		{
			Vector3 v3Force = Vector3.zero;
			// On contact, the force turns to face from source to target. For a target straight to
			// the source's local right (x 1, z 0), atan2 gives 90°, so a local force of (0, 0, 10)
			// becomes (10, 0, 0).
			if (m_implementationData.m_applicationData.bIsContact)
			{
				Vector3 v3RelativePosition = _tSource.InverseTransformPoint(_tTarget.position);
				float fEulerAngleY = Mathf.Atan2(v3RelativePosition.x, v3RelativePosition.z) * Mathf.Rad2Deg;
				Quaternion lookRotationY = Quaternion.Euler(0, fEulerAngleY, 0);

				v3Force = lookRotationY * EffectData.v3LocalForce;
			}
			else
			{
				// Otherwise the force follows the source's rotation and scale, then is rotated
				// onto the horizontal plane with its length kept: (0, 3, 4) becomes (0, 0, 5).
				v3Force = _tSource.TransformVector(EffectData.v3LocalForce);
				v3Force = Quaternion.FromToRotation(v3Force, new Vector3(v3Force.x, 0, v3Force.z)) * v3Force;
			}

			if (EffectData.bInvertDirection)
			{
				v3Force *= -1;
			}

			// Scales each axis by the ability potency.
			v3Force = Math3d.v3MutliplyComponents(v3Force, m_implementationData.m_applicationData.AbilityPotency.v3LocalForceModifier);

			return v3Force;
		}

		private Vector3 CalculateExplosionForce(Transform _tSource, Transform _tTarget)
		{
			Vector3 v3Vector = _tTarget.position - _tSource.transform.position;
			Vector3 v3ExplosionForce;
			// Needs |x| + |z| of the unit direction to exceed 0.15: (0.1, 1, 0) normalizes to
			// about (0.0995, 0.995, 0), giving a sum of 0.0995, so there is no push.
			if (bIsNormalizedForceAboveThreshhold(v3Vector))
			{
				v3ExplosionForce = v3Vector.normalized * EffectData.fExplosionForce;

				// Rotated flat so the full magnitude lies on the horizontal plane; y is then
				// zeroed to drop any remainder.
				v3ExplosionForce = Quaternion.FromToRotation(v3ExplosionForce, new Vector3(v3ExplosionForce.x, 0, v3ExplosionForce.z)) * v3ExplosionForce;
				v3ExplosionForce.y = 0;
			}
			else
			{
				v3ExplosionForce = Vector3.zero;
			}

			if(EffectData.bInvertDirection)
			{
				v3ExplosionForce *= -1f;
			}

			float fVectorMagnitude = v3Vector.magnitude;

			// For shapes that change their end radius, the radius is read again on each
			// activation.
			if(m_implementationData.m_applicationData.AbilityArea != null && m_implementationData.m_applicationData.AbilityArea.AreaData.AreaShape.bModifiesEndRadius())
			{
				UpdateRadius();
			}

			// Example with the default curve: distance 5 in radius 20 gives 0.25, and the curve
			// gives 0.75; with inverted falloff it samples 0.75 and gives 0.25. Beyond the radius
			// the result is zero.
			if (m_fRadius > 0)
			{
				if (fVectorMagnitude <= m_fRadius)
				{
					float fNormalizedMagnitude = fVectorMagnitude / m_fRadius;
					if (EffectData.bInvertDistanceFallof)
					{
						fNormalizedMagnitude = 1 - fNormalizedMagnitude;
					}

					v3ExplosionForce *= EffectData.ExplosionDistanceFallofCurve.Evaluate(fNormalizedMagnitude);
				}
				else
				{
					return Vector3.zero;
				}
			}

			v3ExplosionForce *= m_implementationData.m_applicationData.AbilityPotency.fExplosionForceModifier;

			return v3ExplosionForce;
		}

		private Vector3 v3TryApplyPhysicsEffectMultiplier(Vector3 _v3Force)
		{
			// Pushing oneself, or a receiver that is not an Entity, skips the target's physics
			// modifier.
			if (EntityOwner == EntityTarget
				|| EntityTarget == null)
			{
				return _v3Force;
			}

			float fPhysicsEffectModifier = EntityTarget.fGetPhysicsEffectModifier();

			return _v3Force * fPhysicsEffectModifier;
		}

		private bool bIsNormalizedForceAboveThreshhold(Vector3 _v3Force)
		{
			Vector3 v3NormalizedForce = _v3Force.normalized;
			return Mathf.Abs(v3NormalizedForce.x) + Mathf.Abs(v3NormalizedForce.z) > 0.15f;
		}

		private void ApplyTorque(float _fTickRate)
		{
			// Continuous instances need a positive interval and scale the torque by it, without
			// the factor of 100 used for force; other instances apply the full torque on each
			// call.
			if (bIsContinuous())
			{
				if (_fTickRate > 0)
				{
					m_implementationData.m_applicationData.IPhysicsEffectReceiver.AddRbTorque(new Vector3(0, EffectData.fYTorque, 0) * _fTickRate, EffectData.eTorqueForceMode);
				}
			}
			else
			{
				m_implementationData.m_applicationData.IPhysicsEffectReceiver.AddRbTorque(new Vector3(0, EffectData.fYTorque, 0), EffectData.eTorqueForceMode);
			}
		}
	}
}
