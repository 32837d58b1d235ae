/*
 * Moves the entity behind the obstacle nearest to it, as seen from a target transform, and waits
 * there for a set time. OnUpdate acts as a state machine driven by three flags: scan for an
 * obstacle, walk to the hide position, hide while a real-time coroutine counts down, then report
 * success. A counter of finished hides fails the task once it reaches the configured maximum. The
 * hide point is placed on the obstacle's far side from the target and snapped onto the A* graph.
 */
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using BehaviorDesigner.Runtime;

namespace ELLEDEX.AI.BehaviorTree
{
    public class HideBehindObstacle : Action
    {
        public SharedEntity m_sharedEntity;
        public SharedTransform m_tTargetTransform;

        private Vector3 m_v3DirectionFromTargetToObstacle;
        private float m_fTargetToObstacleDistance;
        private Vector3 m_v3HidePosition;

        [SerializeField] private float m_fObstacleCheckRadius;
        [SerializeField] private int m_iHidingTimeInSec;
        /// <summary>
        /// Finished hides on this task instance. OnStart does not reset it, so once it reaches
        /// m_iMaxHideAmount every later update fails.
        /// </summary>
        private int m_iHideAmount = 0;
        [SerializeField] private int m_iMaxHideAmount;
        /// <summary>
        /// Phase flags: moving, then in hiding, then done; OnUpdate reads them in that precedence.
        /// </summary>
        [SerializeField] private bool m_bIsMovingToHidePosition;
        [SerializeField] private bool m_bIsInHiding;
        [SerializeField] private bool m_bDoneHiding;

        [SerializeField] private float m_fHidingTimer;

        [SerializeField] private LayerMask m_obstacleMask;
        [SerializeField] private Collider[] m_arObstacles;

        public override void OnStart()
        {
            if (m_sharedEntity == null)
            {
                m_sharedEntity = (SharedEntity)gameObject.GetComponent<EntityAIAgent>().Entity;
            }
            // Clears only the done flag, so a new run of the task scans again.
            m_bDoneHiding = false;
        }

        public override TaskStatus OnUpdate()
        {
            // Reaching the hide limit fails the task before any new scan is made; an empty scan
            // fails below.
            if (m_iHideAmount >= m_iMaxHideAmount)
            {
                return TaskStatus.Failure;
            }

            // While the coroutine counts down, the task keeps running and does nothing else.
            if (m_bIsInHiding)
            {
                return TaskStatus.Running;
            }

            if (m_bDoneHiding)
            {
                return TaskStatus.Success;
            }
            if (m_bIsMovingToHidePosition)
            {
                // Within 2 units of the hide position, the walk ends and the hiding countdown
                // starts.
                if (Vector3.Magnitude(m_v3HidePosition - m_sharedEntity.Value.transform.position) < 2)
                {
                    m_bIsMovingToHidePosition = false;
                    m_bIsInHiding = true;
                    StartCoroutine(HideForSeconds(m_iHidingTimeInSec));
                }
                else
                {
                    // Walks along the path as camera-relative input, the form a player's stick
                    // would give, as MoveTowardsEntityTargetPosition does; the input handler
                    // clears it each frame, so the walk stops once no more is sent.
                    EntityAIAgent aiAgent = m_sharedEntity.Value.SubComponent<EntityAIAgent>();
                    Vector3 v3MovementDelta = aiAgent.GetMovementDeltaTowardsTarget(m_v3HidePosition, m_sharedEntity.Value.fDeltaTime);
                    aiAgent.SetMovementInput(((Vector2)Camera.main.transform.InverseTransformDirection(v3MovementDelta)).normalized);
                }
            }
            else if(!m_bIsInHiding)
            {
                // Gathers every collider on the obstacle layers within m_fObstacleCheckRadius of
                // the entity.
                m_arObstacles = Physics.OverlapSphere(
                    m_sharedEntity.Value.transform.position,
                    m_fObstacleCheckRadius,
                    (int)m_obstacleMask);

                int iClosestObstacle = GetClosestObstacleIndex();
                if (iClosestObstacle < 0)
                {
                    return TaskStatus.Failure;
                }
                
                // Direction from the target to the obstacle; one unit along it past the obstacle's
                // centre lies on the side facing away from the target.
                m_v3DirectionFromTargetToObstacle = (m_arObstacles[iClosestObstacle].transform.position - m_tTargetTransform.Value.position).normalized;

                Vector3 v3Position = m_arObstacles[iClosestObstacle].transform.position + m_v3DirectionFromTargetToObstacle;

                // Clamps that point onto the bounds of the first Collider on the obstacle's
                // GameObject.
                Vector3 v3NearestPos = m_arObstacles[iClosestObstacle].GetComponent<Collider>().bounds.ClosestPoint(v3Position);
                // Snaps the point to the nearest node of the active A* graph, so the destination
                // lies on walkable ground.
                m_v3HidePosition = (Vector3)AstarPath.active.GetNearest(v3NearestPos).position;
                m_bIsMovingToHidePosition = true;
            }

            return TaskStatus.Running;
        }

        private IEnumerator HideForSeconds(int _iHidingTime)
        {
            // WaitForSecondsRealtime ignores Time.timeScale, so hiding lasts the same wall-clock
            // time when the game is slowed or paused.
            yield return new WaitForSecondsRealtime(_iHidingTime);
            Debug.Log("Hiding Time is over!!");
            m_iHideAmount++;
            m_bIsInHiding = false;
            m_bDoneHiding = true;
        }

        /// <summary>
        /// Nearest non-null obstacle by distance between centres, or -1 when the scan found none.
        /// </summary>
        private int GetClosestObstacleIndex()
        {
            int iClosestObstacle = -1;
            float distance, shortestDistance = Mathf.Infinity;
            for (int i = 0; i < m_arObstacles.Length; i++)
            {
                if (m_arObstacles[i] == null)
                {
                    continue;
                }

                distance = Vector3.Magnitude(m_arObstacles[i].transform.position - m_sharedEntity.Value.transform.position);
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    iClosestObstacle = i;
                }
            }
            return iClosestObstacle;
        }

        public override void OnDrawGizmos()
        {
            // The hide marker is skipped while the position is still at the world origin, the
            // value it holds before any scan.
            if (m_v3HidePosition != Vector3.zero)
            {
                Gizmos.DrawWireCube(m_v3HidePosition, new Vector3(1, 1, 1));
            }
            Gizmos.DrawWireSphere(m_sharedEntity.Value.transform.position, m_fObstacleCheckRadius);
        }
    }
}
