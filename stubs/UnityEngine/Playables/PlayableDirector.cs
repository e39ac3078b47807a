// Stand-in for the Unity engine (not Unity's code): PlayableDirector (the code only looks it up).
namespace UnityEngine.Playables
{
    public sealed class PlayableDirector : Behaviour
    {
    }
}
