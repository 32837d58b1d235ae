// Stand-in for the A* Pathfinding plug-in: path requests and their results.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path _path);

	public enum PathCompleteState
	{
		NotCalculated,
		Error,
		Complete,
		Partial
	}

	public abstract class Path
	{
		private readonly List<object> m_liClaimers = new List<object>();

		public List<Vector3> vectorPath = new List<Vector3>();
		public List<GraphNode> path = new List<GraphNode>();
		public OnPathDelegate callback;
		public GraphMask graphMask = -1;
		public int traversableTags = -1;

		public PathCompleteState CompleteState { get; protected set; }

		public bool error => CompleteState == PathCompleteState.Error;

		public string errorLog { get; private set; } = "";

		public bool IsDone() => CompleteState != PathCompleteState.NotCalculated;

		/// <summary>Marks the path as used by _owner until it releases it.</summary>
		public void Claim(object _owner)
		{
			if (m_liClaimers.Contains(_owner))
			{
				throw new ArgumentException("The path was already claimed by this object.");
			}
			m_liClaimers.Add(_owner);
		}

		public void Release(object _owner)
		{
			if (!m_liClaimers.Remove(_owner))
			{
				throw new ArgumentException("The path was not claimed by this object.");
			}
		}

		public void FailWithError(string _strMessage)
		{
			CompleteState = PathCompleteState.Error;
			errorLog += _strMessage;
		}

		internal abstract void Calculate();
	}

	/// <summary>A path from a start point to an end point.</summary>
	public class ABPath : Path
	{
		public Vector3 originalStartPoint;
		public Vector3 originalEndPoint;
		public Vector3 startPoint;
		public Vector3 endPoint;
		public GraphNode startNode;
		public GraphNode endNode;

		public static ABPath Construct(Vector3 _v3Start, Vector3 _v3End, OnPathDelegate _callback = null)
		{
			return new ABPath
			{
				originalStartPoint = _v3Start,
				originalEndPoint = _v3End,
				startPoint = _v3Start,
				endPoint = _v3End,
				callback = _callback
			};
		}

		/// <summary>
		/// Searches the graphs of the mask for the nodes nearest the start and the end (walkable, of a traversable
		/// tag) and the shortest way between them; the points run from the start to the end, snapped onto their nodes.
		/// Without a graph the path goes straight from the start to the end.
		/// </summary>
		internal override void Calculate()
		{
			if (CompleteState != PathCompleteState.NotCalculated)
			{
				return;
			}
			AstarPath astar = AstarPath.active;
			bool bHasGraph = false;
			if (astar != null)
			{
				for (int i = 0; i < astar.data.graphs.Length; i++)
				{
					bHasGraph |= astar.data.graphs[i] != null && graphMask.Contains(i);
				}
			}
			if (!bHasGraph)
			{
				vectorPath = new List<Vector3> { originalStartPoint, originalEndPoint };
				path = new List<GraphNode>();
				CompleteState = PathCompleteState.Complete;
				return;
			}

			NNConstraint constraint = new NNConstraint { graphMask = graphMask, tags = traversableTags };
			NNInfo start = astar.GetNearest(originalStartPoint, constraint);
			if (start.node == null)
			{
				FailWithError("Couldn't find a node close to the start point.");
				return;
			}
			constraint.graphMask = GraphMask.FromGraphIndex(start.node.GraphIndex);
			NNInfo end = astar.GetNearest(originalEndPoint, constraint);
			if (end.node == null)
			{
				FailWithError("Couldn't find a node close to the end point.");
				return;
			}
			startNode = start.node;
			endNode = end.node;
			startPoint = start.position;
			endPoint = end.position;
			List<GraphNode> liNodes = startNode.Area == endNode.Area ? startNode.Graph.Search(startNode, endNode, traversableTags) : null;
			if (liNodes == null)
			{
				FailWithError("The end point can't be reached from the start point.");
				return;
			}
			path = liNodes;
			vectorPath = new List<Vector3>(liNodes.Count + 1);
			foreach (GraphNode node in liNodes)
			{
				vectorPath.Add(node.position);
			}
			if (vectorPath.Count == 1)
			{
				vectorPath.Add(endPoint);
			}
			vectorPath[0] = startPoint;
			vectorPath[vectorPath.Count - 1] = endPoint;
			CompleteState = PathCompleteState.Complete;
		}
	}
}
