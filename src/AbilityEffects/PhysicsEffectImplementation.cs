/*
 * Pushes a target that has an EntityCharacterController, measuring from the ability area's
 * transform when there is one and from the owner's otherwise. Unlike the other implementations, it
 * applies every frame using the frame delta instead of on fixed ticks. It also applies once at
 * full, unscaled force when ApplyToTarget runs.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    public class PhysicsEffectImplementation : AbilityEffectImplementation<PhysicsEffect>
    {
        public PhysicsEffectImplementation(PhysicsEffect _abilityEffect, AbilityEffectImplementationData _effectImplementationData) : base(_abilityEffect, _effectImplementationData)
        {
        }

        protected override void OnApplyToTarget(float _fTickRate = 0f)
        {
            // Targets without this subcomponent are not pushed.
            if (EntityTarget.SubComponent<EntityCharacterController>() != null)
            {
                Transform transformSource = (m_implementationData.m_abilityAreaOwner != null) ? m_implementationData.m_abilityAreaOwner.transform : EntityOwner.transform;

                Vector3 v3Force;

                if (AbilityEffect.bLocalForce)
                {
                    // TransformVector applies the source's rotation and scale, so a scaled source
                    // also scales the force.
                    v3Force = transformSource.TransformVector(AbilityEffect.v3LocalForce);

                    if (AbilityEffect.bInvertDirection)
                        v3Force *= -1;
                }
                else
                {
                    // Y is zeroed so the push stays horizontal; this flattened vector is also the
                    // distance used for falloff.
                    Vector3 v3ForceDirection = EntityTarget.transform.position - transformSource.transform.position;
                    v3ForceDirection.y = 0;

                    // A target at the source's horizontal position gives a zero vector, whose
                    // normalized value is zero, so there is no push.
                    v3Force = v3ForceDirection.normalized * AbilityEffect.fExplosionForce;

                    if (AbilityEffect.bInvertDirection)
                        v3Force *= -1;

                    // The radius comes from the usage data stored in ApplyToTarget.
                    float fRadius = m_abilityUsageData.AreaData.AreaShape.fGetRadius();
                    // A radius of zero or less skips falloff and keeps the full force.
                    if (fRadius > 0f)
                    {
                        // With radius 5 and a target 2 away, the interpolant is 0.4, so normal
                        // falloff keeps 60% of the force and inverted falloff keeps 40%.
                        float fInterpolant = (v3ForceDirection.magnitude / fRadius);

                        if (AbilityEffect.bInvertDistanceFallof)
                            v3Force *= fInterpolant;
                        else
                            v3Force *= (1f - fInterpolant);
                    }
                }

                // A tick pushes with the force per second times the time it covers.
                EntityTarget.ApplyRbMovementForce(_fTickRate > 0f ? v3Force * _fTickRate : v3Force, AbilityEffect.eForceMode);
            }
        }

        protected override bool bRemoveImplementation()
        {
            return false;
        }

        /// <summary>
        /// Pushes every frame instead of on tick intervals, scaled by the frame's delta time so
        /// the push over a duration does not depend on frame rate.
        /// </summary>
        protected override void HandleTick(float _fDeltaTime)
        {
            if (!m_bHandleTicks || AbilityEffectBase.eDurationType == AbilityEffectBase.DurationType.Instant)
                return;

            OnApplyToTarget(_fDeltaTime);
        }
    }
}
