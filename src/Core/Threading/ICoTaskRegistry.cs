using System;

namespace Carbon.Core.Threading
{
    /// <summary>
    /// Runs named co-operative tasks: entryPoint is called every periodMS milliseconds, and an
    /// exception it throws goes to exceptionHandler.
    /// </summary>
    public interface ICoTaskRegistry
    {
        void RegisterCoTask(string name, Action entryPoint, Action<Exception> exceptionHandler, int periodMS, ProfilerHooks profilerHooks);

        void UnregisterCoTask(string name);

        void ModifyCoTaskPeriod(string name, int periodMS);
    }
}
