using UnityEngine;

namespace WelroRix.Unity.Gizmos
{
    /// <summary>
    /// Editor gizmo shapes. There is no scene view here, so these draw nothing.
    /// </summary>
    public static class LBGizmos
    {
        public static void DrawArrow(Vector3 _v3From, Vector3 _v3To)
        {
        }

        public static void DrawCollider(Collider _collider, Color _color)
        {
        }
    }
}
