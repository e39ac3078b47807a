using System;
using System.Diagnostics;

namespace Carbon.Core
{
    public static class Clock
    {
        private static readonly double sNanosecondsPerTick = 1000000000.0 / Stopwatch.Frequency;

        /// <summary>
        /// The managed id of the calling thread.
        /// </summary>
        public static int ThreadId => Environment.CurrentManagedThreadId;

        /// <summary>
        /// A monotonic timestamp in nanoseconds; only differences between two readings mean
        /// anything.
        /// </summary>
        public static long NowNS => (long)(Stopwatch.GetTimestamp() * sNanosecondsPerTick);
    }
}
