// Stand-in for the Unity engine (not Unity's code): CanvasGroup's alpha.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
