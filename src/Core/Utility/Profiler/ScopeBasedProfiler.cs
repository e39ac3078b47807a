using System;
using System.Collections.Generic;

namespace Carbon.Core.Utility.Profiler
{
    /// <summary>
    /// Times scopes per category within a frame. SetCurrentFrame starts a frame; each Scope, once
    /// disposed, adds its time to its category and raises MaxFramerateDuringFrame to the time
    /// since the frame started; ProcessCurrentFrame stores the frame's totals in CurrFrameData.
    /// </summary>
    public sealed class ScopeBasedProfiler<TEnum> where TEnum : struct, Enum
    {
        // --- Types ---
        public sealed class FrameData
        {
            public float m_FrameTime;
            public float m_WallTime;
            public float m_RealtimeSinceStartup;
            public float m_Vertices;
            public float m_Triangles;
            public int m_DrawCalls;
            public float m_VRAMUsedMB;
            public int m_NumVisibleSkinnedMeshes;
            public int m_NumShadowCasters;
            public readonly Dictionary<TEnum, float> m_ScopeSeconds = new Dictionary<TEnum, float>();
        }

        private sealed class ProfileScope : IDisposable
        {
            private readonly ScopeBasedProfiler<TEnum> mProfiler;
            private readonly TEnum mCategory;
            private readonly bool mAccumulate;
            private readonly long mStartNS;
            private bool mDisposed;

            public ProfileScope(ScopeBasedProfiler<TEnum> profiler, TEnum category, bool accumulate)
            {
                mProfiler = profiler;
                mCategory = category;
                mAccumulate = accumulate;
                mStartNS = Clock.NowNS;
            }

            public void Dispose()
            {
                if (mDisposed)
                {
                    return;
                }

                mDisposed = true;
                mProfiler.EndScope(mCategory, mAccumulate, mStartNS, Clock.NowNS);
            }
        }

        // --- Constants ---
        private const double kSecondsPerNS = 1.0e-9;

        // --- Fields ---
        public readonly FrameData CurrFrameData = new FrameData();

        private long mFrameStartNS = Clock.NowNS;

        // --- Properties ---

        /// <summary>
        /// The longest time, in seconds, from the start of the frame to the end of a scope closed
        /// since the last ClearMaxFramerate.
        /// </summary>
        public float MaxFramerateDuringFrame { get; private set; }

        // --- Methods ---

        /// <summary>
        /// Starts a new frame: its clock restarts and CurrFrameData is emptied.
        /// </summary>
        public void SetCurrentFrame()
        {
            mFrameStartNS = Clock.NowNS;
            CurrFrameData.m_FrameTime = 0f;
            CurrFrameData.m_WallTime = 0f;
            CurrFrameData.m_RealtimeSinceStartup = 0f;
            CurrFrameData.m_Vertices = 0f;
            CurrFrameData.m_Triangles = 0f;
            CurrFrameData.m_DrawCalls = 0;
            CurrFrameData.m_VRAMUsedMB = 0f;
            CurrFrameData.m_NumVisibleSkinnedMeshes = 0;
            CurrFrameData.m_NumShadowCasters = 0;
            CurrFrameData.m_ScopeSeconds.Clear();
        }

        public void ProcessCurrentFrame(float frameTime, float wallTime, float realtimeSinceStartup)
        {
            CurrFrameData.m_FrameTime = frameTime;
            CurrFrameData.m_WallTime = wallTime;
            CurrFrameData.m_RealtimeSinceStartup = realtimeSinceStartup;
        }

        public void ClearMaxFramerate()
        {
            MaxFramerateDuringFrame = 0f;
        }

        /// <summary>
        /// Opens a timed scope for category, closed by Dispose; with accumulate the time is added
        /// to the category's total for the frame, otherwise it replaces it.
        /// </summary>
        public IDisposable Scope(TEnum category, bool accumulate)
        {
            return new ProfileScope(this, category, accumulate);
        }

        private void EndScope(TEnum category, bool accumulate, long startNS, long endNS)
        {
            float seconds = (float)((endNS - startNS) * kSecondsPerNS);
            if (accumulate && CurrFrameData.m_ScopeSeconds.TryGetValue(category, out float total))
            {
                seconds += total;
            }

            CurrFrameData.m_ScopeSeconds[category] = seconds;

            float sinceFrameStart = (float)((endNS - mFrameStartNS) * kSecondsPerNS);
            if (sinceFrameStart > MaxFramerateDuringFrame)
            {
                MaxFramerateDuringFrame = sinceFrameStart;
            }
        }
    }
}
