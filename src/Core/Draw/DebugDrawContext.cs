using System;
using UnityEngine.Rendering;

namespace Carbon.Core
{
    /// <summary>
    /// What a drawer needs to place the shapes drawn through one context. Disposing it tells the
    /// current drawer that the scope has ended.
    /// </summary>
    public abstract class DebugDrawContext : IDisposable
    {
        // --- Fields ---
        public DebugDraw.DrawCoordinates DrawSpace;

        /// <summary>True when the shapes go at the end of the frame; otherwise they live Milliseconds from StartTime.</summary>
        public bool DiscardAtEndOfFrame;
        public long StartTime;
        public int Milliseconds;

        /// <summary>Which of the drawer's groups (one per opacity) the shapes go to.</summary>
        public int GroupIndex;
        public int SubIndex;
        public int ThreadId;
        public CameraEvent InternalCameraEvent;

        public void Dispose()
        {
            DebugDraw.Instance.InternalOnEndContextScope(this);
        }
    }
}
