// Stand-in for the Unity engine (not Unity's code): IMGUI focus and control ids, and the OnGUI
// pass driver the frame loop calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUIUtility
    {
        static int sLastControlId;
        static string sNextControlName;
        static readonly Dictionary<int, string> sControlNames = new Dictionary<int, string>();

        /// <summary>
        /// The control that holds the mouse between its MouseDown and MouseUp; 0 is none.
        /// </summary>
        internal static int sHotControl;

        /// <summary>
        /// Screen position of the current GUI space's origin (a window's top-left inside its
        /// window function); drawn rects are recorded in screen space.
        /// </summary>
        internal static Vector2 sGUIOrigin;

        /// <summary>
        /// The control with keyboard focus; 0 (or any id no control has) is none.
        /// </summary>
        public static int keyboardControl { get; set; }

        /// <summary>
        /// Ids count up from 1 in each pass, so a control gets the same id in every pass and frame
        /// while the GUI code runs the same controls.
        /// </summary>
        internal static int StandInNextControlId()
        {
            int id = ++sLastControlId;
            if (sNextControlName != null)
            {
                sControlNames[id] = sNextControlName;
                sNextControlName = null;
            }
            return id;
        }

        internal static void StandInSetNextControlName(string name)
        {
            sNextControlName = name;
        }

        internal static string StandInNameOfControl(int id)
        {
            return sControlNames.TryGetValue(id, out var name) ? name : "";
        }

        /// <summary>
        /// Event.current, or Unity's error when a GUI function is called outside OnGUI.
        /// </summary>
        internal static Event StandInCurrentEvent()
        {
            if (Event.current == null)
            {
                throw new ArgumentException("You can only call GUI functions from inside OnGUI.");
            }
            return Event.current;
        }

        /// <summary>
        /// One OnGUI pass per queued event, in order, then a Layout and a Repaint pass (the only
        /// one that records what is drawn) with the mouse where the host put it.
        /// </summary>
        internal static void StandInRunOnGUI(Action invokeAllOnGUI)
        {
            GUI.StandInDrawn.Clear();
            while (Event.sQueued.Count > 0)
            {
                RunPass(Event.sQueued.Dequeue(), invokeAllOnGUI);
            }
            // Input.mousePosition has its origin bottom-left, GUI space top-left.
            var mouse = new Vector2(Input.StandInMousePosition.x, Screen.height - Input.StandInMousePosition.y);
            RunPass(new Event { type = EventType.Layout, mousePosition = mouse }, invokeAllOnGUI);
            RunPass(new Event { type = EventType.Repaint, mousePosition = mouse }, invokeAllOnGUI);
        }

        static void RunPass(Event e, Action invokeAllOnGUI)
        {
            Event.current = e;
            sLastControlId = 0;
            sNextControlName = null;
            sControlNames.Clear();
            sGUIOrigin = Vector2.zero;
            GUILayout.StandInBeginPass();
            try
            {
                invokeAllOnGUI();
            }
            finally
            {
                Event.current = null;
            }
        }

        /// <summary>
        /// Drops queued events, focus, the record and the skin (Input.StandInReset).
        /// </summary>
        internal static void StandInReset()
        {
            Event.sQueued.Clear();
            Event.current = null;
            sHotControl = 0;
            keyboardControl = 0;
            GUI.StandInReset();
        }
    }
}
