// Stand-in for the Unity engine (not Unity's code): IMGUI controls placed by a simple
// deterministic layout.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's layout, the same in every pass so the rect recorded in Repaint is the one
    /// hit-tested for a queued event: every control is kLineHeight high; a vertical group stacks
    /// controls downwards kSpacing apart at its full inner width, a horizontal group puts them
    /// left to right kSpacing apart (Label/Button at their text's CalcSize width, TextField and
    /// HorizontalSlider at the width left in the row). GUILayout.Width overrides the width. A
    /// group with a style (e.g. GUI.skin.box) is drawn as a Box and pads its content by
    /// kGroupPadding. Outside windows layout starts at the screen's top-left with the screen's
    /// width; in a window at (kWindowBorder, kWindowTitleHeight) with the window's width less
    /// both borders.
    /// </summary>
    public static class GUILayout
    {
        internal const float kLineHeight = 20f;
        internal const float kSpacing = 4f;
        internal const float kGroupPadding = 4f;
        internal const float kWindowBorder = 6f;
        internal const float kWindowTitleHeight = 20f;

        sealed class Group
        {
            public bool Horizontal;
            public float X;
            public float Y;
            public float Width;
            public float Padding;
            public float UsedWidth;
            public float UsedHeight;
            public int Count;
            public StandInControl Box;

            public float Gap => Count > 0 ? kSpacing : 0f;

            public Vector2 NextPosition => Horizontal
                ? new Vector2(X + Padding + UsedWidth + Gap, Y + Padding)
                : new Vector2(X + Padding, Y + Padding + UsedHeight + Gap);

            public float RemainingWidth => Horizontal
                ? Width - 2f * Padding - UsedWidth - Gap
                : Width - 2f * Padding;

            public void Advance(float width, float height)
            {
                if (Horizontal)
                {
                    UsedWidth += Gap + width;
                    UsedHeight = Mathf.Max(UsedHeight, height);
                }
                else
                {
                    UsedHeight += Gap + height;
                }
                Count++;
            }
        }

        static Stack<Group> sGroups = new Stack<Group>();

        public sealed class HorizontalScope : IDisposable
        {
            public HorizontalScope(params GUILayoutOption[] options)
            {
                StandInBeginGroup(true, null, options);
            }

            public void Dispose()
            {
                StandInEndGroup();
            }
        }

        public sealed class VerticalScope : IDisposable
        {
            public VerticalScope(GUIStyle style, params GUILayoutOption[] options)
            {
                StandInBeginGroup(false, style, options);
            }

            public void Dispose()
            {
                StandInEndGroup();
            }
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption(width);
        }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
        {
            StandInBeginGroup(false, style, options);
        }

        public static void EndVertical()
        {
            StandInEndGroup();
        }

        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
        {
            StandInBeginGroup(true, style, options);
        }

        public static void EndHorizontal()
        {
            StandInEndGroup();
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUI.StandInLabel(NextRect(options, GUI.skin.label.CalcSize(new GUIContent(text)).x), text);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return GUI.StandInButton(NextRect(options, GUI.skin.button.CalcSize(new GUIContent(text)).x), text);
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return GUI.StandInTextField(NextRect(options, -1f), text);
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return GUI.StandInHorizontalSlider(NextRect(options, -1f), value, leftValue, rightValue);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return GUI.Toggle(NextRect(options, GUI.skin.label.CalcSize(new GUIContent(text)).x), value, text);
        }

        /// <summary>
        /// The next control's rect; textWidth is its width in a horizontal group, or -1 to take
        /// the rest of the row.
        /// </summary>
        static Rect NextRect(GUILayoutOption[] options, float textWidth)
        {
            GUIUtility.StandInCurrentEvent();
            var group = sGroups.Peek();
            float width = WidthOption(options) ?? (group.Horizontal && textWidth >= 0f ? textWidth : Mathf.Max(0f, group.RemainingWidth));
            var position = group.NextPosition;
            group.Advance(width, kLineHeight);
            return new Rect(position.x, position.y, width, kLineHeight);
        }

        static float? WidthOption(GUILayoutOption[] options)
        {
            float? width = null;
            foreach (var option in options)
            {
                width = option.StandInWidth;
            }
            return width;
        }

        static void StandInBeginGroup(bool horizontal, GUIStyle style, GUILayoutOption[] options)
        {
            GUIUtility.StandInCurrentEvent();
            var parent = sGroups.Peek();
            var position = parent.NextPosition;
            var group = new Group
            {
                Horizontal = horizontal,
                X = position.x,
                Y = position.y,
                Width = WidthOption(options) ?? Mathf.Max(0f, parent.RemainingWidth),
                Padding = style != null && style != GUIStyle.none ? kGroupPadding : 0f,
            };
            if (group.Padding > 0f)
            {
                group.Box = GUI.StandInRecord("Box", new Rect(group.X, group.Y, group.Width, 0f), null, null);
            }
            sGroups.Push(group);
        }

        static void StandInEndGroup()
        {
            var group = sGroups.Pop();
            float height = group.UsedHeight + 2f * group.Padding;
            if (group.Box != null)
            {
                var rect = group.Box.Rect;
                rect.height = height;
                group.Box.Rect = rect;
            }
            sGroups.Peek().Advance(group.Width, height);
        }

        /// <summary>
        /// Each OnGUI pass lays out from the screen's top-left.
        /// </summary>
        internal static void StandInBeginPass()
        {
            sGroups = new Stack<Group>();
            sGroups.Push(new Group { Width = Screen.width });
        }

        /// <summary>
        /// A window lays out in its own groups; returns the outer ones for StandInEndWindow.
        /// </summary>
        internal static object StandInBeginWindow(float windowWidth)
        {
            var outer = sGroups;
            sGroups = new Stack<Group>();
            sGroups.Push(new Group { X = kWindowBorder, Y = kWindowTitleHeight, Width = windowWidth - 2f * kWindowBorder });
            return outer;
        }

        internal static void StandInEndWindow(object outerGroups)
        {
            sGroups = (Stack<Group>)outerGroups;
        }
    }
}
