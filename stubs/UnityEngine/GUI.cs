// Stand-in for the Unity engine (not Unity's code): IMGUI controls at fixed rects, and the record
// of what they drew.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// One control drawn in a frame's Repaint pass: its kind ("Label", "Button", "Toggle",
    /// "TextField", "HorizontalSlider", "Box", "Texture", "Window"), its rect in screen GUI space
    /// (top-left origin), its text and its value (Toggle: bool, TextField: string,
    /// HorizontalSlider: float, Box: the content's image, Texture: the texture, Window: the id).
    /// </summary>
    public sealed class StandInControl
    {
        public string Kind { get; }
        public Rect Rect { get; internal set; }
        public string Text { get; }
        public object Value { get; }

        internal StandInControl(string kind, Rect rect, string text, object value)
        {
            Kind = kind;
            Rect = rect;
            Text = text;
            Value = value;
        }

        public override string ToString()
        {
            return Kind + " \"" + Text + "\" " + Rect + (Value != null ? " = " + Value : "");
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static GUISkin sSkin;
        static GUISkin sDefaultSkin;

        // The window whose function runs, as DragWindow moves it, and where the drag was grabbed.
        static Rect sWindowRect;
        static Vector2 sDragGrab;

        /// <summary>
        /// What the last frame's Repaint pass drew, in order; cleared when a frame's OnGUI passes
        /// start.
        /// </summary>
        public static List<StandInControl> StandInDrawn { get; } = new List<StandInControl>();

        /// <summary>
        /// Setting null goes back to the default skin.
        /// </summary>
        public static GUISkin skin
        {
            get
            {
                if (sSkin is null)
                {
                    sDefaultSkin ??= new GUISkin();
                    sSkin = sDefaultSkin;
                }
                return sSkin;
            }
            set
            {
                sSkin = value;
            }
        }

        /// <summary>
        /// Kept only: the stand-in records controls in call order whatever the depth.
        /// </summary>
        public static int depth { get; set; }

        public static void SetNextControlName(string name)
        {
            GUIUtility.StandInSetNextControlName(name);
        }

        /// <summary>
        /// The name given to the control with keyboard focus, or "" if it has none.
        /// </summary>
        public static string GetNameOfFocusedControl()
        {
            return GUIUtility.StandInNameOfControl(GUIUtility.keyboardControl);
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            GUIUtility.StandInCurrentEvent();
            StandInRecord("Box", position, text, null);
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            GUIUtility.StandInCurrentEvent();
            StandInRecord("Box", position, content.text, content.image);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            GUIUtility.StandInCurrentEvent();
            StandInRecord("Texture", position, image != null ? image.name : null, image);
        }

        /// <summary>
        /// A click (MouseDown then MouseUp inside the rect) flips the value.
        /// </summary>
        public static bool Toggle(Rect position, bool value, string text)
        {
            if (StandInClicked(GUIUtility.StandInNextControlId(), position))
            {
                value = !value;
            }
            StandInRecord("Toggle", position, text, value);
            return value;
        }

        /// <summary>
        /// Calls the window function at once with GUI space moved to the window's top-left (rects
        /// and Event.current.mousePosition are window-relative inside it) and GUILayout starting
        /// in the window's content area; returns the rect as DragWindow moved it.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            var e = GUIUtility.StandInCurrentEvent();
            StandInRecord("Window", clientRect, text, id);

            var outerWindowRect = sWindowRect;
            var outerOrigin = GUIUtility.sGUIOrigin;
            var outerMouse = e.mousePosition;
            sWindowRect = clientRect;
            GUIUtility.sGUIOrigin = outerOrigin + clientRect.position;
            e.mousePosition = outerMouse - clientRect.position;
            var outerGroups = GUILayout.StandInBeginWindow(clientRect.width);
            try
            {
                func(id);
            }
            finally
            {
                GUILayout.StandInEndWindow(outerGroups);
                e.mousePosition = outerMouse;
                GUIUtility.sGUIOrigin = outerOrigin;
            }
            var moved = sWindowRect;
            sWindowRect = outerWindowRect;
            return moved;
        }

        /// <summary>
        /// The rect is window-relative and clipped to the window. A MouseDown inside it grabs the window and is used, so controls
        /// called after this in the window function do not get it; MouseDrag moves the rect
        /// GUI.Window returns; MouseUp lets go.
        /// </summary>
        public static void DragWindow(Rect position)
        {
            var e = GUIUtility.StandInCurrentEvent();
            var window = new Rect(0f, 0f, sWindowRect.width, sWindowRect.height);
            StandInDrag(e, position.Contains(e.mousePosition) && window.Contains(e.mousePosition), down =>
            {
                if (down)
                {
                    sDragGrab = e.mousePosition;
                }
                else
                {
                    sWindowRect.position += e.mousePosition - sDragGrab;
                }
            });
        }

        internal static void StandInLabel(Rect position, string text)
        {
            GUIUtility.StandInCurrentEvent();
            StandInRecord("Label", position, text, null);
        }

        internal static bool StandInButton(Rect position, string text)
        {
            bool clicked = StandInClicked(GUIUtility.StandInNextControlId(), position);
            StandInRecord("Button", position, text, null);
            return clicked;
        }

        /// <summary>
        /// A MouseDown inside gives the field keyboard focus, one outside takes it away; while
        /// focused, a KeyDown with a printable character appends it and Backspace removes the
        /// last character.
        /// </summary>
        internal static string StandInTextField(Rect position, string text)
        {
            var e = GUIUtility.StandInCurrentEvent();
            int id = GUIUtility.StandInNextControlId();
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (position.Contains(e.mousePosition))
                    {
                        GUIUtility.keyboardControl = id;
                        e.Use();
                    }
                    else if (GUIUtility.keyboardControl == id)
                    {
                        GUIUtility.keyboardControl = 0;
                    }
                    break;
                case EventType.KeyDown:
                    if (GUIUtility.keyboardControl == id)
                    {
                        if (e.keyCode == KeyCode.Backspace)
                        {
                            if (text.Length > 0)
                            {
                                text = text.Substring(0, text.Length - 1);
                            }
                            e.Use();
                        }
                        else if (e.character != '\0' && !char.IsControl(e.character))
                        {
                            text += e.character;
                            e.Use();
                        }
                    }
                    break;
            }
            StandInRecord("TextField", position, text, text);
            return text;
        }

        /// <summary>
        /// MouseDown inside, and MouseDrag after it, set the value where the mouse is along the
        /// rect, from leftValue at its left edge to rightValue at its right edge.
        /// </summary>
        internal static float StandInHorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            var e = GUIUtility.StandInCurrentEvent();
            StandInDrag(e, position.Contains(e.mousePosition), down =>
            {
                float t = Mathf.Clamp01((e.mousePosition.x - position.x) / position.width);
                value = leftValue + t * (rightValue - leftValue);
            });
            StandInRecord("HorizontalSlider", position, null, value);
            return value;
        }

        /// <summary>
        /// A dragged control (it takes the next control id): a MouseDown that hits takes the mouse
        /// and calls move(true), a MouseDrag while the control holds the mouse calls move(false),
        /// the MouseUp after them lets go; each of these is used.
        /// </summary>
        static void StandInDrag(Event e, bool hit, System.Action<bool> move)
        {
            int id = GUIUtility.StandInNextControlId();
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (hit)
                    {
                        GUIUtility.sHotControl = id;
                        move(true);
                        e.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.sHotControl == id)
                    {
                        move(false);
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.sHotControl == id)
                    {
                        GUIUtility.sHotControl = 0;
                        e.Use();
                    }
                    break;
            }
        }

        /// <summary>
        /// A MouseDown inside takes the mouse; true on the MouseUp that follows if it is still
        /// inside.
        /// </summary>
        static bool StandInClicked(int id, Rect position)
        {
            var e = GUIUtility.StandInCurrentEvent();
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (position.Contains(e.mousePosition))
                    {
                        GUIUtility.sHotControl = id;
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.sHotControl == id)
                    {
                        GUIUtility.sHotControl = 0;
                        e.Use();
                        return position.Contains(e.mousePosition);
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Adds a record in the Repaint pass only, so each control is recorded once a frame.
        /// </summary>
        internal static StandInControl StandInRecord(string kind, Rect position, string text, object value)
        {
            if (Event.current.type != EventType.Repaint)
            {
                return null;
            }
            position.position += GUIUtility.sGUIOrigin;
            var control = new StandInControl(kind, position, text, value);
            StandInDrawn.Add(control);
            return control;
        }

        internal static void StandInReset()
        {
            StandInDrawn.Clear();
            sSkin = null;
            sDefaultSkin = null;
            depth = 0;
        }
    }
}
