// Stand-in for the A* Pathfinding plug-in: the nodes of a graph, their position, walkability, tag and area.
using UnityEngine;

namespace Pathfinding
{
	public abstract class GraphNode
	{
		private bool m_bWalkable = true;
		private uint m_uTag;
		internal uint m_uArea;
		internal bool m_bBlocked;

		internal GraphNode(NavGraph _graph, int _iNodeIndex, Vector3 _v3Position)
		{
			Graph = _graph;
			NodeIndex = _iNodeIndex;
			position = _v3Position;
		}

		public NavGraph Graph { get; }

		public uint GraphIndex => Graph.graphIndex;

		public int NodeIndex { get; }

		/// <summary>The centre of the node in world space.</summary>
		public Vector3 position { get; }

		/// <summary>Walkable as set, unless an obstacle collider of the graph's collision mask stands on the node.</summary>
		public bool Walkable
		{
			get { return m_bWalkable && !m_bBlocked; }
			set
			{
				m_bWalkable = value;
				Graph.m_bAreasDirty = true;
			}
		}

		/// <summary>The node's tag (0 to 31), matched against a seeker's traversable tags.</summary>
		public uint Tag
		{
			get { return m_uTag; }
			set { m_uTag = value; }
		}

		/// <summary>Nodes with the same area are connected by walkable nodes; unwalkable nodes have area 0.</summary>
		public uint Area
		{
			get
			{
				Graph.EnsureAreas();
				return m_uArea;
			}
		}
	}

	public class GridNode : GraphNode
	{
		internal GridNode(GridGraph _graph, int _iX, int _iZ, Vector3 _v3Position) : base(_graph, _iZ * _graph.width + _iX, _v3Position)
		{
			XCoordinateInGrid = _iX;
			ZCoordinateInGrid = _iZ;
		}

		public int XCoordinateInGrid { get; }

		public int ZCoordinateInGrid { get; }
	}
}
