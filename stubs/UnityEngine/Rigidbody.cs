// Stand-in for the Unity engine (not Unity's code): Rigidbody (no physics runs).
namespace UnityEngine
{
    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }
}
