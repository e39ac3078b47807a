// Stand-in for the Unity engine (not Unity's code): key codes, with Unity's numbering.
namespace UnityEngine
{
    public enum KeyCode
    {
        Backspace = 8,
        Escape = 27,
    }
}
