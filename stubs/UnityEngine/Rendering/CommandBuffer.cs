// Stand-in for the Unity engine (not Unity's code): CommandBuffer (records its commands in order) and CameraEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        AfterEverything = 20
    }

    public class CommandBuffer
    {
        private readonly List<StandInCommand> mCommands = new List<StandInCommand>();

        public string name { get; set; } = "";

        public void Clear()
        {
            mCommands.Clear();
        }

        public void IssuePluginEvent(IntPtr callback, int eventID)
        {
            mCommands.Add(new StandInCommand(nameof(IssuePluginEvent), callback, eventID));
        }

        // One recorded command: the name of the call and its arguments.
        public sealed class StandInCommand
        {
            public StandInCommand(string call, params object[] args)
            {
                Call = call;
                Args = args;
            }

            public string Call { get; }
            public object[] Args { get; }

            public override string ToString()
            {
                return Call + "(" + string.Join(", ", Args) + ")";
            }
        }
    }
}
