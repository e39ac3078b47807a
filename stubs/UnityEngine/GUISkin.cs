// Stand-in for the Unity engine (not Unity's code): a set of IMGUI styles looked up by name.
namespace UnityEngine
{
    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };

        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };

        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };

        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };

        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };

        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

        /// <summary>
        /// Finds a built-in or custom style by name, ignoring case; an unknown name logs a warning
        /// and gives GUIStyle.none.
        /// </summary>
        public GUIStyle GetStyle(string styleName)
        {
            foreach (var style in new[] { box, label, button, textField, window })
            {
                if (string.Equals(style.name, styleName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return style;
                }
            }
            foreach (var style in customStyles)
            {
                if (string.Equals(style.name, styleName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return style;
                }
            }
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return GUIStyle.none;
        }
    }
}
