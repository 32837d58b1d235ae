// Stand-in for the A* Pathfinding plug-in: AstarPath, the scene's pathfinding object, and the graphs it holds.
using System;
using Pathfinding;
using UnityEngine;

/// <summary>
/// The active pathfinding object. The start sets up a grid with
/// <c>GridGraph g = (GridGraph)AstarPath.active.data.AddGraph(typeof(GridGraph)); g.center = ...;
/// g.SetDimensions(w, d, size); g.Scan();</c> and then marks cells with <c>g.GetNode(x, z).Walkable = false</c>.
/// </summary>
public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	public AstarData data = new AstarData();

	/// <summary>Nearest-node queries with constrainDistance ignore nodes farther than this.</summary>
	public float maxNearestNodeDistance = 100f;

	public NavGraph[] graphs => data.graphs;

	private void Awake()
	{
		active = this;
	}

	private void OnDestroy()
	{
		if (active == this)
		{
			active = null;
		}
	}

	/// <summary>Rebuilds the graphs (all of them when null) from their settings.</summary>
	public void Scan(NavGraph[] _arGraphs = null)
	{
		foreach (NavGraph graph in _arGraphs ?? data.graphs)
		{
			graph.Scan();
		}
	}

	/// <summary>Checks again which nodes inside the bounds are blocked by obstacle colliders (see GridGraph).</summary>
	public void UpdateGraphs(Bounds _bounds)
	{
		foreach (NavGraph graph in data.graphs)
		{
			graph.UpdateArea(_bounds);
		}
	}

	/// <summary>The nearest node of any graph, whatever its walkability or tag.</summary>
	public NNInfo GetNearest(Vector3 _v3Position)
	{
		return GetNearest(_v3Position, NNConstraint.None);
	}

	/// <summary>The nearest node suitable for the constraint over the graphs it allows; node null when none.</summary>
	public NNInfo GetNearest(Vector3 _v3Position, NNConstraint _constraint)
	{
		if (_constraint == null)
		{
			_constraint = NNConstraint.None;
		}
		float fMaxDistance = _constraint.constrainDistance ? maxNearestNodeDistance : float.PositiveInfinity;
		NNInfo best = new NNInfo();
		float fBestSqr = float.PositiveInfinity;
		for (int i = 0; i < data.graphs.Length; i++)
		{
			NavGraph graph = data.graphs[i];
			if (graph == null || !_constraint.SuitableGraph(i, graph))
			{
				continue;
			}
			NNInfo info = graph.GetNearest(_v3Position, _constraint, fMaxDistance);
			if (info.node != null && (info.position - _v3Position).sqrMagnitude < fBestSqr)
			{
				fBestSqr = (info.position - _v3Position).sqrMagnitude;
				best = info;
			}
		}
		return best;
	}
}

namespace Pathfinding
{
	public class AstarData
	{
		public NavGraph[] graphs = new NavGraph[0];

		/// <summary>The first grid graph, or null.</summary>
		public GridGraph gridGraph => Array.Find(graphs, _g => _g is GridGraph) as GridGraph;

		/// <summary>Adds an empty graph of the type (e.g. GridGraph) with the next graph index.</summary>
		public NavGraph AddGraph(Type _type)
		{
			NavGraph graph = (NavGraph)Activator.CreateInstance(_type);
			graph.graphIndex = (uint)graphs.Length;
			Array.Resize(ref graphs, graphs.Length + 1);
			graphs[graphs.Length - 1] = graph;
			return graph;
		}
	}
}
