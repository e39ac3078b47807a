// Stand-in for the Unity engine (not Unity's code): legacy Animation and its AnimationStates (nothing is played back).
using System;
using System.Collections;

namespace UnityEngine
{
    public sealed class AnimationState
    {
        public bool enabled { get; set; }
        public float time { get; set; }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        // Enumerates its states: the stand-in adds no clips, so there are none.
        public IEnumerator GetEnumerator()
        {
            return Array.Empty<AnimationState>().GetEnumerator();
        }
    }
}
