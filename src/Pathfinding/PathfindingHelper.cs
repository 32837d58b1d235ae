using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// Picks points on the grid graphs of the scene: graph 0 holds the ground walkable nodes,
    /// graph 1 the airborne walkable ones.
    /// </summary>
    public static class PathfindingHelper
    {
        public static GridGraph GetGridGraphByGraphType(int _iGraphType)
        {
            if (AstarPath.active == null || AstarPath.active.graphs.Length == 0)
            {
                return null;
            }
            int iGraphIndex = Mathf.Clamp(_iGraphType, 0, AstarPath.active.graphs.Length - 1);
            return AstarPath.active.graphs[iGraphIndex] as GridGraph;
        }

        public static GridGraph GetGridGraphByGraphType(ELLEDEX.EntityAbilities.AbilityBase.GraphType _eGraphType)
        {
            return GetGridGraphByGraphType((int)_eGraphType);
        }

        /// <summary>
        /// A random walkable node of the graph, or null when it has none.
        /// </summary>
        public static GraphNode GetRandomValidGraphNode(GridGraph _gridGraph)
        {
            if (_gridGraph == null)
            {
                return null;
            }
            System.Collections.Generic.List<GraphNode> liWalkableNodes = new System.Collections.Generic.List<GraphNode>();
            foreach (GridNode node in _gridGraph.nodes)
            {
                if (node != null && node.Walkable)
                {
                    liWalkableNodes.Add(node);
                }
            }
            return liWalkableNodes.Count == 0 ? null : liWalkableNodes[Random.Range(0, liWalkableNodes.Count)];
        }

        /// <summary>
        /// Tries up to the given number of random points between the minimum and maximum distance
        /// around the target, and takes the first whose node is walkable (unless unwalkable nodes
        /// count) and, where a path is required, connected to the target's node. On failure the
        /// target position is handed out.
        /// </summary>
        public static bool bCalculateRoomPointAroundTarget(GridGraph _gridGraph, int _iIterations, float _fMinRange, float _fMaxRange, Vector3 _v3Target, out Vector3 _v3Point, bool _bConsiderUnwalkableNodes, bool _bRequiresPath)
        {
            _v3Point = _v3Target;
            if (_gridGraph == null)
            {
                return false;
            }
            GridNode targetNode = _gridGraph.GetNode(_v3Target);
            for (int i = 0; i < _iIterations; i++)
            {
                Vector2 v2Direction = Random.insideUnitCircle.normalized;
                float fDistance = Random.Range(_fMinRange, _fMaxRange);
                Vector3 v3Candidate = _v3Target + new Vector3(v2Direction.x, 0f, v2Direction.y) * fDistance;
                GridNode node = _gridGraph.GetNode(v3Candidate);
                if (node == null || (_bConsiderUnwalkableNodes == false && node.Walkable == false))
                {
                    continue;
                }
                if (_bRequiresPath && (targetNode == null || node.Walkable == false || node.Area != targetNode.Area))
                {
                    continue;
                }
                _v3Point = node.position;
                return true;
            }
            return false;
        }
    }
}
