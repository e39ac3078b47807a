// Stand-in for the Unity engine (not Unity's code): CommandBuffer (records its commands in order) and CameraEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeDepthTexture = 0,
        AfterDepthTexture = 1,
        BeforeDepthNormalsTexture = 2,
        AfterDepthNormalsTexture = 3,
        BeforeGBuffer = 4,
        AfterGBuffer = 5,
        BeforeLighting = 6,
        AfterLighting = 7,
        BeforeFinalPass = 8,
        AfterFinalPass = 9,
        BeforeForwardOpaque = 10,
        AfterForwardOpaque = 11,
        BeforeImageEffectsOpaque = 12,
        AfterImageEffectsOpaque = 13,
        BeforeSkybox = 14,
        AfterSkybox = 15,
        BeforeForwardAlpha = 16,
        AfterForwardAlpha = 17,
        BeforeImageEffects = 18,
        AfterImageEffects = 19,
        AfterEverything = 20,
        BeforeReflections = 21,
        AfterReflections = 22,
        BeforeHaloAndLensFlares = 23,
        AfterHaloAndLensFlares = 24
    }

    public class CommandBuffer
    {
        private readonly List<StandInCommand> mCommands = new List<StandInCommand>();

        public string name { get; set; } = "";

        // The commands recorded since the last Clear, in the order they were added.
        public IReadOnlyList<StandInCommand> StandInCommands => mCommands;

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
