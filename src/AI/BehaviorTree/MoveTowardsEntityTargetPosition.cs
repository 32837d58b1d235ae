/*
 * Steers an AI entity toward a shared target position by feeding camera-relative movement input to
 * its EntityAIAgent. It never finishes on its own: it reports Running every update, or Failure
 * when the target is Vector3.zero. Arrival uses two squared horizontal-distance thresholds from
 * the global AI constants, and a shared flag gives hysteresis. The inner radius must be reached to
 * count as arrived, and the entity then stays arrived until it drifts past the outer radius.
 * Arrival and conditional aborts both clear the agent's movement input.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using WelroRix.Extensions;
using WelroRix.Singletons;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using System;
using UnityEngine;
using EntityMovement = ELLEDEX.Entities.EntityMovement;

namespace ELLEDEX.AI.BehaviorTree
{
    public class MoveTowardsEntityTargetPosition : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField] private SharedEntity m_entity;
        [SerializeField] private SharedEntity m_abilityTargetEntity;
        [SerializeField] private SharedEntity m_movementTargetEntity;
        [SerializeField] private SharedVector3 m_v3TargetPosition;
        [SerializeField] private SharedBool m_bReachedTargetPosition;
        [SerializeField] private SharedBool m_bDestinationCheckOnCooldown;
        [SerializeField] private SharedBool m_bReachedInnerThreshold;

        private float m_fCachedSqrMagDistanceToTarget;
        
        private float m_fInnerSuccessMovementThreshhold;
        private float m_fOuterSuccessMovementThreshhold;

        private Vector3 m_v3EntityYLessPosition;
        private Vector3 m_v3TargetYLessPosition;

        public override void OnAwake()
        {
            if (m_entity.Value == null)
            {
                // Falls back to the entity of the EntityAIAgent on this GameObject when no entity
                // was assigned.
                m_entity.Value = gameObject.GetComponent<EntityAIAgent>().Entity;
            }

            m_fInnerSuccessMovementThreshhold = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AIConstants.fInnerSuccessfulMovementThreshhold;
            m_fOuterSuccessMovementThreshhold = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AIConstants.fOuterSuccessfulMovementThreshhold;
        }

        private void ResetDestinationCheckCooldown(EntityMovement.EntityMovementPattern obj)
        {
            SetMovementInput();
        }

        /// <summary>
        /// Clears input so the last movement input does not persist after the tree aborts this
        /// branch.
        /// </summary>
        public override void OnConditionalAbort()
        {
            ResetMovementInput();
        }

        public override TaskStatus OnUpdate()
        {
            // Zero acts as "no target", so a target placed exactly at the world origin is handled
            // the same way: input is cleared and the task fails.
            if (m_v3TargetPosition.Value == Vector3.zero)
            {
                ResetMovementInput();
                return TaskStatus.Failure;
            }

            m_v3EntityYLessPosition = m_entity.Value.transform.position;
            m_v3EntityYLessPosition.y = 0;
            m_v3TargetYLessPosition = m_v3TargetPosition.Value;
            m_v3TargetYLessPosition.y = 0;

            m_fCachedSqrMagDistanceToTarget = Vector3.SqrMagnitude(m_v3TargetYLessPosition - m_v3EntityYLessPosition);

            bool bReachedInnerThreshhold = bHasReachedInnerThreshhold(m_fCachedSqrMagDistanceToTarget);
            bool bReachedOuterThreshhold = bHasReachedOuterThreshhold(m_fCachedSqrMagDistanceToTarget);

            // Leaving the outer radius drops the arrived state, so the branches below resume
            // moving.
            if (m_bReachedInnerThreshold.Value && !bReachedOuterThreshhold)
            {
                m_bReachedInnerThreshold.Value = false;
            }

            // Example with inner 1 and outer 2: while approaching at distance 1.5 the entity keeps
            // moving, and at 0.8 it arrives. Drifting back to 1.5 keeps it arrived, since 2.25 is
            // at most 4. At 2.5 the flag clears and movement resumes.
            if (m_bReachedInnerThreshold.Value)
            {
                if (bReachedOuterThreshhold)
                {
                    OnReachedTarget();
                }
            }
            else
            {
                if (bReachedInnerThreshhold)
                {
                    m_bReachedInnerThreshold.Value = true;
                    // m_bReachedTargetPosition is only ever set to true by this task, never
                    // cleared.
                    OnReachedTarget();
                }
                else
                {
                    SetMovementInput();
                }
            }

            return TaskStatus.Running;
        }

        private bool bHasReachedInnerThreshhold(float _fCachedSqrMagDistanceToTarget)
        {
            // Squares the threshold so it can be compared with the squared distance without taking
            // a square root.
            return _fCachedSqrMagDistanceToTarget <= m_fInnerSuccessMovementThreshhold * m_fInnerSuccessMovementThreshhold;
        }

        private bool bHasReachedOuterThreshhold(float _fCachedSqrMagDistanceToTarget)
        {
            return _fCachedSqrMagDistanceToTarget <= m_fOuterSuccessMovementThreshhold * m_fOuterSuccessMovementThreshhold;
        }

        private void OnReachedTarget()
        {
            ResetMovementInput();
            m_bReachedTargetPosition.Value = true;
        }

        public void SetMovementInput()
        {
            // Both positions are projected onto the plane facing the camera, so the delta is the
            // on-screen part of the planned step.
            Vector3 v3CameraForward = Camera.main.transform.forward;

            Vector3 v3CurrentPosition = Vector3.ProjectOnPlane(m_entity.Value.transform.position, v3CameraForward);

            Vector3 v3NextMovementDeltaTowardsTarget = m_entity.Value.SubComponent<EntityAIAgent>().GetMovementDeltaTowardsTarget(m_v3TargetPosition.Value, m_entity.Value.fDeltaTime);

            Vector3 v3NextProjectedPosition = Vector3.ProjectOnPlane(m_entity.Value.transform.position + v3NextMovementDeltaTowardsTarget, v3CameraForward);

            Vector3 v3ProjectedDesiredMovementDelta = v3NextProjectedPosition - v3CurrentPosition;

            // Converts the delta to camera-local axes. The Vector2 conversion keeps x and y,
            // screen right and up, and drops depth. Normalizing then leaves only direction, and a
            // zero delta stays zero.
            Vector2 v2TransformedMovementInput = Camera.main.transform.InverseTransformDirection(v3ProjectedDesiredMovementDelta);

            m_entity.Value.SubComponent<EntityAIAgent>().SetMovementInput(v2TransformedMovementInput.normalized);
        }

        private void ResetMovementInput()
        {
            m_entity.Value.SubComponent<EntityAIAgent>().ResetMovementInput();
        }
    }
}
