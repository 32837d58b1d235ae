using UnityEngine;

namespace WelroRix.Unity.Extensions
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Layer a GameObject is moved to while its colliders are switched off.
        /// </summary>
        private const int c_iDisabledColliderLayer = 2;

        /// <summary>
        /// Switches the GameObject's colliders on or off. Switching off stores the current layer in
        /// r_iLayer and moves the object to the Ignore Raycast layer; switching on restores the
        /// layer from r_iLayer. Pass a throwaway copy when the stored layer must not change.
        /// </summary>
        public static void CustomEnableCollider(this GameObject _go, bool _bEnable, ref int r_iLayer)
        {
            if (_bEnable)
            {
                _go.layer = r_iLayer;
            }
            else
            {
                r_iLayer = _go.layer;
                _go.layer = c_iDisabledColliderLayer;
            }

            SetCollidersEnabled(_go.GetComponents<Collider>(), _bEnable);
        }

        /// <summary>
        /// Switches the colliders of the GameObject, and with _bIncludeChildren those of its
        /// children, on or off without touching layers.
        /// </summary>
        public static void CustomEnableCollider(this GameObject _go, bool _bEnable, bool _bIncludeChildren)
        {
            SetCollidersEnabled(_bIncludeChildren ? _go.GetComponentsInChildren<Collider>(true) : _go.GetComponents<Collider>(), _bEnable);
        }

        private static void SetCollidersEnabled(Collider[] _arColliders, bool _bEnable)
        {
            for (int i = 0; i < _arColliders.Length; i++)
            {
                _arColliders[i].enabled = _bEnable;
            }
        }
    }
}
