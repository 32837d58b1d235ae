/*
 * Tracks which entities, micro props and interactables are inside an ability area's trigger
 * collider and reports their arrivals and departures to the owning AbilityAreaObject. Initialize
 * enables and shapes the collider that matches the area type. Unity trigger callbacks then fill
 * the containment sets. The per-tick call re-tests each contained entity against the targeting
 * rules, so an entity can become affectable, or stop being affectable, without moving. Projectiles
 * and trajectories that meet the area are reflected through the owner or destroyed, depending on
 * the area data flags. OnAreaStop disables the colliders and clears all tracking so the area
 * starts empty on its next use.
 */
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX.AbilityEffects;
using System.Linq;
using WelroRix.Unity.Gizmos;
using CustomPrimitiveColliders;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.Entities.Props;
using ELLEDEX.Interactables;
using ELLEDEX.EntityAbilities.Trajectory;
using WelroRix.Singletons;

namespace ELLEDEX.AbilityArea
{
    /// <summary>
    /// The ability area collision component handles the actual in-game collision area
    /// </summary>
    public class AbilityAreaCollision : MonoBehaviour
    {
        /// <summary>
        /// Owning area object: it decides whether an entity is affectable and receives every enter
        /// and exit notification sent from here.
        /// </summary>
        [SerializeField] private AbilityAreaObject m_abilityAreaObject;

        /// <summary>
        /// Initialize enables one of these per area type: Point and Sphere share the sphere
        /// collider, Box uses the box collider, and Fan shapes the fan collider and then enables
        /// the mesh collider.
        /// </summary>
        [SerializeField] private BoxCollider m_boxCollider;
        [SerializeField] private SphereCollider m_sphereCollider;
        [SerializeField] private MeshCollider m_meshCollider;
        [SerializeField] private FanCylinderCollider m_fanCollider;

        /// <summary>
        /// Set in Initialize. It chooses the gizmo that is drawn and turns on the single-target
        /// latch for Point areas.
        /// </summary>
        private AbilityAreaData.AreaType m_eAreaType;
        /// <summary>
        /// Every entity whose collision handler is inside the trigger, whether or not it is
        /// currently affectable.
        /// </summary>
        private List<ELLEDEX.Entities.Entity> m_liEntitiesInArea = new List<ELLEDEX.Entities.Entity>();
        /// <summary>
        /// Subset of the entities inside that passed bCanAffectEntity and were announced as
        /// entered. The Add and Remove results make sure each change of state sends exactly one
        /// notification.
        /// </summary>
        private HashSet<ELLEDEX.Entities.Entity> m_hashAffectableEntities = new HashSet<ELLEDEX.Entities.Entity>();
        /// <summary>
        /// Keyed by the MicroProp found on the collider's attached rigidbody, so several colliders
        /// on one prop count once.
        /// </summary>
        private HashSet<MicroProp> m_hashMicroPropsInArea = new HashSet<MicroProp>();

        private HashSet<InteractableEffectHandler> m_hashInteractablesInArea = new HashSet<InteractableEffectHandler>();

        /// <summary>
        /// Becomes true when the first affectable entity enters. In a Point area, later
        /// OnTriggerEnter calls then stop right after the projectile check.
        /// </summary>
        private bool m_bAnyTargetHasEntered;

        /// <summary>
        /// Clears the Point latch before choosing colliders. An area type not listed falls to the
        /// default branch and leaves every collider's enabled state untouched.
        /// </summary>
        internal void Initialize(AbilityAreaData _areaData)
        {
            m_bAnyTargetHasEntered = false;


            m_eAreaType = _areaData.eAreaType;
            switch (m_eAreaType)
            {
                default:
                    break;
                case AbilityAreaData.AreaType.Point:
                case AbilityAreaData.AreaType.Sphere:
                    m_boxCollider.enabled = false;
                    m_meshCollider.enabled = false;

                    _areaData.AreaShape.ModifySphereCollider(m_sphereCollider);
                    m_sphereCollider.enabled = true;

                    break;

                case AbilityAreaData.AreaType.Box:

                    m_sphereCollider.enabled = false;
                    m_meshCollider.enabled = false;

                    _areaData.AreaShape.ModifyBoxCollider(m_boxCollider);
                    m_boxCollider.enabled = true;

                    break;

                case AbilityAreaData.AreaType.Fan:
                    m_boxCollider.enabled = false;
                    m_sphereCollider.enabled = false;


                    _areaData.AreaShape.ModifyFanCollider(m_fanCollider);
                    m_meshCollider.enabled = true;

                    break;
            }

        }


        internal void OnAbilityAreaTick()
        {
            UpdateAffectableEntities();
        }

        /// <summary>
        /// Re-checks every entity inside the area. Example: an entity that entered while
        /// unaffectable and now passes gets Add true and an entered notification. If it later
        /// fails, Remove is true and it gets an exit notification with TargetExitedArea. An entity
        /// whose state is unchanged makes both Add and Remove return false, so nothing is sent.
        /// </summary>
        private void UpdateAffectableEntities()
        {
            for (int i = m_liEntitiesInArea.Count - 1; i >= 0; i--)
            {
                Entities.Entity entity = m_liEntitiesInArea[i];

                // The last argument requests a continuous disposition check unless the targeting
                // data sets m_bDontCheckDispositionsContinuously.
                bool bIsAffectableEntity = m_abilityAreaObject.bCanAffectEntity(entity, m_abilityAreaObject.AbilityUsageData.TargetingData.m_eAffectedDispositions, true, !m_abilityAreaObject.AbilityUsageData.TargetingData.m_bDontCheckDispositionsContinuously);
                // Check for targets to activate

                if (bIsAffectableEntity && m_hashAffectableEntities.Add(entity))
                {
                    m_abilityAreaObject.OnAffectableEntityEnteredArea(entity);
                }
                else if (!bIsAffectableEntity && m_hashAffectableEntities.Remove(entity))
                {
                    m_abilityAreaObject.OnAffectableEntityExitedArea(entity, new AbilityAreaStopData(AbilityAreaStopReason.TargetExitedArea));
                }
            }
        }


        /// <summary>
        /// Only forwards the area's lifetime to the shape object held by the area data.
        /// </summary>
        internal void OnUpdate(AbilityAreaData _areaData, float _fLifeTime)
        {
            _areaData.AreaShape.OnUpdate(_fLifeTime);
        }

        /// <summary>
        /// Clears the sets without sending exit notifications for anything still inside. It also
        /// resets the Point latch so the next Initialize starts fresh.
        /// </summary>
        internal void OnAreaStop()
        {
            DisableAllColliders();
            m_liEntitiesInArea.Clear();
            m_hashAffectableEntities.Clear();
            m_hashMicroPropsInArea.Clear();
            m_hashInteractablesInArea.Clear();
            m_bAnyTargetHasEntered = false;
        }

        private void DisableAllColliders()
        {
            m_boxCollider.enabled = false;
            m_sphereCollider.enabled = false;
            m_meshCollider.enabled = false;
        }

        /// <summary>
        /// Entity containment uses the full list, so it is true for entities that are inside but
        /// not affectable.
        /// </summary>
        internal bool bAreaContainsEntity(Entities.Entity _entity) => m_liEntitiesInArea.Contains(_entity);
        internal bool bAreaContainsMicroprop(MicroProp _microProp) => m_hashMicroPropsInArea.Contains(_microProp);
        internal bool bAreaContainsInteractable(InteractableEffectHandler _interactableEffectHandler) => m_hashInteractablesInArea.Contains(_interactableEffectHandler);

        /// <summary>
        /// Order matters: projectiles are handled first, even in a latched Point area. After that
        /// the Point latch is checked, then entity, micro prop and interactable in turn, and the
        /// first match wins.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (bTryReflectOrDestroyProjectile(other))
                return;

            if (m_eAreaType == AbilityAreaData.AreaType.Point && m_bAnyTargetHasEntered)
                return;

            if (other.TryGetComponent(out Entities.SubComponents.EntityCollisionHandler collidingEntity))
            {
                // A second enter for an entity that is already tracked logs an error and returns,
                // so it is neither counted twice nor announced again.
                if (!m_liEntitiesInArea.Contains(collidingEntity.Entity))
                    m_liEntitiesInArea.Add(collidingEntity.Entity);
                else
                {
                    Debug.LogError("OnTriggerEnter of " + this.name + " : m_liEntitiesInArea already contained " + collidingEntity.Entity.name + ". Returning", this);
                    return;
                }

                // If target has the desired dispo.
                if (m_abilityAreaObject.bCanAffectEntity(collidingEntity.Entity, m_abilityAreaObject.AbilityUsageData.TargetingData.m_eAffectedDispositions, true, true))
                {
                    // Only affectable entities close the Point latch, so unaffectable arrivals
                    // leave a Point area open for a later target.
                    m_bAnyTargetHasEntered = true;

                    // Add target to the area
                    m_hashAffectableEntities.Add(collidingEntity.Entity);

                    // Notify the area of the entering target
                    m_abilityAreaObject.OnAffectableEntityEnteredArea(collidingEntity.Entity);
                }
            }
            else if (other.attachedRigidbody != null && other.attachedRigidbody.TryGetComponent(out MicroProp microProp) && m_hashMicroPropsInArea.Add(microProp))
            {
                // The micro prop was already added to the set by the condition above. In a Point
                // area it is recorded but never announced as entered.
                if (m_eAreaType == AbilityAreaData.AreaType.Point)
                {
                    return;
                }
                // Notify the area of the entering target
                m_abilityAreaObject.OnAffectableMicroPropEnteredArea(microProp);
            }
            else if (other.TryGetComponent(out InteractableEffectHandler interactableEffectHandler))
            {
                // The set makes sure a handler is announced only once while it stays inside.
                bool bAdded = m_hashInteractablesInArea.Add(interactableEffectHandler);
                if (bAdded)
                {
                    m_abilityAreaObject.OnAffectableInteractableEnteredArea(interactableEffectHandler);
                }
            }
        }

        /// <summary>
        /// Returns true when the projectile was consumed, which stops OnTriggerEnter. Reflective is
        /// checked before destructive, so an area with both flags reflects. A projectile with
        /// neither flag returns false and goes on to the entity checks.
        /// </summary>
        private bool bTryReflectOrDestroyProjectile(Collider _other)
        {
            Projectile collidingProjectile = _other.GetComponent<Projectile>();
            if (collidingProjectile != null)
            {
                if (m_abilityAreaObject.AbilityUsageData.AreaData.bReflective)
                {
                    // Reflect projectile
                    m_abilityAreaObject.OwnerEntity.bOnProjectileHit(collidingProjectile, transform.position, true);
                    return true;
                }
                else if (m_abilityAreaObject.AbilityUsageData.AreaData.bDestructive)
                {
                    // Destroy projectile
                    collidingProjectile.ExternalDestroyProjectile();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same priority as for projectiles: reflection through the owner at the hit point wins,
        /// destruction through TrajectoryObjectManager comes second, and with neither flag the
        /// trajectory is left alone.
        /// </summary>
        public void OnTrajectoryEnteredAbilityArea(TrajectoryObject _trajectory, Vector3 _v3Hitpoint)
        {
            if (m_abilityAreaObject.AbilityUsageData.AreaData.bReflective)
            {
                m_abilityAreaObject.OwnerEntity.bOnTrajectoryObjectHit(_trajectory, _v3Hitpoint, true);
                return;
            }
            else if (m_abilityAreaObject.AbilityUsageData.AreaData.bDestructive)
            {
                TrajectoryObjectManager.Instance.DestroyTrajectory(_trajectory);
            }
        }

        /// <summary>
        /// Mirrors OnTriggerEnter. Entities skipped on entry, such as later arrivals in a latched
        /// Point area, are not in the list, so their exit sends nothing.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent(out Entities.SubComponents.EntityCollisionHandler collidingEntity))
            {
                if (m_liEntitiesInArea.Remove(collidingEntity.Entity))
                {
                    m_hashAffectableEntities.Remove(collidingEntity.Entity);
                    m_abilityAreaObject.OnAffectableEntityExitedArea(collidingEntity.Entity, new AbilityAreaStopData(AbilityAreaStopReason.TargetExitedArea));
                }
            }
            else if (other.attachedRigidbody != null && other.attachedRigidbody.TryGetComponent(out MicroProp microProp))
            {
                if (m_hashMicroPropsInArea.Remove(microProp))
                {
                    m_abilityAreaObject.OnAffectableMicroPropExitedArea(microProp, new AbilityAreaStopData(AbilityAreaStopReason.TargetExitedArea));
                }
            }
            else if (other.TryGetComponent(out InteractableEffectHandler interactableEffectHandler))
            {
                if (m_hashInteractablesInArea.Remove(interactableEffectHandler))
                {
                    m_abilityAreaObject.OnAffectableInteractableExitedArea(interactableEffectHandler, new AbilityAreaStopData(AbilityAreaStopReason.TargetExitedArea));
                }
            }
        }

        /// <summary>
        /// Fan areas cast the shape to FanAbilityArea and draw its generated mesh at the fan
        /// collider's position. Unlisted types draw the mesh collider.
        /// </summary>
        private void OnDrawGizmos()
        {
            switch (m_eAreaType)
            {
                case AbilityAreaData.AreaType.Point:
                case AbilityAreaData.AreaType.Sphere:
                    LBGizmos.DrawCollider(m_sphereCollider, Color.red);
                    break;
                case AbilityAreaData.AreaType.Box:
                    LBGizmos.DrawCollider(m_boxCollider, Color.red);
                    break;
                case AbilityAreaData.AreaType.Fan:
                    Gizmos.DrawWireMesh((m_abilityAreaObject.AreaData.AreaShape as FanAbilityArea).CreateAreaGizmoMesh(), m_fanCollider.transform.position);
                    break;
                default:
                    LBGizmos.DrawCollider(m_meshCollider, Color.red);
                    break;
            }
        }

    }
}
