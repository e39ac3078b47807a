// Stand-in for the Unity engine (not Unity's code): the Visual Effect Graph component (counts the calls it gets).
namespace UnityEngine.VFX
{
    public sealed class VisualEffect : Behaviour
    {
        public bool pause { get; set; }

        public int StandInStopCount { get; private set; }
        public int StandInReinitCount { get; private set; }

        public void Stop()
        {
            StandInStopCount++;
        }

        public void Reinit()
        {
            StandInReinitCount++;
        }
    }
}
