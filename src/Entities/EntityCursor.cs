/*
 * An Entity's cursor is positioned in one of two ways: it follows a snap target transform each
 * frame, or it is steered by Move and MoveTo. Its height comes from a downward floor raycast.
 * SetEntityOwner links the cursor to its owner and subscribes to the owner's ability handler, so
 * starting or finishing an ability switches ground snapping and the raycast length.
 * SetSnapTargetEntity, SnapToOwner and SetSnapTargetNonEntity all go through
 * SetSnapTargetTransform, which raises OnCursorSnapTargetChanged only when the followed transform
 * really changes. When guided, positions are clamped to the max aim range around the owner or to a
 * radius around the target entity. Initialize sets the default raycast distance, which otherwise
 * stays zero until an ability starts.
 */
using System;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using UnityEngine;
using ELLEDEX.EntityAbilities;

using WelroRix.Unity;
using WelroRix.Unity.OdinInspector;
using WelroRix.Singletons;

namespace ELLEDEX.Entities
{
    public class EntityCursor : MonoBehaviour
    {
        [SerializeField] private PlayerCursorConstants m_cursorConstants;
        [SerializeField] private LerpToTransform m_visualLerp;

        /// <summary>
        /// Compared against the squared length of the flattened input, so 0.02 corresponds to an
        /// input length of about 0.14.
        /// </summary>
        [SerializeField] private float m_fEntityCursorMoveDeadZone = 0.02f;
        /// <summary>
        /// Only applied when the cursor is guided and SetMaxAimRange enabled it; it is compared
        /// squared against the distance to the owner.
        /// </summary>
        public float m_fMaxAimRange = 15;

        /// <summary>
        /// The floor ray starts half this distance above the point and runs the full distance down,
        /// so only floors within plus or minus half of it are found.
        /// </summary>
        private float m_fGroundSnapRaycastDistance;

        private bool m_bUseMaxAimRange;

        /// <summary>
        /// Guided cursors are not pulled to their snap target in Update; they are moved through
        /// Move or MoveTo, and only they use max range and target clamping.
        /// </summary>
        public bool m_bGuided;
        public bool m_bClampCursorToTarget;

        [DebugWatch] private bool m_bIsSnapped = false;

        [DebugWatch] private Transform m_tCurrentSnapTarget;

        [DebugWatch] private Entity m_ownerEntity;

        /// <summary>
        /// Cached floor height, recalculated only when the horizontal position changes.
        /// </summary>
        private float m_fGroundSnapYPosition;

        /// <summary>
        /// Set and cleared by the owner's ability start and finish events; together with a target
        /// entity, it turns ground snapping on.
        /// </summary>
        private bool m_bUsingAbility;

        /// <summary>
        /// If true, this EntityCursor will be adjusted to the ground height.
        /// </summary>
        private bool bSnapToGround => m_bUsingAbility || CurrentSnapTargetEntity != null;


        /// <summary>
        /// Called when the CurrentSnapTargetEntity is changed.
        /// </summary>
        public event Action<Transform, bool> OnCursorSnapTargetChanged;

        public Transform tVisual => m_visualLerp?.transform;

        public Transform tCurrentSnapTarget => m_tCurrentSnapTarget;

        /// <summary>
        /// The Entity currently set as this EntityCursorsTarget.
        /// </summary>
        public Entity CurrentSnapTargetEntity { get; private set; } = null;

        /// <summary>
        /// True if this EntityCursor is snapped to something.
        /// </summary>
        public bool bIsSnapped => m_bIsSnapped;

        /// <summary>
        /// True if this EntityCursor is snapped to its owner.
        /// </summary>
        public bool bSnappedToOwner { get; private set; } = true;

        /// <summary>
        /// Unsubscribes from events and clears data.
        /// </summary>
        private void OnDestroy()
        {
            // Setting the event to null drops every listener along with the references.
            m_tCurrentSnapTarget = null;
            m_ownerEntity = null;
            CurrentSnapTargetEntity = null;
            OnCursorSnapTargetChanged = null;
        }

        private void Update()
        {
            // The snap and rotation code below dereferences the owner, so nothing moves while the
            // cursor has none.
            if (m_ownerEntity == null) { return; }

            if (m_bIsSnapped && !m_bGuided)
            {
                FollowSnapTarget();
            }
        }

        /// <summary>
        /// With _bUseVisualLerp false the visual child is only deactivated, but m_visualLerp must
        /// still be assigned because SetActive is called on it either way.
        /// </summary>
        public void Initialize(bool _bUseVisualLerp)
        {
            if (_bUseVisualLerp)
            {
                m_visualLerp.Initialize(transform);
                m_visualLerp.SetSmoothTime(m_cursorConstants.fSmoothTime);
            }

            m_visualLerp.gameObject.SetActive(_bUseVisualLerp);

            m_fGroundSnapRaycastDistance = m_cursorConstants.fDefaultGroundSnapRaycastDistance;
        }

        public void SetEntityOwner(Entity _entityOwner)
        {
            // Both handlers use only this cursor's own state, so the delegates made from them in a
            // later call match the ones added earlier and can be removed with -=.
            void OnStartedAbility(AbilityUsageData _abilityUsageData)
            {
                m_bUsingAbility = true;
                // For example, an area with the override flag set and an override of 8 gives a
                // raycast of 8 for the ability's duration; otherwise the default from the cursor
                // constants is used.
                m_fGroundSnapRaycastDistance = _abilityUsageData.AreaData.bOverrideGroundHeightCheckDistance
                    ? _abilityUsageData.AreaData.fGroundHeightCheckDistanceOverride
                    : m_cursorConstants.fDefaultGroundSnapRaycastDistance;
            }

            void OnFinishedAbility(AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode)
            {
                m_fGroundSnapRaycastDistance = m_cursorConstants.fDefaultGroundSnapRaycastDistance;

                m_bUsingAbility = false;
            }

            // Detach from the previous owner before attaching the new one, so an ability handler
            // never drives two cursors.
            if (m_ownerEntity != null)
            {
                m_ownerEntity.EntityCursor = null;
                m_bUsingAbility = false;

                if (m_ownerEntity.bTryGetSubComponent<EntityAbilityHandler>(out EntityAbilityHandler abilityHandler))
                {
                    abilityHandler.OnStartedAbility -= OnStartedAbility;
                    abilityHandler.OnFinishedAbility -= OnFinishedAbility;

                    m_bUsingAbility = abilityHandler.bUsingAbility;
                }
            }

            m_ownerEntity = _entityOwner;

            if (m_ownerEntity != null)
            {
                m_ownerEntity.EntityCursor = this;

                if (m_ownerEntity.bTryGetSubComponent<EntityAbilityHandler>(out EntityAbilityHandler abilityHandler))
                {
                    abilityHandler.OnStartedAbility += OnStartedAbility;
                    abilityHandler.OnFinishedAbility += OnFinishedAbility;
                }
            }

            // With no owner left, SetSnapTargetEntity(null) leaves bSnappedToOwner true (null
            // equals null) and clears the followed transform, so the cursor becomes unsnapped.
            if (bSnappedToOwner && m_ownerEntity == null)
            {
                SetSnapTargetEntity(null);
            }
        }

        public void SetMaxAimRange(bool _bUseMaxAimRange, float _fMaxAimRange)
        {
            m_bUseMaxAimRange = _bUseMaxAimRange;
            m_fMaxAimRange = _fMaxAimRange;
        }

        public void DestroyCursor()
        {
            // Reparenting the visual under the cursor before Destroy makes it go away together
            // with the cursor's GameObject.
            m_visualLerp.transform.SetParent(transform);
            Destroy(gameObject);
        }

        public void SetSnapTargetEntity(Entity _snapTargetEntity)
        {
            CurrentSnapTargetEntity = _snapTargetEntity;
            // Passing the owner counts as snapping to the owner but keeps the owner as the target
            // entity, which keeps ground snapping on; SnapToOwner does not.
            bSnappedToOwner = CurrentSnapTargetEntity == m_ownerEntity;
            bool _bSetToNonNull = CurrentSnapTargetEntity != null;
            SetSnapTargetTransform(_bSetToNonNull ? CurrentSnapTargetEntity.tVisualCenterAnchor : null);
        }

        public void SnapToOwner()
        {
            // The target entity is cleared here, so outside of an ability bSnapToGround is false
            // and the floor height used while following becomes 0.
            CurrentSnapTargetEntity = null;
            bSnappedToOwner = true;
            SetSnapTargetTransform(m_ownerEntity?.tVisualCenterAnchor);
        }

        /// <summary>
        /// Sets a Transform for the EntityCursor to snap to. This will throw away the CurrentSnapTargetEntity!
        /// </summary>
        public void SetSnapTargetNonEntity(Transform _tSnapTarget, bool _bUpdateInstantly = false)
        {
            CurrentSnapTargetEntity = null;
            bSnappedToOwner = false;
            SetSnapTargetTransform(_tSnapTarget);

            if (_bUpdateInstantly)
            {
                // Moves at once instead of waiting for Update, which would not follow at all while
                // the cursor is guided.
                FollowSnapTarget();
            }
        }

        /// <summary>
        /// Only a different transform counts as a change: re-setting the same transform raises no
        /// event, even if bSnappedToOwner has changed.
        /// </summary>
        private void SetSnapTargetTransform(Transform _tSnapTarget)
        {
            // If the snap target has changed
            if (_tSnapTarget != m_tCurrentSnapTarget)
            {
                // Set the new snap target
                m_tCurrentSnapTarget = _tSnapTarget;

                // Set the snapped state
                SetSnappedState(m_tCurrentSnapTarget != null);

                // Raise event
                OnSnapTargetChanged();
            }
        }

        private void SetSnappedState(bool _bValue)
        {
            if (m_bIsSnapped != _bValue)
            {
                m_bIsSnapped = _bValue;
            }
        }

        private void OnSnapTargetChanged()
        {
            OnCursorSnapTargetChanged?.Invoke(m_tCurrentSnapTarget, bSnappedToOwner);
        }

        /// <summary>
        /// An unsnapped cursor stays where it is.
        /// </summary>
        private void FollowSnapTarget()
        {
            if (m_tCurrentSnapTarget == null)
            {
                return;
            }

            SetPositionWithGroundSnap(m_tCurrentSnapTarget.position);
        }

        /// <summary>
        /// The input is flattened and then normalized, so the speed does not depend on input
        /// strength. For example, with fMoveSpeed 10 and a delta time of 0.02, each call moves the
        /// cursor 0.2 units; input below the dead zone does not move it.
        /// </summary>
        internal void Move(Vector3 _v3MoveDirection, bool _bAreaOnTargetCenter, float _fDeltaTime)
        {
            _v3MoveDirection.y = 0;

            if (_v3MoveDirection.sqrMagnitude < m_fEntityCursorMoveDeadZone) { _v3MoveDirection = Vector3.zero; }

            else { _v3MoveDirection.Normalize(); }

            Vector3 v3NewPosition = transform.position + _v3MoveDirection * (m_cursorConstants.fMoveSpeed * _fDeltaTime);

            // The range check uses the unclamped step, so crossing the limit switches to the
            // max-range clamp in the same frame.
            bool bIsAtMaxRange = bAtMaxRange(v3NewPosition);

            v3NewPosition = v3TryClampCursorMovementDirection(v3NewPosition, _v3MoveDirection != Vector3.zero, _bAreaOnTargetCenter, bIsAtMaxRange);

            SetPositionWithGroundSnap(v3NewPosition);
        }

        /// <summary>
        /// Unlike Move, the target position is not snapped to the ground; only its rise is limited.
        /// For example, with a raycast distance of 4, a target more than 2 above the cursor keeps
        /// the current height.
        /// </summary>
        internal void MoveTo(Vector3 _v3TargetPosition, bool _bAreaOnTargetCenter)
        {
            bool bIsAtMaxRange = bAtMaxRange(_v3TargetPosition);

            _v3TargetPosition = v3TryClampCursorMovementDirection(_v3TargetPosition, _v3TargetPosition != transform.position, _bAreaOnTargetCenter, bIsAtMaxRange);

            // If the _v3TargetPosition we want to move to is too high up
            if (_v3TargetPosition.y - transform.position.y > m_fGroundSnapRaycastDistance / 2)
            {
                // Make sure it doesn't move up more
                _v3TargetPosition.y = transform.position.y;
            }

            SetPosition(_v3TargetPosition);
        }

        /// <summary>
        /// Measures full 3D distance to the owner. With a range of 15, a squared distance of 225 or
        /// more counts as at the limit.
        /// </summary>
        private bool bAtMaxRange(Vector3 _v3NewPosition)
        {
            if (!m_bGuided || !m_bUseMaxAimRange) { return false; }

            if ((_v3NewPosition - m_ownerEntity.transform.position).sqrMagnitude >= m_fMaxAimRange * m_fMaxAimRange)
            {
                return true;
            }

            return false;
        }

        private void SetPositionWithGroundSnap(Vector3 _v3Position)
        {
            // Exact float comparison: any horizontal change, however small, triggers a new
            // raycast, while vertical-only moves reuse the cached height.
            if (_v3Position.x != transform.position.x || _v3Position.z != transform.position.z)
            {
                m_fGroundSnapYPosition = fGetDesiredGroundSnapYPosition(_v3Position);
            }

            _v3Position.y = m_fGroundSnapYPosition;

            SetPosition(_v3Position);
        }

        private void SetPosition(Vector3 _v3Position)
        {
            transform.SetPositionAndRotation(_v3Position, GetTargetRotation());
        }

        private float fGetDesiredGroundSnapYPosition(Vector3 _v3TargetPosition)
        {
            // Without ground snapping the cursor height is forced to world Y 0, not kept.
            if (!bSnapToGround) { return 0; }

            // For a distance of 4 the ray starts 2 above the point and reaches 2 below it.
            _v3TargetPosition.y += m_fGroundSnapRaycastDistance / 2;

            if (!Physics.Raycast(_v3TargetPosition, Vector3.down, out RaycastHit hitInfo, m_fGroundSnapRaycastDistance, MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConstants.FloorLayer))
            {
                // On a miss the cursor keeps its current height rather than dropping.
                return transform.position.y;
            }

            return hitInfo.point.y;
        }

        /// <summary>
        /// The max-range clamp takes precedence and returns early; the target clamp applies only
        /// within range. Both keep the input height.
        /// </summary>
        private Vector3 v3TryClampCursorMovementDirection(Vector3 _v3Position, bool _bHasMoveDirection, bool _bAreaOnTargetCenter, bool _bIsAtMaxRange)
        {
            float fOriginalHeight = _v3Position.y; // Store and reset in the end for clamping reasons

            if (_bIsAtMaxRange)
            {
                // Clamp Cursor Movement Direction
                Vector3 v3Direction = _v3Position - m_ownerEntity.transform.position;

                // Clamps the 3D offset. With the owner at the origin, (20, 0, 0) and a range of 15
                // give (15, 0, 0).
                v3Direction = Vector3.ClampMagnitude(v3Direction, m_fMaxAimRange);
                Vector3 v3ClampedPosition = m_ownerEntity.transform.position + v3Direction;
                v3ClampedPosition.y = fOriginalHeight;

                return v3ClampedPosition;
            }

            if (m_bClampCursorToTarget && m_bGuided && CurrentSnapTargetEntity != null)
            {
                if (_bHasMoveDirection)
                {
                    // The offset from the target (its visual center or its root) is flattened and
                    // limited to fGuidedMaxTargetDistance, so input can only move the cursor
                    // within that circle.
                    Vector3 v3CenterPosition = _v3Position - (_bAreaOnTargetCenter ? CurrentSnapTargetEntity.tVisualCenterAnchor.position : CurrentSnapTargetEntity.transform.position);
                    v3CenterPosition.y = 0;

                    v3CenterPosition = Vector3.ClampMagnitude(v3CenterPosition, m_cursorConstants.fGuidedMaxTargetDistance);

                    _v3Position = _bAreaOnTargetCenter ? CurrentSnapTargetEntity.tVisualCenterAnchor.position + v3CenterPosition : CurrentSnapTargetEntity.transform.position + v3CenterPosition;
                }
                else
                {
                    // With no movement input, the cursor jumps straight onto the target point.
                    _v3Position = _bAreaOnTargetCenter ? CurrentSnapTargetEntity.tVisualCenterAnchor.position : CurrentSnapTargetEntity.transform.position;
                }
            }

            _v3Position.y = fOriginalHeight; // Reset to original height
            return _v3Position;
        }

        /// <summary>
        /// Requires an owner. When snapped to the owner, the cursor copies the owner's rotation;
        /// otherwise it turns horizontally to face the owner, and falls back to identity when
        /// directly above or below it.
        /// </summary>
        private Quaternion GetTargetRotation()
        {
            if (bSnappedToOwner)
            {
                return m_ownerEntity.transform.rotation;
            }

            Vector3 v3LookRotation = new Vector3(m_ownerEntity.transform.position.x - transform.position.x, 0, m_ownerEntity.transform.position.z - transform.position.z);

            if (v3LookRotation != Vector3.zero)
            {
                return Quaternion.LookRotation(v3LookRotation, Vector3.up);
            }

            return Quaternion.identity;
        }
    }
}
