// Stand-in for the Unity engine (not Unity's code): Gradient with its colour and alpha keys.
namespace UnityEngine
{
    public enum GradientMode
    {
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        // Unity's new Gradient runs white to white, opaque.
        private GradientColorKey[] mColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] mAlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        // The key arrays are copied in and out, as Unity does.
        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])mColorKeys.Clone(); }
            set { mColorKeys = (GradientColorKey[])value.Clone(); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])mAlphaKeys.Clone(); }
            set { mAlphaKeys = (GradientAlphaKey[])value.Clone(); }
        }
    }
}
