// Stand-in for the Unity engine (not Unity's code): a GUILayout size option (a fixed width).
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal readonly float StandInWidth;

        internal GUILayoutOption(float width)
        {
            StandInWidth = width;
        }
    }
}
