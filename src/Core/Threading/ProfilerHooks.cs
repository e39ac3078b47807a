namespace Carbon.Core.Threading
{
    /// <summary>
    /// How a co-task shows up in the profiler.
    /// </summary>
    public sealed class ProfilerHooks
    {
        public readonly string ScopeName;

        public ProfilerHooks(string scopeName)
        {
            ScopeName = scopeName;
        }
    }
}
