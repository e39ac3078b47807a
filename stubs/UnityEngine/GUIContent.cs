// Stand-in for the Unity engine (not Unity's code): the text, image and tooltip a GUI control shows.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text { get; set; }

        public Texture image { get; set; }

        public string tooltip { get; set; }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public GUIContent(string text, Texture image)
        {
            this.text = text;
            this.image = image;
        }

        public GUIContent(Texture image, string tooltip)
        {
            this.image = image;
            this.tooltip = tooltip;
        }
    }
}
