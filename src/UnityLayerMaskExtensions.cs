using UnityEngine;

namespace Carbon.Core.Unity
{
    public static class UnityLayerMaskExtensions
    {
        public static bool ContainsLayer(this LayerMask mask, int layer)
        {
            // Tests bit number layer, e.g. layer 3 checks mask bit 8.
            return (mask.value & (1 << layer)) != 0;
        }
    }
}
