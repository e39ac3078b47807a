/*
 * Keeps a list of IIMGUIObject instances and, on each OnGUI pass, asks each one to draw inside
 * debug-draw scopes set to screen-pixel coordinates and ShapesNoDepthOccludeTernary opacity.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using UnityEngine;

namespace Carbon.Core.Unity
{
    public class UnityIMGUIService : MonoBehaviour, IIMGUIService
    {
        /// <summary>
        /// Created in Awake, so Register or Deregister called before Awake fails on a null list.
        /// </summary>
        private List<IIMGUIObject> mActiveImGuiObjects;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Awake()
        {
            mActiveImGuiObjects = new List<IIMGUIObject>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGUI()
        {
            using (new DebugDraw.CoordinateSpaceScope(DebugDraw.DrawCoordinates.ScreenSpacePixel))
            using (new DebugDraw.OpacityScope(DebugDraw.DrawOpacity.ShapesNoDepthOccludeTernary))
            {
                // Registering or deregistering from inside DrawIMGUI changes the list during this
                // foreach, which throws InvalidOperationException.
                foreach (var element in mActiveImGuiObjects)
                {
                    element.DrawIMGUI();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Register(IIMGUIObject imGuiObject)
        {
            mActiveImGuiObjects.Add(imGuiObject);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Deregister(IIMGUIObject imGuiObject)
        {
            mActiveImGuiObjects.Remove(imGuiObject);
        }
    }
}
