// Stand-in for the Unity engine (not Unity's code): Light, LightShadows and Flare.
namespace UnityEngine
{
    public enum LightShadows
    {
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public sealed class Flare : Object
    {
    }
}
