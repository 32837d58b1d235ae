using UnityEngine;

namespace WelroRix.Unity.Extensions
{
    public static class LayerMaskExtensions
    {
        /// <summary>
        /// True when the layer (0 to 31) is part of the mask.
        /// </summary>
        public static bool bHasLayer(this LayerMask _layerMask, int _iLayer)
        {
            return (_layerMask.value & (1 << _iLayer)) != 0;
        }
    }
}
