using UnityEngine;

namespace Carbon.Core.Unity
{
    public static class UnityLayerMaskExtensions
    {
        public static bool ContainsLayer(this LayerMask mask, int layer)
        {
            // Tests bit number layer, e.g. layer 3 checks the mask bit of value 8 (1 << 3).
            return (mask.value & (1 << layer)) != 0;
        }
    }
}
