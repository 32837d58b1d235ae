// Stand-in for the A* Pathfinding plug-in: the vector helpers the game calls.
using UnityEngine;

namespace Pathfinding
{
	public static class VectorMath
	{
		/// <summary>
		/// The factor t at which point1 + t * (point2 - point1) leaves the circle (the larger crossing); when the line
		/// misses the circle, the factor of the line's point closest to the centre.
		/// </summary>
		public static float LineCircleIntersectionFactor(Vector2 _v2CircleCenter, Vector2 _v2LinePoint1, Vector2 _v2LinePoint2, float _fRadius)
		{
			Vector2 v2Dir = _v2LinePoint2 - _v2LinePoint1;
			float fLengthSqr = v2Dir.sqrMagnitude;
			if (fLengthSqr < 1e-12f)
			{
				return 0f;
			}
			Vector2 v2ToStart = _v2LinePoint1 - _v2CircleCenter;
			float fB = Vector2.Dot(v2ToStart, v2Dir);
			float fC = v2ToStart.sqrMagnitude - _fRadius * _fRadius;
			float fDiscriminant = fB * fB - fLengthSqr * fC;
			if (fDiscriminant < 0f)
			{
				return -fB / fLengthSqr;
			}
			return (-fB + Mathf.Sqrt(fDiscriminant)) / fLengthSqr;
		}
	}
}
