using UnityEngine;

namespace WelroRix.Maths
{
    /// <summary>
    /// Line, plane and curve helpers for 3D vectors.
    /// </summary>
    public static class Math3d
    {
        /// <summary>
        /// Intersects a line with a plane. Returns false, with a zero point, when the line runs
        /// parallel to the plane.
        /// </summary>
        public static bool LinePlaneIntersection(out Vector3 _v3Intersection, Vector3 _v3LinePoint, Vector3 _v3LineDirection, Vector3 _v3PlaneNormal, Vector3 _v3PlanePoint)
        {
            float fDenominator = Vector3.Dot(_v3LineDirection, _v3PlaneNormal);
            if (Mathf.Approximately(fDenominator, 0f))
            {
                _v3Intersection = Vector3.zero;
                return false;
            }

            float fDistance = Vector3.Dot(_v3PlanePoint - _v3LinePoint, _v3PlaneNormal) / fDenominator;
            _v3Intersection = _v3LinePoint + _v3LineDirection * fDistance;
            return true;
        }

        /// <summary>
        /// The point of an infinite line nearest to the given point.
        /// </summary>
        public static Vector3 ProjectPointOnLine(Vector3 _v3LinePoint, Vector3 _v3LineDirection, Vector3 _v3Point)
        {
            return _v3LinePoint + Vector3.Project(_v3Point - _v3LinePoint, _v3LineDirection);
        }

        /// <summary>
        /// Point at _fT (0 to 1) on the quadratic Bezier curve from _v3P0 to _v3P2 pulled toward
        /// _v3P1.
        /// </summary>
        public static Vector3 v3QuadraticBezier(float _fT, Vector3 _v3P0, Vector3 _v3P1, Vector3 _v3P2)
        {
            float fU = 1f - _fT;
            return fU * fU * _v3P0 + 2f * fU * _fT * _v3P1 + _fT * _fT * _v3P2;
        }

        /// <summary>
        /// Multiplies two vectors component by component.
        /// </summary>
        public static Vector3 v3MutliplyComponents(Vector3 _v3A, Vector3 _v3B)
        {
            return new Vector3(_v3A.x * _v3B.x, _v3A.y * _v3B.y, _v3A.z * _v3B.z);
        }
    }
}
