// Stand-in for the Unity engine (not Unity's code): IMGUI events, queued by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseDrag = 3,
        KeyDown = 4,
        Repaint = 7,
        Layout = 8,
        Used = 12,
    }

    public sealed class Event
    {
        internal static readonly Queue<Event> sQueued = new Queue<Event>();

        /// <summary>
        /// The event being processed; null outside OnGUI.
        /// </summary>
        public static Event current { get; set; }

        public EventType type { get; set; }

        /// <summary>
        /// GUI space: pixels from the top-left of the screen (of the window inside a window
        /// function).
        /// </summary>
        public Vector2 mousePosition { get; set; }

        public KeyCode keyCode { get; set; }

        public char character { get; set; }

        /// <summary>
        /// Marks the event consumed: later controls see type Used.
        /// </summary>
        public void Use()
        {
            type = EventType.Used;
        }

        /// <summary>
        /// Host side: the next frame's OnGUI pass processes queued events in order.
        /// </summary>
        public static void StandInQueue(Event e)
        {
            sQueued.Enqueue(e);
        }
    }
}
