/*
 * Behavior Designer actions that move a boss between a ring of movement points in its second
 * phase. SetDestinationPoint picks the next point and moves the scene's destination marker there,
 * but only once the shared reached flag is set. UpdateFollowPoint then moves a follow marker
 * toward that destination, either around the arena center or in a straight line, and only while
 * the boss stands close to the marker. UpdateBossReachedDestination sets the reached flag again
 * when the boss gets near the destination, which closes the loop. The other actions set a scripted
 * target position, steer the agent toward it, and copy the agent's current target.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using ELLEDEX.Entities.SubComponents;
using WelroRix.Maths;
using ELLEDEX.Encounter;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using ELLEDEX.Entities;

namespace ELLEDEX.AI.BehaviorTree
{
    /// <summary>
    /// Chooses the next boss movement point and moves the destination marker onto it, clearing the
    /// shared reached flag so the choice is made only once per arrival.
    /// </summary>
    public class SetDestinationPoint : Action
    {
        [SerializeField]
        private SharedEntity m_bossEntity = default;
        [SerializeField]
        private SharedEncounterSceneData m_encounterSceneData = default;
        [SerializeField]
        private SharedBool m_bReachedDestinationPoint = default;
        [SerializeField]
        private SharedInt m_iCurrentDestinationIndex = default;
        [SerializeField]
        private SharedBool m_bKeepFollowPointDistanceToArenaCenter = default;
        /// <summary>
        /// Copied into the shared keep-distance flag whenever a new point is chosen, so it picks
        /// how UpdateFollowPoint travels toward that point: around the circle (true) or in a
        /// straight line (false).
        /// </summary>
        [SerializeField]
        private bool m_bShouldKeepFollowPointDistanceToArenaCenter = false;



        /// <summary>
        /// Bounds for the random index step; the upper bound is exclusive because the int overload
        /// of Random.Range is used.
        /// </summary>
        [SerializeField]
        private int m_iMinDestinationPointGenerationOffset = default;
        [SerializeField]
        private int m_iMaxDestinationPointGenerationOffset = default;
        [SerializeField]
        private bool m_bUseClosestPoint = false;
        [SerializeField]
        private bool m_bConsiderEntityTargetDirection = false;

        /// <summary>
        /// Both cached references are filled in OnAwake; the cast throws if the shared scene data
        /// is not a FinalBossPhase2SceneData.
        /// </summary>
        FinalBossPhase2SceneData m_phase2SceneData = null;
        EntityAIAgent m_agent = null;
        public override void OnAwake()
        {
            m_phase2SceneData = (FinalBossPhase2SceneData)(m_encounterSceneData.Value);
            m_agent = m_bossEntity.Value.SubComponent<EntityAIAgent>();
        }
        public override TaskStatus OnUpdate()
        {
            GenerateBossDestinationPoint();

            return TaskStatus.Success;
        }

        void GenerateBossDestinationPoint()
        {
            // Returns without doing anything until another task reports arrival, so the
            // destination stays put while the boss is still on its way.
            if (!m_bReachedDestinationPoint.Value)
            {
                return;
            }

            int iIndex = m_iCurrentDestinationIndex.Value;
            if(m_bUseClosestPoint && m_agent.EntityTarget != null)
            {
                // Picks the point nearest the target; without a target the offset step below is
                // used instead.
                iIndex = IGetClosestDestinationPoint(m_agent.EntityTarget.transform.position, -1);
            }
            else
            {
                int iOffsetDirection;
                if (m_bConsiderEntityTargetDirection && m_agent.EntityTarget != null)
                {
                    iOffsetDirection = iGetDirectionToEntityTarget();
                }
                else
                {
                    // The int overload of Random.Range yields -1, 0 or 1, and Mathf.Sign maps 0 to
                    // 1, so the direction is always -1 or +1.
                    iOffsetDirection = (int)Mathf.Sign(Random.Range(-1, 2));
                }

                // With min 1 and max 3 this gives 1 or 2; when min equals max it simply returns
                // min.
                int iDestinationPointGenerationOffset = Random.Range(m_iMinDestinationPointGenerationOffset, m_iMaxDestinationPointGenerationOffset);

                // The index is shifted by direction times offset, with the point count as the
                // bound. Example: index 2, direction -1, offset 2 asks for a move to index 0.
                MathHelper.ModifyZeroBasedIndex(ref iIndex, iOffsetDirection * iDestinationPointGenerationOffset, m_phase2SceneData.arBossMovementPoints.Length);

            }
            // The marker takes the chosen point's full position, including height; the index is
            // stored so the next pick starts from here.
            m_phase2SceneData.TDestinationPoint.transform.position = m_phase2SceneData.arBossMovementPoints[iIndex].position;
            m_iCurrentDestinationIndex.Value = iIndex;
            // Clearing the flag holds off the next pick until UpdateBossReachedDestination sets it
            // again.
            m_bReachedDestinationPoint.Value = false;
            m_bKeepFollowPointDistanceToArenaCenter.Value = m_bShouldKeepFollowPointDistanceToArenaCenter;
        }




        /// <summary>
        /// Returns +1 or -1 depending on whether the point nearest the target, ignoring the current
        /// point, has a higher or lower index. Example: current 3, nearest 5 gives +1, nearest 1
        /// gives -1. With a single point the nearest falls back to 0, and the sign of 0 is 1.
        /// </summary>
        int iGetDirectionToEntityTarget()
        {
            return (int)Mathf.Sign(IGetClosestDestinationPoint(m_agent.EntityTarget.transform.position, m_iCurrentDestinationIndex.Value) - m_iCurrentDestinationIndex.Value);
        }

        /// <summary>
        /// Linear search by squared distance on the XZ plane; pass -1 to skip no index. Strict &lt;
        /// keeps the lowest index on ties, and an empty array or an ignored single point returns 0.
        /// </summary>
        int IGetClosestDestinationPoint(Vector3 _v3FromPosition, int _iIgnoreIndex)
        {
            Vector3 v3Position = _v3FromPosition;
            v3Position.y = 0;
            int iClosestIndex = 0;
            float fMagnitude;
            float fMinMagnitude = Mathf.Infinity;
            for (int i = 0; i < m_phase2SceneData.arBossMovementPoints.Length; i++)
            {
                if (_iIgnoreIndex != i)
                {
                    Vector3 v3CheckPosition = m_phase2SceneData.arBossMovementPoints[i].position;
                    v3CheckPosition.y = 0;
                    fMagnitude = (v3CheckPosition - v3Position).sqrMagnitude;
                    if (fMagnitude < fMinMagnitude)
                    {
                        iClosestIndex = i;
                        fMinMagnitude = fMagnitude;
                    }
                }
            }
            return iClosestIndex;
        }
    }


    /// <summary>
    /// Moves the follow marker one step toward the destination marker each tick, but only while the
    /// boss is within range of the follow marker.
    /// </summary>
    public class UpdateFollowPoint : Action
    {
        [SerializeField]
        private SharedEntity m_bossEntity = default;
        [SerializeField]
        private SharedEncounterSceneData m_encounterSceneData = default;
        [SerializeField]
        private SharedBool m_bReachedDestinationPoint = default;
        [SerializeField]
        private SharedBool m_bKeepFollowPointDistanceToArenaCenter = default;

        /// <summary>
        /// Compared with a squared distance, so 1.5 allows a planar distance of about 1.22 units.
        /// </summary>
        [SerializeField]
        private float m_fSqrMinDistanceToBoss = 1.5f;

        FinalBossPhase2SceneData m_phase2SceneData = null;
        float m_fDistanceToArenaCenter = 0;
        float m_fFollowPointSpeed = 0;
        public override void OnAwake()
        {
            m_phase2SceneData = (FinalBossPhase2SceneData)(m_encounterSceneData.Value);
            // Point 0's distance to the arena center is used as the radius of the circle the
            // follow marker travels on.
            m_fDistanceToArenaCenter = (m_phase2SceneData.arBossMovementPoints[0].position - m_phase2SceneData.tArenaCenter.position).magnitude;
            m_fFollowPointSpeed = fGetFollowPointSpeed(m_bossEntity.Value.DataSheet.MovementPattern.fMovementSpeed);



            // Turns the boss's linear speed into degrees per second around that circle. Example:
            // radius 10 gives a circumference of about 62.83; at speed 5 one lap takes about 12.57
            // s, so the result is about 28.6 degrees per second. A speed of 0 returns 0 and avoids
            // dividing by zero.
            float fGetFollowPointSpeed(float _fBossSpeed)
            {
                if (_fBossSpeed == 0) 
                    return 0;

                float fCircleCircumference = 2 * m_fDistanceToArenaCenter * Mathf.PI;

                return 360.0f / (fCircleCircumference / _fBossSpeed);
            }
        }

        /// <summary>
        /// Compares on the XZ plane only, so height differences between the boss and the marker are
        /// ignored.
        /// </summary>
        bool bInBossRange()
        {
            Vector3 v3BossPos = m_bossEntity.Value.transform.position;
            v3BossPos.y = 0;
            Vector3 v3FollowPointPos = m_phase2SceneData.TFollowPoint.position;
            v3FollowPointPos.y = 0;
            if ((v3BossPos - v3FollowPointPos).sqrMagnitude <= m_fSqrMinDistanceToBoss)
            {
                return true;
            }
            return false;
        }
        public override TaskStatus OnUpdate()
        {
            // The marker waits whenever the boss is not close to it, so it never runs far ahead of
            // the boss.
            if (!bInBossRange()) return TaskStatus.Success;

            if (m_bKeepFollowPointDistanceToArenaCenter.Value)
            {
                Vector3 v3MovDirection = v3GetMovementDirection();

                // Both angles are measured from point 0's direction around the world up axis and
                // brought into [0, 360).
                Vector3 v3BossPos = m_phase2SceneData.arBossMovementPoints[0].position - m_phase2SceneData.tArenaCenter.position;
                Vector3 v3DestinationPoint = m_phase2SceneData.TDestinationPoint.position - m_phase2SceneData.tArenaCenter.position;
                float fBossPointAngle = Vector3.SignedAngle(v3BossPos, v3DestinationPoint, Vector3.up);
                if (fBossPointAngle < 0)
                {
                    fBossPointAngle += 360;
                }

                Vector3 v3FollowPointPos = m_phase2SceneData.TFollowPoint.position - m_phase2SceneData.tArenaCenter.position;
                float fFollowPointAngle = Vector3.SignedAngle(v3BossPos, v3FollowPointPos, Vector3.up);
                if (fFollowPointAngle < 0)
                {
                    fFollowPointAngle = fFollowPointAngle + 360;
                }


                float fAngleBetweenPoints = fBossPointAngle - fFollowPointAngle;


                float fFollowAngleForSpeed = fAngleBetweenPoints;
                // If the raw difference is more than half a turn, the target angle is moved to the
                // other side so the step goes the short way. Example: destination 350, follow 10
                // gives a difference of 340; this becomes -340, so the target is -330 and the
                // marker moves downward from 10 through 0. Angles are recomputed every tick, so
                // only the direction of this step matters.
                if (Mathf.Abs(fFollowAngleForSpeed) > 180)
                {
                    fFollowAngleForSpeed = -Mathf.Sign(fAngleBetweenPoints) * (Mathf.Abs(fFollowAngleForSpeed) % 360);
                    fBossPointAngle = fFollowPointAngle + fFollowAngleForSpeed;
                }

                // Moves by at most speed times deltaTime degrees, so the marker stops exactly on
                // the destination angle instead of overshooting it.
                float fAngle = Mathf.MoveTowards(fFollowPointAngle, fBossPointAngle, m_fFollowPointSpeed * Time.deltaTime);

                // Rotating point 0's offset keeps the marker on the circle at point 0's radius and
                // height relative to the center.
                m_phase2SceneData.TFollowPoint.position = m_phase2SceneData.tArenaCenter.position + Quaternion.Euler(0, fAngle, 0) * v3BossPos;
            }
            else
            {
                Vector3 v3MovDirection = v3GetMovementDirection();
                // Steps the marker exactly one world unit per update along the straight line to
                // the destination.
                m_phase2SceneData.TFollowPoint.position += v3MovDirection;
            }
            return TaskStatus.Success;


            Vector3 v3GetMovementDirection()
            {
                return (m_phase2SceneData.TDestinationPoint.position - m_phase2SceneData.TFollowPoint.position).normalized;
            }
        }
    }

    /// <summary>
    /// Snaps the follow marker onto the destination marker when the flag is set; otherwise it does
    /// nothing. It succeeds in both cases.
    /// </summary>
    public class TeleportFollowPoint : Action
    {
        [SerializeField]
        private SharedEncounterSceneData m_encounterSceneData = default;
        [SerializeField]
        private bool m_bTeleportToDestinationPoint = false;

        FinalBossPhase2SceneData m_phase2SceneData = null;
        public override void OnAwake()
        {
            m_phase2SceneData = (FinalBossPhase2SceneData)(m_encounterSceneData.Value);
        }
        public override TaskStatus OnUpdate()
        {
            if (m_bTeleportToDestinationPoint)
            {
                m_phase2SceneData.TFollowPoint.transform.position = m_phase2SceneData.TDestinationPoint.transform.position;
            }


            return TaskStatus.Success;
        }
    }

    /// <summary>
    /// Reports Running until the boss is within the inner movement threshold of the destination
    /// marker, measured on the XZ plane. Once that happens it sets the reached and keep-distance
    /// flags.
    /// </summary>
    public class UpdateBossReachedDestination : Action
    {
        [SerializeField]
        private SharedEntity m_bossEntity = default;
        [SerializeField]
        private SharedBool m_bReachedDestinationPoint = default;
        [SerializeField]
        private SharedEncounterSceneData m_encounterSceneData = default;
        [SerializeField]
        private SharedBool m_bKeepFollowPointDistanceToArenaCenter = default;

        float m_fCachedSqrMagDistanceToTarget = 0;
        float m_fInnerSuccessMovementThreshhold = 0;
        Vector3 m_v3BossNoY = Vector3.zero;
        Vector3 m_v3TargetYLessPosition = Vector3.zero;

        FinalBossPhase2SceneData m_phase2SceneData = null;
        public override void OnAwake()
        {
            m_phase2SceneData = (FinalBossPhase2SceneData)(m_encounterSceneData.Value);
            // The game-wide inner threshold is read once on awake, so later changes to the
            // constant do not reach an existing task.
            m_fInnerSuccessMovementThreshhold = ELLEDEX.GameConstants.GameConstants.Instance.AIConstants.fInnerSuccessfulMovementThreshhold;
        }
        public override TaskStatus OnUpdate()
        {
            m_v3BossNoY = m_bossEntity.Value.transform.position;
            m_v3BossNoY.y = 0;
            m_v3TargetYLessPosition = m_phase2SceneData.TDestinationPoint.position;
            m_v3TargetYLessPosition.y = 0;

            m_fCachedSqrMagDistanceToTarget = Vector3.SqrMagnitude(m_v3TargetYLessPosition - m_v3BossNoY);

            if(bHasReachedInnerThreshhold(m_fCachedSqrMagDistanceToTarget))
            {
                m_bReachedDestinationPoint.Value = true;
                // Arrival also switches the follow marker back to circle mode, whatever
                // SetDestinationPoint last wrote.
                m_bKeepFollowPointDistanceToArenaCenter.Value = true;
            }

            // The check uses the shared flag and not only this tick's distance, so once the flag
            // is set this task keeps succeeding until SetDestinationPoint clears it.
            if(!m_bReachedDestinationPoint.Value)
            {
                return TaskStatus.Running;
            }

            return TaskStatus.Success;
        }

        bool bHasReachedInnerThreshhold(float _fCachedSqrMagDistanceToTarget)
        {
            return _fCachedSqrMagDistanceToTarget <= m_fInnerSuccessMovementThreshhold * m_fInnerSuccessMovementThreshhold;
        }
    }



    /// <summary>
    /// Writes a scripted target position into a shared vector and into the agent's current movement
    /// target. If no scripted transform is set, both keep their previous values and the task still
    /// succeeds.
    /// </summary>
    public class SetScriptedTargetPosition : Action
    {
        [SerializeField]
        private SharedEntity m_bossEntity = default;
        [SerializeField]
        private SharedTransform m_tScriptedTarget = default;
        [SerializeField]
        private SharedVector3 m_v3TargetPosition = default;
        [SerializeField]
        private bool m_bSearchForNode = false;

        private EntityAIAgent m_agent = null;
        public override void OnAwake()
        {
            m_agent = m_bossEntity.Value.SubComponent<EntityAIAgent>();
        }
        public override TaskStatus OnUpdate()
        {
            if (m_tScriptedTarget.Value != null)
            {
                // With node search on, the position comes from the agent path's DestinationCheck
                // for this boss and transform; otherwise the transform's position is used as it
                // is.
                m_v3TargetPosition.Value = m_bSearchForNode ? m_agent.AgentPath.DestinationCheck(m_bossEntity.Value, m_tScriptedTarget.Value) : m_tScriptedTarget.Value.position;
                m_agent.v3CurrentTaskMovementTarget = m_v3TargetPosition.Value;
            }
            return TaskStatus.Success;
        }
    }

    /// <summary>
    /// Copies the boss agent's current target into a shared entity each tick; the copy is null when
    /// the agent has no target.
    /// </summary>
    public class GetBossAbilityTarget : Action
    {
        [SerializeField]
        private SharedEntity m_bossEntity = default;
        [SerializeField]
        private SharedEntity m_abilityTargetEntity = default;

        public override TaskStatus OnUpdate()
        {
            m_abilityTargetEntity.Value = m_bossEntity.Value.SubComponent<EntityAIAgent>().EntityTarget;
            return TaskStatus.Success;
        }
    }

    /// <summary>
    /// Steers the boss toward a shared target position with hysteresis: it stops once inside the
    /// inner threshold and only starts moving again after leaving the outer one.
    /// </summary>
    public class MoveTowardsScriptedTarget : Action
    {
        [SerializeField]
        private SharedEntity m_bossEntity = default;
        [SerializeField]
        private SharedVector3 m_v3TargetPosition = default;

        EntityAIAgent m_agent = null;
        float m_fCachedSqrMagDistanceToTarget = 0;
        float m_fInnerSuccessMovementThreshhold = 0;
        float m_fOuterSuccessMovementThreshhold = 0;

        Vector3 m_v3EntityYLessPosition = Vector3.zero;
        Vector3 m_v3TargetYLessPosition = Vector3.zero;
        bool m_bReachedInnerThreshold = false;
        public override void OnAwake()
        {
            m_agent = m_bossEntity.Value.SubComponent<EntityAIAgent>();
            m_fInnerSuccessMovementThreshhold = ELLEDEX.GameConstants.GameConstants.Instance.AIConstants.fInnerSuccessfulMovementThreshhold;
            m_fOuterSuccessMovementThreshhold = ELLEDEX.GameConstants.GameConstants.Instance.AIConstants.fOuterSuccessfulMovementThreshhold;
        }
        public override TaskStatus OnUpdate()
        {
            void OnReachedTarget() { ResetMovementInput(); }
            // A zero vector means there is no target: movement input is cleared and the task stays
            // Running.
            if (m_v3TargetPosition.Value == Vector3.zero)
            {
                ResetMovementInput();
                return TaskStatus.Running;
            }

            m_v3EntityYLessPosition = m_bossEntity.Value.transform.position;
            m_v3TargetYLessPosition = m_v3TargetPosition.Value;
            m_v3EntityYLessPosition.y = m_v3TargetYLessPosition.y = 0;
            m_fCachedSqrMagDistanceToTarget = Vector3.SqrMagnitude(m_v3TargetYLessPosition - m_v3EntityYLessPosition);

            bool bInnerThreshold = bHasReachedInnerThreshhold(m_fCachedSqrMagDistanceToTarget);
            bool bOuterThreshold = bHasReachedOuterThreshhold(m_fCachedSqrMagDistanceToTarget);
            // The latch is released only after leaving the outer radius. Example: with inner 0.5
            // and outer 1.5, arriving at 0.4 latches and stops; drifting to 1.0 keeps input
            // cleared; at 2.0 the latch is released and movement resumes.
            if (m_bReachedInnerThreshold && !bOuterThreshold)
            {
                m_bReachedInnerThreshold = false;
            }

            if (m_bReachedInnerThreshold)
            {
                if (bOuterThreshold)
                {
                    OnReachedTarget();
                }
            }
            else if (bInnerThreshold)
            {
                // Latching here means small drift inside the outer radius no longer restarts
                // movement.
                m_bReachedInnerThreshold = true;
                OnReachedTarget();
            }
            else
            {
                Vector3 v3Destination = m_v3TargetPosition.Value;
                v3Destination.y = 0;
                Vector3 v3EntityPos = m_bossEntity.Value.transform.position;
                v3Destination.y = 0;

                Vector3 v3DirectionToDestination = (v3Destination - v3EntityPos).normalized;
                // The XZ direction is passed as a world-space Vector3 with its height cleared.
                Vector3 v3Input = new Vector3(v3DirectionToDestination.x, 0, v3DirectionToDestination.z);

                SetMovementInput(v3Input);
            }
            return TaskStatus.Success;
        }

        void ResetMovementInput()
        {
            m_agent.ResetMovementInput();
        }
        bool bHasReachedInnerThreshhold(float _fCachedSqrMagDistanceToTarget)
        {
            return _fCachedSqrMagDistanceToTarget <= m_fInnerSuccessMovementThreshhold * m_fInnerSuccessMovementThreshhold;
        }

        bool bHasReachedOuterThreshhold(float _fCachedSqrMagDistanceToTarget)
        {
            return _fCachedSqrMagDistanceToTarget <= m_fOuterSuccessMovementThreshhold * m_fOuterSuccessMovementThreshhold;
        }

        /// <summary>
        /// Turns a world direction into camera-relative 2D input. Both the entity position and the
        /// point one direction-step ahead are projected onto the plane facing the camera, the
        /// difference is taken into camera space, and its x and y become the input, then
        /// normalized.
        /// </summary>
        void SetMovementInput(Vector3 _v3DirectionToTarget)
        {
            Vector3 v3CamForward = Camera.main.transform.forward;

            Vector3 v3EntityPlanePos = Vector3.ProjectOnPlane(m_bossEntity.Value.transform.position, v3CamForward);
            Vector3 v3PointToTarget = _v3DirectionToTarget;
            Vector3 v3DirectionToTarget = (Vector3.ProjectOnPlane(m_bossEntity.Value.transform.position + v3PointToTarget, v3CamForward)) - v3EntityPlanePos;

            // The cast to Vector2 drops the camera-space z, which is zero after the projection.
            Vector2 v2InputDirection = (Vector2)Camera.main.transform.InverseTransformDirection(v3DirectionToTarget);

            m_agent.SetMovementInput(v2InputDirection.normalized);
        }
    }


}
