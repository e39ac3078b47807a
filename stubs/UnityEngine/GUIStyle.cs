// Stand-in for the Unity engine (not Unity's code): a named IMGUI style with a font size and a
// size calculation.
namespace UnityEngine
{
    public sealed class GUIStyle
    {
        /// <summary>
        /// The stand-in's default font size, used when fontSize is 0 (as Unity's default font).
        /// </summary>
        internal const int kDefaultFontSize = 13;

        public static GUIStyle none { get; } = new GUIStyle { name = "none" };

        public string name { get; set; } = "";

        /// <summary>
        /// 0 means the default font size.
        /// </summary>
        public int fontSize { get; set; }

        /// <summary>
        /// The stand-in's text metrics: each character is half the font size wide and a line is
        /// the font size plus 7 pixels high; an image adds its width and sets a minimum height.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : kDefaultFontSize;
            float width = (content.text ?? "").Length * size * 0.5f;
            float height = size + 7f;
            if (content.image != null)
            {
                width += content.image.width;
                height = Mathf.Max(height, content.image.height);
            }
            return new Vector2(width, height);
        }

        /// <summary>
        /// A style named by a string is looked up in the current skin.
        /// </summary>
        public static implicit operator GUIStyle(string styleName)
        {
            return GUI.skin.GetStyle(styleName);
        }
    }
}
