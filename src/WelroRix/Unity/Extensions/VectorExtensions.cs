using UnityEngine;

namespace WelroRix.Unity.Extensions
{
    public static class VectorExtensions
    {
        /// <summary>
        /// The vector, shortened to the given length when it is longer.
        /// </summary>
        public static Vector3 ClampMagnitude(this Vector3 _v3Vector, float _fMaxLength)
        {
            return Vector3.ClampMagnitude(_v3Vector, _fMaxLength);
        }
    }
}
