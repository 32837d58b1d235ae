/*
 * Moves an entity along an A* path with RVO local avoidance, and separately picks a destination
 * node on a grid graph by penalty score. Awake hooks the seeker callback. OnUpdate advances a
 * timer, and v3CalculatePathAndGetDirectionalDelta starts a new path request once the timer
 * reaches m_fPathUpdateInterval and no request is pending. OnPathCalculated claims the result, and
 * GetWaypoint picks the waypoint to resume from. Each movement call then advances waypoints, hands
 * an RVO target to the controller and returns its movement delta. DestinationCheck scores every
 * walkable node reachable from the agent and returns a random one among the lowest scores;
 * SetEntity must run before movement, since those paths read m_entity.
 */
using System;
using System.Collections.Generic;
using ELLEDEX.AI.Behaviors.Movement;
using ELLEDEX.Entities.SubComponents;
using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;
using UnityEngine.AI;

namespace ELLEDEX.Entities.AI
{
    public class AgentPath : MonoBehaviour
    {
        public Seeker Seeker => m_seeker;
        
        private Entity m_entity;
        [SerializeField] private Seeker m_seeker;

        /// <summary>
        /// Index into the AstarPath graph list; it is 0 until SetWalkableGraph changes it, and
        /// UpdateActiveGraph resolves ActiveGraph from it.
        /// </summary>
        public int iActiveGraphIndex { get; private set; }
        public GridGraph ActiveGraph { get; private set; }

        [SerializeField] private bool m_bShowPenaltyValues;
        public bool bShowPenaltyValues => m_bShowPenaltyValues;
        /// <summary>
        /// Parallel to liDebugPenaltiesIndices: entry k is the rounded penalty sum of the node
        /// whose index is at position k there.
        /// </summary>
        public List<float> m_liDebugPenalties { get; } = new List<float>();
        public List<int> liDebugPenaltiesIndices { get; } = new List<int>();
        /// <summary>
        /// Number of valid leading entries in arLowestPenaltiesIndices; DestinationCheck draws its
        /// random pick from these.
        /// </summary>
        private int iSavedPenaltyIndices;
        
        /// <summary>
        /// Used for the GetNearest lookups in DestinationCheck so that only walkable nodes are
        /// returned; its graphMask is filled in by UpdateActiveGraph or SetWalkableGraph.
        /// </summary>
        private NNConstraint m_nodeSearchabilityConstraint = new NNConstraint()
        {
            constrainWalkability = true,
            walkable = true,
            constrainTags = false,
            constrainDistance = false,
        };

        //Scoring of target grid nodes
        private NNInfo m_agentNode;
        private NNInfo m_targetNode;
        /// <summary>
        /// Node indices whose penalty sum equals the lowest one; slot 0 is written by GetBestScore,
        /// and CompareRemainingScoresToBest adds more until all 512 slots are used.
        /// </summary>
        private int[] arLowestPenaltiesIndices = new int[512];
        private int iLowestPenaltyIndex;
        /// <summary>
        /// Scratch values for the scoring passes; DestinationCheck resets the sums to infinity
        /// before each run.
        /// </summary>
        private float m_fCurrentPenalty = Mathf.Infinity;
        private float fAgentToNodePenalty = Mathf.Infinity;
        private float fTargetToNodePenalty = Mathf.Infinity;
        private float fPenaltySum = Mathf.Infinity;
        private float fLowestPenalty = Mathf.Infinity;
        
        //Pathfinding
        private bool m_bClaimedPath;
        /// <summary>
        /// False while a seeker request is in flight so the timer cannot start a second one;
        /// OnPathCalculated sets it back.
        /// </summary>
        private bool m_bCanSearchAgain = true;
        public Path Path { get; private set; }
        private List<Vector3> m_liVectorPath = new List<Vector3>();
        private int m_iCurrentWaypoint;
        /// <summary>
        /// Distance within which a waypoint counts as reached; it is also the sampling step in
        /// GetWaypoint and the look-ahead radius for the steering point.
        /// </summary>
        [SerializeField] private float m_fMoveNextDist = 1;
        /// <summary>
        /// Once the remaining path length falls below this, the speed cap scales down linearly.
        /// </summary>
        [SerializeField] private float m_fSlowDownDistance = 1; 
        [SerializeField] private float m_fPathUpdateInterval;
        private float m_fInternalPathCalculationTimer;
        private Vector3 v3Waypoint;
        private float m_fRemainingDistance;
        private Vector3 v3RvoTarget;
        
        //LocalAvoidance
        public RVOController RvoController { get; private set; }
        /// <summary>
        /// The controller's original collidesWith layers, kept so SetLocalAvoidanceEnabled can
        /// restore them after setting 0.
        /// </summary>
        private RVOLayer m_layerCache;

        #region Init
        private void Awake()
        {
            // Requires an RVOController on the same GameObject; its layers are cached before
            // anything can clear them.
            RvoController = GetComponent<RVOController>();
            m_layerCache = RvoController.collidesWith;
            
            // Defaults: graph 0 only and tag 0 only, until the Set/Add methods change them.
            m_seeker.graphMask = 1 << 0;
            m_seeker.pathCallback += OnPathCalculated;
            
            SetWalkableTag(0);
        }

        private void OnDestroy()
        {
            m_seeker.pathCallback -= OnPathCalculated;
            ActiveGraph = null;
        }
        #endregion
        
        /// <summary>
        /// Cancels any pending request and releases the claimed path, so no callback or claim
        /// outlives the entity.
        /// </summary>
        internal void OnBeforeEntityDestroyed()
        {
            m_seeker.CancelCurrentPathRequest(true);
            ReleasePath();
        }

        internal void UpdateActiveGraph()
        {
            if (AstarPath.active == null) return;
            // The cast throws if the graph at this index is not a GridGraph.
            ActiveGraph = (GridGraph) AstarPath.active.data.graphs[iActiveGraphIndex];
            m_nodeSearchabilityConstraint.graphMask = 1 << iActiveGraphIndex;
        }

        public event Action PathCalculationFailedEvent;

        /// <summary>
        /// Must be called every frame, or the path-update interval never elapses and paths are
        /// never recalculated.
        /// </summary>
        public void OnUpdate(float _fDeltaTime)
        {
            m_fInternalPathCalculationTimer += _fDeltaTime;
        }
        
        public void SetLocalAvoidanceEnabled(bool _bEnabled)
        {
            // A mask of 0 means the agent avoids no layers.
            RvoController.collidesWith = (_bEnabled ? m_layerCache : 0);
        }

        public void SetEntity(Entity _entity)
        {
            m_entity = _entity;
        }
        
        
    #region PATHFINDING
        /// <summary>
        /// Only an error already present on the returned path is caught here; later failures are
        /// reported through OnPathCalculated, which raises the same event.
        /// </summary>
        private void RecalculatePath(Entity _entity, Vector3 _v3TargetPosition)
        {
            m_bCanSearchAgain = false;
            var path = m_seeker.StartPath(_entity.transform.position, _v3TargetPosition, null, m_seeker.graphMask);
            if (path.error)
            {
                Debug.LogWarning($"Path calc failed of entity {_entity} failed.");
                PathCalculationFailedEvent?.Invoke();
            }
        }

        public void SetRvoTarget(Vector3 _v3TargetPoint, float _fMovementSpeed, float _fMaxMovementSpeed)
        {
            RvoController.SetTarget(_v3TargetPoint, _fMovementSpeed, _fMaxMovementSpeed);
        }

        public Vector3 GetMovementDeltaTowardsTarget(Vector3 _v3TargetPosition, float _fMovementSpeed,
            float _fMaxMovementSpeed, float _fDeltaTime)
        {
            return v3CalculatePathAndGetDirectionalDelta(_v3TargetPosition, _fMovementSpeed, _fMaxMovementSpeed, _fDeltaTime);
        }

        /// <summary>
        /// Releases the previous path before the new one is stored, so at most one path is claimed
        /// at a time.
        /// </summary>
        private void OnPathCalculated(Path _path)
        {
            ABPath newPath = _path as ABPath;

            m_bCanSearchAgain = true;

            ReleasePath();

            if (_path.error)
            {
                //No path found or cancelled
                m_iCurrentWaypoint = 0;
                // A null list makes the movement method take its no-path branch, which pins the
                // RVO target to the entity's own position.
                m_liVectorPath = null;

                PathCalculationFailedEvent?.Invoke();
                return;
            }
            Path = newPath;
            ClaimPath(newPath);
            GetWaypoint(newPath);
        }
        
        private void ClaimPath(ABPath _path)
        {
            // Claiming keeps the path's vectorPath from being recycled while this component still
            // reads it.
            _path.Claim(this);
            m_bClaimedPath = true;
        }

        private void ReleasePath()
        {
            if (Path != null && m_bClaimedPath)
            {
                Path.Release(this);
                m_bClaimedPath = false;
                Path = null;
            }
        }

        /// <summary>
        /// The agent keeps moving while a path is computed, so this skips waypoints it has already
        /// passed. It samples points every m_fMoveNextDist along the gap between the path's start
        /// and the agent's current position. For each point it moves forward past waypoints that
        /// lie within m_fMoveNextDist of that point.
        /// </summary>
        private void GetWaypoint(ABPath _abPath)
        {
            Vector3 pathStartPoint = _abPath.originalStartPoint;
            Vector3 v3AgentPosition = m_entity.transform.position;
            
            // Heights are zeroed so only horizontal drift counts.
            pathStartPoint.y = v3AgentPosition.y = 0;

            var fRecalculationDifference = (pathStartPoint - v3AgentPosition).magnitude;

            m_iCurrentWaypoint = 0;

            m_liVectorPath = _abPath.vectorPath;

            // A step that is zero, negative or NaN would never advance the loop, so waypoint
            // skipping is left out.
            if (!(m_fMoveNextDist > 0)) return;
            for (float fCurrentDistance = 0; fCurrentDistance <= fRecalculationDifference; fCurrentDistance += m_fMoveNextDist)
            {
                // Paired with the increment in the do-while, so each new sample point rechecks the
                // waypoint the last sample stopped on.
                m_iCurrentWaypoint--;

                // The sample point lies fCurrentDistance along the start-to-agent segment. With a
                // step of 1 and a gap of 2.5, the points fall at distances 0, 1 and 2.
                Vector3 v3CurrentPointOnVector = Vector3.MoveTowards(pathStartPoint, v3AgentPosition, fCurrentDistance);
                v3CurrentPointOnVector.y = 0;

                Vector2 offset2D;
                // Stops at the last waypoint, so the index never goes past Count - 1.
                do
                {
                    m_iCurrentWaypoint++;
                    v3Waypoint = m_liVectorPath[m_iCurrentWaypoint];
                    offset2D = RvoController.To2D(v3CurrentPointOnVector - v3Waypoint);

                } while (offset2D.sqrMagnitude < m_fMoveNextDist * m_fMoveNextDist && m_iCurrentWaypoint != m_liVectorPath.Count - 1);
            }
        }
        
        //Determine movement with local avoidance
        public Vector3 v3CalculatePathAndGetDirectionalDelta(Vector3 _v3TargetPosition, float _fMovementSpeed , float _fMaxMovementSpeed, float _fDeltaTime)
        {
            // A new request starts only when the interval has passed and no earlier request is
            // still pending.
            if (m_fInternalPathCalculationTimer >= m_fPathUpdateInterval && m_bCanSearchAgain)
            {
                RecalculatePath(m_entity, _v3TargetPosition);
                m_fInternalPathCalculationTimer = 0;
            }

            var v3MovementTargetPoint = m_entity.transform.position;
            var v3MovementDelta = Vector3.zero;
            // With no path, the RVO target is set to the entity's own position so the controller
            // holds it in place.
            if (m_liVectorPath == null || m_liVectorPath.Count == 0)
            {
                SetRvoTarget(m_entity.transform.position, _fMovementSpeed, _fMaxMovementSpeed);
                return Vector3.zero;
            }
            try
            {
                // Advances past waypoints within m_fMoveNextDist horizontally; the last waypoint
                // is not passed unless it is also the first one.
                while (true)
                {
                    if (RvoController.To2D(v3MovementTargetPoint - m_liVectorPath[m_iCurrentWaypoint]).sqrMagnitude < m_fMoveNextDist * m_fMoveNextDist &&
                        (m_iCurrentWaypoint != m_liVectorPath.Count - 1 || m_iCurrentWaypoint == 0))
                    {
                        m_iCurrentWaypoint++;

                        continue;
                    }
                    break;
                }

                Vector3 currentStartWaypoint = m_liVectorPath[m_iCurrentWaypoint];
                Vector3 currentDestination;

                // Aims at the point where a circle of radius m_fMoveNextDist around the agent
                // crosses the segment from the previous waypoint to the current one. The factor is
                // clamped to that segment, which smooths corners.
                if (m_iCurrentWaypoint > 0)
                {
                    Vector3 prevWaypoint = m_liVectorPath[(m_iCurrentWaypoint-1)];
                    float factor = VectorMath.LineCircleIntersectionFactor(RvoController.To2D(m_entity.transform.position), RvoController.To2D(prevWaypoint), RvoController.To2D(currentStartWaypoint), m_fMoveNextDist);
                    factor = Mathf.Clamp01(factor);
                    currentDestination = Vector3.Lerp(prevWaypoint, currentStartWaypoint, factor);
                }
                else
                {
                    currentDestination = currentStartWaypoint;
                }

                // Remaining distance is agent to steering point, plus steering point to the
                // current waypoint, plus the length of every later segment, all measured
                // horizontally.
                m_fRemainingDistance = RvoController.To2D(currentDestination - v3MovementTargetPoint).magnitude + RvoController.To2D(currentDestination - currentStartWaypoint).magnitude;
                for (int i = m_iCurrentWaypoint; i < m_liVectorPath.Count - 1; i++)
                {
                    m_fRemainingDistance +=
                        RvoController.To2D(m_liVectorPath[i + 1] - m_liVectorPath[i]).magnitude;
                }

                // The target lies in the direction of the steering point, at a distance equal to
                // the whole remaining path. The controller therefore steers toward the look-ahead
                // point but sees the true distance left.
                v3RvoTarget = (currentDestination - v3MovementTargetPoint).normalized * m_fRemainingDistance + v3MovementTargetPoint;

                // Example: 0.5 remaining, slow-down distance 1 and max speed 4 give a cap of 2; at
                // 1 or more remaining, the full 4 applies.
                var fMaxSpeed = Mathf.Clamp01(m_fRemainingDistance / m_fSlowDownDistance) * _fMaxMovementSpeed;
                
                Debug.DrawLine(transform.position, currentDestination, Color.red);

                // The delta is taken before SetRvoTarget, so it reflects the target set on the
                // previous call.
                v3MovementDelta = RvoController.CalculateMovementDelta(_fDeltaTime);

                SetRvoTarget(v3RvoTarget, fMaxSpeed, _fMaxMovementSpeed);
            }
            catch (Exception _exc)
            {
                Debug.LogError(_exc);
                v3MovementDelta = Vector3.zero;
            }

            return v3MovementDelta;
        }

        public void SetWalkableTag(int _iShiftValue)
        {
            // Replaces the whole mask, so only this one tag is traversable.
            m_seeker.traversableTags = 1 << _iShiftValue;
        }

        public void AddWalkableTag(int _iShiftValue)
        {
            m_seeker.traversableTags |= (1 << _iShiftValue);
        }
        public void RemoveWalkableTag(int _iShiftValue)
        {
            // XOR flips the bit: it clears a tag that is set, but sets one that was not.
            m_seeker.traversableTags ^=  1 << _iShiftValue;
        }

        public void SetWalkableGraph(int _iShiftValue)
        {
            // Also updates the node-search constraint, but only while an AstarPath instance
            // exists; otherwise UpdateActiveGraph must apply it later.
            m_seeker.graphMask = 1 << _iShiftValue;
            iActiveGraphIndex = _iShiftValue;
            if (AstarPath.active != null)
            {
                ActiveGraph = (GridGraph)AstarPath.active.data.graphs[_iShiftValue];
                m_nodeSearchabilityConstraint.graphMask = m_seeker.graphMask;
            }
        }
    #endregion

    #region Tra
        /// <summary>
        /// Needs AstarPath.active and ActiveGraph to be set. It scores the nodes in two passes,
        /// then picks at random among those tied for the lowest penalty sum.
        /// </summary>
        public Vector3 DestinationCheck(Entity _agentEntity, Transform _tTarget)
        {

            AIBehaviourPreset.AIBehaviourPresetData aIBehaviourPresetData = _agentEntity.SubComponent<EntityAIAgent>().CurrentBehaviourPreset.BehaviourPresetData;

            fAgentToNodePenalty = fTargetToNodePenalty = fPenaltySum = fLowestPenalty = Mathf.Infinity;

            iLowestPenaltyIndex = iSavedPenaltyIndices = 0;

            if (m_bShowPenaltyValues)
            {
                m_liDebugPenalties.Clear();
                liDebugPenaltiesIndices.Clear();
            }

            m_agentNode = AstarPath.active.GetNearest(_agentEntity.transform.position, m_nodeSearchabilityConstraint);

            // The target node is looked up only when a target is given and is not the agent
            // itself; the scoring passes use the same condition before they read it.
            if(_tTarget != null && _agentEntity.transform != _tTarget)
            {
                m_targetNode = AstarPath.active.GetNearest(_tTarget.position, m_nodeSearchabilityConstraint);
            }

            var iNodesLength = ActiveGraph.nodes.Length;

            GetBestScore(_agentEntity, _tTarget, iNodesLength, aIBehaviourPresetData);

            CompareRemainingScoresToBest(_agentEntity, _tTarget, iNodesLength, aIBehaviourPresetData);
            
            // The upper bound is exclusive, and GetBestScore always stores one entry, so the range
            // is never empty. If no node is reachable, slot 0 holds node 0.
            var iRandomLowestPenaltyIndex = UnityEngine.Random.Range(0, iSavedPenaltyIndices);

            return (Vector3)(ActiveGraph.nodes[arLowestPenaltiesIndices[iRandomLowestPenaltyIndex]].position);
        }

        /// <summary>
        /// First pass: finds the lowest penalty sum over all reachable nodes; with &lt;=, a tie
        /// goes to the later index.
        /// </summary>
        private void GetBestScore(Entity _agentEntity, Transform _tTarget, int iNodesLength, AIBehaviourPreset.AIBehaviourPresetData _aIBehaviourPresetData)
        {
            for (int i = 0; i < iNodesLength; i++)
            {
                GridNode currentNode = ActiveGraph.nodes[i];

                if (!bIsPathPossible(m_agentNode.node, currentNode))
                    continue;

                fAgentToNodePenalty = fCalculatePenalty(m_agentNode.position, (Vector3)(currentNode.position), _aIBehaviourPresetData.fAgentDestinationRange, _aIBehaviourPresetData.eAgentDestinationPriority);
                fPenaltySum = fAgentToNodePenalty;

                if(_tTarget != null && _agentEntity.transform != _tTarget)
                {
                    fTargetToNodePenalty = fCalculatePenalty(m_targetNode.position, (Vector3)(currentNode.position), _aIBehaviourPresetData.fTargetDestinationRange, _aIBehaviourPresetData.eTargetDestinationPriority);
                    fPenaltySum += fTargetToNodePenalty;
                }

                // Debug values are collected only for sums at or below the configured threshold.
                if (m_bShowPenaltyValues && fPenaltySum <= m_entity.SubComponent<EntityAIAgent>().AIConstants.iDebugPenaltyThreshhold)
                {
                    m_liDebugPenalties.Add(Mathf.Round(fPenaltySum));
                    liDebugPenaltiesIndices.Add(i);
                }

                if (fPenaltySum <= fLowestPenalty) 
                {
                    fLowestPenalty = fPenaltySum;
                    iLowestPenaltyIndex = i;
                }
            }

            arLowestPenaltiesIndices[iSavedPenaltyIndices] = iLowestPenaltyIndex;
            iSavedPenaltyIndices++;
        }

        /// <summary>
        /// Second pass: the minimum is already known, so the &lt;= test only admits other nodes
        /// whose sum equals it, adding them as extra random candidates.
        /// </summary>
        private void CompareRemainingScoresToBest(Entity _agentEntity, Transform _tTarget, int iNodesLength, AIBehaviourPreset.AIBehaviourPresetData _aIBehaviourPresetData)
        {
            for (int i = 0; i < iNodesLength; i++)
            {
                GridNode currentNode = ActiveGraph.nodes[i];

                if (!bIsPathPossible(m_agentNode.node, currentNode)) //Check if target destination is possible
                    continue;

                if (i == iLowestPenaltyIndex) //Dont check the penalty index of the node that has the currently lowest penalty
                    continue;
                
                fAgentToNodePenalty = fCalculatePenalty(m_agentNode.position, (Vector3)(currentNode.position), _aIBehaviourPresetData.fAgentDestinationRange, _aIBehaviourPresetData.eAgentDestinationPriority);
                fPenaltySum = fAgentToNodePenalty;

                if(_tTarget != null && _agentEntity.transform != _tTarget)
                {
                    fTargetToNodePenalty = fCalculatePenalty(m_targetNode.position, (Vector3)(currentNode.position), _aIBehaviourPresetData.fTargetDestinationRange, _aIBehaviourPresetData.eTargetDestinationPriority);
                    fPenaltySum += fTargetToNodePenalty;
                }

                if (fPenaltySum <= fLowestPenalty && iSavedPenaltyIndices < arLowestPenaltiesIndices.Length) 
                {
                    arLowestPenaltiesIndices[iSavedPenaltyIndices] = i;
                    iSavedPenaltyIndices++;
                }
            }
        }

        /// <summary>
        /// Equal Area means both nodes lie in the same connected region, so a path between them
        /// exists.
        /// </summary>
        private bool bIsPathPossible(GraphNode _startNode, GraphNode _destinationNode)
        {
            if (_startNode == null || _destinationNode == null) return false;
            return _destinationNode.Walkable && _startNode.Area == _destinationNode.Area;
            
            //Tag possibility not need because of graph mask. Thus graph mask has to be set correctly
        }

        /// <summary>
        /// The base penalty is squared distance minus squared range: distance 5 with range 3 gives
        /// 25 - 9 = 16. RangeExact takes the absolute value, so distance 2 gives 5, and nodes near
        /// the range ring score lowest. RangeLower zeroes values below the unsquared range: range 3
        /// at distance 3.4 gives 2.56, which becomes 0. RangeHigher zeroes values above the range
        /// and takes the absolute value otherwise. None scores every node 0.
        /// </summary>
        private float fCalculatePenalty(Vector3 _v3EntityPos, Vector3 _v3NodePos, float _fDestinationRange, AIBehaviourPreset.AIBehaviourPresetData.DestinationPriority _eDestinationPriority)
        {
            m_fCurrentPenalty = (_v3NodePos - _v3EntityPos).sqrMagnitude - _fDestinationRange * _fDestinationRange; //Squared to make calculations easier

            switch (_eDestinationPriority)
            {
                case AIBehaviourPreset.AIBehaviourPresetData.DestinationPriority.None:
                    m_fCurrentPenalty = 0;
                    break;
                case AIBehaviourPreset.AIBehaviourPresetData.DestinationPriority.RangeExact:

                    if (m_fCurrentPenalty < 0)
                        m_fCurrentPenalty = Mathf.Abs(m_fCurrentPenalty);
                    break;
                case AIBehaviourPreset.AIBehaviourPresetData.DestinationPriority.RangeLower:

                    if (m_fCurrentPenalty < _fDestinationRange)
                        m_fCurrentPenalty = 0;
                    break;
                case AIBehaviourPreset.AIBehaviourPresetData.DestinationPriority.RangeHigher:
                    if (m_fCurrentPenalty > _fDestinationRange)
                        m_fCurrentPenalty = 0;
                    else
                        m_fCurrentPenalty = Mathf.Abs(m_fCurrentPenalty);
                    break;
                default:
                    break;
            }

            return m_fCurrentPenalty;
    #endregion
        }
    }
}
