/*
 * Moves an ability area every LateUpdate according to its movement type. Static areas just disable
 * the component, sticky ones snap onto a chosen transform, and seeking, evading and guided ones
 * turn and glide relative to a target. Initialize must run first: it copies speeds and flags from
 * the area data and, for seeking or evading, fills a candidate list from the entity manager's
 * active entities. UpdateMoveTargetList keeps that list current, each frame picks a move target
 * from it or from the owner, attached particle systems are then placed on the area, and OnAreaStop
 * clears the per-use state.
 */
namespace ELLEDEX.AbilityArea
{
	using LB_ObjectPooling.Unity.AutoRecycleComponents;
	using WelroRix.Singletons;
	using WelroRix.Unity.Extensions;
	using ELLEDEX.Entities;
	using System.Collections.Generic;
	using UnityEngine;

	public class AbilityAreaMovement : MonoBehaviour
	{
		float m_fMovementSpeed, m_fRotationSpeed;

		bool m_bEvadeTarget, m_bSeekTarget, m_bGuided, m_bSnapToTarget, m_bSnapCopyRotation;

		[SerializeField] AbilityAreaObject m_abilityAreaObject;

		EntityAbilities.AbilityBase.TargetingType m_eAbilityTargetingType;

		/// <summary>
		/// Candidate entities for both seeking and evading, despite the name; the nearest one
		/// becomes the move target.
		/// </summary>
		List<Entity> m_liEvadeEntities = new List<Entity>(8);

		AutoRecycleParticleSystem m_vfxWhileActive, m_vfxAtEndRadius;

		Transform m_tMoveTarget;

		AbilityAreaData.MovementType m_eMovementType;

		/// <summary>
		/// Added to the target's height only in RotateAndMove, so sticky snapping ignores it;
		/// OnAreaStop resets it to zero.
		/// </summary>
		public float m_fMoveTargetVerticalOffset = 0f;

		public void Initialize(EntityAbilities.AbilityBase.TargetingType _eTargetingType, AbilityAreaData _areaData, AutoRecycleParticleSystem _vfxWhileActive)
		{
			m_eMovementType = _areaData.eMovementType;

			// Disabling stops LateUpdate, so a static area never moves and keeps its previous
			// flags and speeds untouched.
			enabled = m_eMovementType is not AbilityAreaData.MovementType.Static;

			if (enabled)
			{
				m_fMovementSpeed = _areaData.fMovementSpeed;
				m_fRotationSpeed = _areaData.fRotationSpeed;

				m_bEvadeTarget = m_eMovementType is AbilityAreaData.MovementType.Evading;
				m_bSnapToTarget = m_eMovementType is AbilityAreaData.MovementType.Sticky;
				m_bSeekTarget = m_eMovementType is AbilityAreaData.MovementType.Seeking;
				m_bGuided = m_eMovementType is AbilityAreaData.MovementType.Guided;
				m_bSnapCopyRotation = _areaData.bStickyCopyTargetRotation;

				m_eAbilityTargetingType = _eTargetingType;

				m_vfxWhileActive = _vfxWhileActive;

				// Must follow the flag assignments, because the list builder returns early unless
				// seeking or evading is set.
				InitMoveTargetList();

			}
		}

		internal void AddAtEndRadiusVFX(AutoRecycleParticleSystem _vfxWhileAtEndRadius)
		{
			m_vfxAtEndRadius = _vfxWhileAtEndRadius;
		}

		/// <summary>
		/// Speeds, movement type and targeting type are not cleared here; they stay until the next
		/// Initialize.
		/// </summary>
		public void OnAreaStop()
		{
			ResetMovementBooleans();

			enabled = false;

			m_tMoveTarget = null;

			m_liEvadeEntities.Clear();

			m_vfxWhileActive = null;

			m_fMoveTargetVerticalOffset = 0f;

			m_vfxAtEndRadius = null;
		}

		private void ResetMovementBooleans()
		{
			m_bEvadeTarget = false;
			m_bSnapToTarget = false;
			m_bSeekTarget = false;
			m_bGuided = false;
			m_bSnapCopyRotation = false;
		}

		void LateUpdate()
		{
			HandleMovement();
		}

		void HandleMovement()
		{
			UpdateMovementTarget();

			// No target, for example an empty candidate list or a destroyed owner, means neither
			// the area nor its VFX move this frame.
			if (m_tMoveTarget == null)
			{
				return;
			}

			if (m_bSnapToTarget)
			{
				if (m_bSnapCopyRotation)
				{
					transform.SetPositionAndRotation(m_tMoveTarget.position, m_tMoveTarget.rotation);
				}
				else
				{
					transform.position = m_tMoveTarget.position;
				}
			}
			else
			{
				RotateAndMove();
			}

			VfxFollowThis();
		}

		void RotateAndMove()
		{
			Vector3 v2TargetPosition = m_tMoveTarget.transform.position;
			v2TargetPosition.y += m_fMoveTargetVerticalOffset;

			// The flattened copy drives only yaw rotation, while the full vector keeps height, so
			// the vertical offset still affects movement.
			Vector3 toTarget = v2TargetPosition - transform.position, directionOnly = toTarget;
			directionOnly.y = 0;

			// Evading reverses the movement vector but not the facing, so the area keeps turning
			// toward the entity it flees.
			if (m_bEvadeTarget) toTarget *= -1;

			// Stops once within about 0.03 units (the square root of 0.001) so the area does not
			// jitter on top of its target.
			if (toTarget.sqrMagnitude > 0.001f)
			{
				if (directionOnly.sqrMagnitude > 0)
				{
					transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(directionOnly, Vector3.up), m_fRotationSpeed * Time.deltaTime);
				}

				Vector3 localCurveDirection = transform.InverseTransformDirection(toTarget);
				// Dropping local sideways motion means the area only advances along its facing; a
				// target straight to its right gives a zero vector and no movement until rotation
				// catches up, which produces curved paths.
				localCurveDirection.x = 0;

				Vector3 worldCurveDirection = transform.TransformDirection(localCurveDirection).normalized;

				transform.position += worldCurveDirection.ClampMagnitude(toTarget.magnitude) * m_fMovementSpeed * Time.deltaTime;
			}
		}

		void VfxFollowThis()
		{
			// Either particle system may be absent, so a null one is skipped rather than moved.
			void UpdateVFXPosition(AutoRecycleParticleSystem _particleSystem)
			{
				if (_particleSystem == null)
				{
					return;
				}

				_particleSystem.transform.SetPositionAndRotation(transform.position, transform.rotation);
			}

			UpdateVFXPosition(m_vfxWhileActive);
			UpdateVFXPosition(m_vfxAtEndRadius);
		}

		void InitMoveTargetList()
		{
			if (!m_bEvadeTarget && !m_bSeekTarget)
				return;

			// An area-level override mask replaces the ability's affected dispositions when its
			// flag is set.
			EntityDataEnums.DispositionPreset eTargetingDisposition =
			m_abilityAreaObject.AreaData.bOverrideDispositionMask
			? m_abilityAreaObject.AreaData.DispositionMaskOverride
			: m_abilityAreaObject.AbilityUsageData.TargetingData.m_eAffectedDispositions;

			for (int i = 0; i < EntityManager.Instance.liActiveEntities.Count; i++)
			{
				if (bCanMoveToTarget(EntityManager.Instance.liActiveEntities[i], m_abilityAreaObject.bCanAffectEntity(EntityManager.Instance.liActiveEntities[i], eTargetingDisposition)))
				{
					m_liEvadeEntities.Add(EntityManager.Instance.liActiveEntities[i]);
				}
			}
		}

		/// <summary>
		/// Changes the list only when eligibility disagrees with membership; for example, a listed
		/// entity that turns invisible is removed and the target is recomputed immediately.
		/// </summary>
		public void UpdateMoveTargetList(Entity _entity, bool _bCanBeAffected)
		{
			if (!m_bEvadeTarget && !m_bSeekTarget)
				return;

			bool bAlreadyInList = m_liEvadeEntities.Contains(_entity);

			if (bCanMoveToTarget(_entity, _bCanBeAffected) != bAlreadyInList)
			{
				if (bAlreadyInList)
				{
					m_liEvadeEntities.Remove(_entity);
				}
				else
				{
					m_liEvadeEntities.Add(_entity);
				}

				UpdateMovementTarget();
			}
		}

		/// <summary>
		/// An entity qualifies only if it is affectable, not destroyed and lacks the invisible
		/// keyword.
		/// </summary>
		bool bCanMoveToTarget(Entity _entityTarget, bool _bCanBeAffected) =>
		 _bCanBeAffected
		 && !_entityTarget.bDestroyed
		 && !_entityTarget.bHasKeyword<Keywords.InvisibleKeyword>();

		void UpdateMovementTarget()
		{
			// Cleared first, so any case that finds nothing leaves the area without a target.
			m_tMoveTarget = null;

			switch (m_eMovementType)
			{
				case AbilityAreaData.MovementType.Seeking:
				case AbilityAreaData.MovementType.Evading:

					int iClosestEvadeEntityIndex = -1;
					// Squared distances keep the same ordering without a square root; on ties the
					// earlier list entry wins.
					float fSqrtLeastDist = float.PositiveInfinity;

					for (int i = 0; i < m_liEvadeEntities.Count; ++i)
					{
						float fSqrtCurrentDist = (transform.position - m_liEvadeEntities[i].transform.position).sqrMagnitude;
						if (fSqrtCurrentDist < fSqrtLeastDist)
						{
							fSqrtLeastDist = fSqrtCurrentDist;
							iClosestEvadeEntityIndex = i;
						}
					}

					if (iClosestEvadeEntityIndex >= 0)
					{
						m_tMoveTarget = m_liEvadeEntities[iClosestEvadeEntityIndex].transform;
					}
					break;

				case AbilityAreaData.MovementType.Guided:

					if (!m_abilityAreaObject.OwnerEntity.bDestroyed)
					{
						m_tMoveTarget = m_abilityAreaObject.OwnerEntity.EntityCursor.transform;
					}
					break;

				case AbilityAreaData.MovementType.Sticky:

					// Self-targeted areas stick to the owner's visual center or root;
					// target-centered ones stick to the cursor's snap target; everything else, or
					// a missing snap target, falls back to following the cursor like Guided.
					if (m_eAbilityTargetingType is EntityAbilities.AbilityBase.TargetingType.Self)
					{
						m_tMoveTarget = m_abilityAreaObject.AbilityUsageData.TargetingData.m_bAreaOnTargetCenter
							? m_abilityAreaObject.OwnerEntity.tVisualCenterAnchor
							: m_abilityAreaObject.OwnerEntity.transform;
					}
					else if (m_eAbilityTargetingType is EntityAbilities.AbilityBase.TargetingType.Target && m_abilityAreaObject.AbilityUsageData.TargetingData.m_bAreaOnTargetCenter)
					{
						m_tMoveTarget = m_abilityAreaObject.OwnerEntity.EntityCursor.tCurrentSnapTarget;

						if (m_tMoveTarget != null)
						{
							break;
						}
						else goto case AbilityAreaData.MovementType.Guided;
					}
					else goto case AbilityAreaData.MovementType.Guided;
					break;

				default:
					break;
			}
		}

		internal void OnAffectableEntityEnteredArea(Entity _entityEntered)
		{
			if (!m_bSnapToTarget)
				return;

			// Only sticky areas track teleports of entities inside them.
			_entityEntered.OnEntityTeleported += OnEntityTeleported;
		}

		void OnEntityTeleported(Vector3 _v3NewPos)
		{
			// Unsubscribes itself, so each teleport triggers exactly one extra movement pass on
			// the next collision-manager fixed update.
			void TeleportOnFixedUpdate()
			{
				EntityCollisionManager.OnFixedUpdate -= TeleportOnFixedUpdate;

				HandleMovement();
			}

			EntityCollisionManager.OnFixedUpdate += TeleportOnFixedUpdate;
		}

		internal void OnAffectableEntityExitedArea(Entity _entityExited)
		{
			if (!m_bSnapToTarget)
				return;

			// Mirrors the subscription made on entry so exited entities no longer move this area.
			_entityExited.OnEntityTeleported -= OnEntityTeleported;
		}
	}
}
