namespace Carbon.Core.Time
{
    /// <summary>
    /// A wall clock for profiling.
    /// </summary>
    public interface IClock
    {
        /// <summary>
        /// The profiling time, in seconds, for a profiler that is dumping a frame's data.
        /// </summary>
        double DumpProfileTime();
    }
}
