// Stand-in for the Unity engine (not Unity's code): keyboard and mouse input fed by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> sHeldLastFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> sDownThisFrame = new HashSet<KeyCode>();

        /// <summary>
        /// Host side: the mouse position in screen pixels, bottom-left origin (as Unity's
        /// Input.mousePosition). IMGUI's Layout/Repaint events read it flipped to top-left.
        /// </summary>
        public static Vector3 StandInMousePosition { get; set; }

        /// <summary>
        /// True during the one frame after the host pressed the key.
        /// </summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return sDownThisFrame.Contains(key);
        }

        /// <summary>
        /// Host side: holds or releases a key; the change shows from the next frame.
        /// </summary>
        public static void StandInSetKey(KeyCode key, bool held)
        {
            if (held)
            {
                sHeld.Add(key);
            }
            else
            {
                sHeld.Remove(key);
            }
        }

        internal static void StandInBeginFrame()
        {
            sDownThisFrame.Clear();
            foreach (var key in sHeld)
            {
                if (!sHeldLastFrame.Contains(key))
                {
                    sDownThisFrame.Add(key);
                }
            }
            sHeldLastFrame.Clear();
            sHeldLastFrame.UnionWith(sHeld);
        }

        /// <summary>
        /// Back to no keys held, the mouse at the origin, the cursor shown and IMGUI's queued events,
        /// focus, record and skin dropped (StandInPlayer.Reset).
        /// </summary>
        internal static void StandInReset()
        {
            sHeld.Clear();
            sHeldLastFrame.Clear();
            sDownThisFrame.Clear();
            StandInMousePosition = Vector3.zero;
            Cursor.visible = true;
            GUIUtility.StandInReset();
        }
    }
}
