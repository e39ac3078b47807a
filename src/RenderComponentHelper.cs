/*
 * Returns the Renderer on the object itself if there is one, otherwise whatever
 * GetComponentInChildren finds, or null when neither finds one.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Carbon.Core.Unity
{
    public static class RenderComponentHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Renderer GetRendererInclusive(GameObject root)
        {
            var rendererComponent = root.GetComponent<Renderer>();
            if ( rendererComponent == null ) rendererComponent = root.GetComponentInChildren<Renderer>();
            return rendererComponent;
        }
    }
}
