// Stand-in for the Unity engine (not Unity's code): legacy Animation, its AnimationStates and AnimationClip (nothing is played back).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; }
        public string name { get; }
        public bool enabled { get; set; }
        public float time { get; set; }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> mStates = new List<AnimationState>();

        public AnimationState this[string name] => mStates.Find(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            mStates.Add(new AnimationState(clip, newName));
        }

        // Enumerates the states in the order their clips were added.
        public IEnumerator GetEnumerator()
        {
            return mStates.GetEnumerator();
        }
    }
}
