// Stand-in for the A* Pathfinding plug-in: the Seeker, the component that requests paths for its object.
using UnityEngine;

namespace Pathfinding
{
	/// <summary>
	/// Requests paths: a path started in one frame is calculated and handed to its callbacks (the one given to
	/// StartPath, then pathCallback) in the seeker's next Update. A new request replaces one still waiting, whose
	/// callbacks are then not called.
	/// </summary>
	public class Seeker : MonoBehaviour
	{
		public GraphMask graphMask = GraphMask.everything;
		public int traversableTags = -1;
		public OnPathDelegate pathCallback;

		private Path m_pendingPath;
		private Path m_currentPath;

		public Path StartPath(Vector3 _v3Start, Vector3 _v3End)
		{
			return StartPath(_v3Start, _v3End, null);
		}

		public Path StartPath(Vector3 _v3Start, Vector3 _v3End, OnPathDelegate _callback)
		{
			return StartPath(_v3Start, _v3End, _callback, graphMask);
		}

		public Path StartPath(Vector3 _v3Start, Vector3 _v3End, OnPathDelegate _callback, GraphMask _graphMask)
		{
			ABPath path = ABPath.Construct(_v3Start, _v3End, _callback);
			path.graphMask = _graphMask;
			path.traversableTags = traversableTags;
			if (m_pendingPath != null)
			{
				m_pendingPath.FailWithError("Canceled because a new path was requested.");
			}
			m_pendingPath = path;
			m_currentPath = path;
			return path;
		}

		/// <summary>Fails the waiting request: its callbacks get it, with error set, in the next Update.</summary>
		public void CancelCurrentPathRequest(bool _bPool = true)
		{
			if (m_pendingPath != null && !m_pendingPath.IsDone())
			{
				m_pendingPath.FailWithError("Canceled by script.");
			}
		}

		/// <summary>True when no request is waiting for its callbacks.</summary>
		public bool IsDone()
		{
			return m_pendingPath == null;
		}

		public Path GetCurrentPath()
		{
			return m_currentPath;
		}

		private void Update()
		{
			Path path = m_pendingPath;
			if (path == null)
			{
				return;
			}
			m_pendingPath = null;
			path.Calculate();
			path.callback?.Invoke(path);
			pathCallback?.Invoke(path);
		}
	}
}
