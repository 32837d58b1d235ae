// Stand-in for the Easy Character Movement plug-in: the vector helpers the game calls.
using UnityEngine;

namespace ECM.Common
{
	public static class Extensions
	{
		/// <summary>
		/// The vector turned from the frame of the transform into world space, so that z points along the transform's
		/// forward; planar uses the forward flattened onto the ground (e.g. camera-relative movement input).
		/// </summary>
		public static Vector3 relativeTo(this Vector3 _v3Vector, Transform _tRelativeTo, bool _bIsPlanar = true)
		{
			Vector3 v3Forward = _tRelativeTo.forward;
			if (_bIsPlanar)
			{
				v3Forward = Vector3.ProjectOnPlane(v3Forward, Vector3.up);
				if (v3Forward.sqrMagnitude < 1e-8f)
				{
					// Looking straight down or up: the transform's up gives the direction on the ground.
					v3Forward = Vector3.ProjectOnPlane(_tRelativeTo.up, Vector3.up);
				}
				return Quaternion.LookRotation(v3Forward, Vector3.up) * _v3Vector;
			}
			return _tRelativeTo.rotation * _v3Vector;
		}
	}
}
