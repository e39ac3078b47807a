// Stand-in for the Unity engine (not Unity's code): ScriptableObject.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
