/*
 * Keeps named periodic tasks registered through ICoTaskRegistry and hands each out as an
 * enumerator that yields WaitForSecondsRealtime, so it is meant to be driven by Unity's coroutine
 * scheduler. Registering builds a context that holds the entry point, the exception handler, the
 * period and one reusable wait object. Start looks the context up by name and wraps it in
 * CoroutineEntry. That loop calls the entry point and then yields the shared wait, for as long as
 * the context's Running flag is set. ModifyCoTaskPeriod edits the shared wait in place, and
 * UnregisterCoTask clears the flag, so loops already started end after their current wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics;
using Carbon.Core.Threading;
using UnityEngine.Profiling;

namespace Carbon.Core.Unity
{
    public partial class CoroutineStore : ICoTaskRegistry
    {
        public delegate void CoroutineAdded(string name);
        public delegate void CoroutineRemoved(string name);
        public event CoroutineAdded OnCoroutineAdded;
        public event CoroutineRemoved OnCoroutineRemoved;


        private partial class CoroutineContext
        {
            public readonly string Name;
            public System.Action EntryPoint;
            public readonly Action<Exception> ExceptionHandler;
            public readonly ProfilerHooks ProfilingHooks;
            public readonly UnityEngine.WaitForSecondsRealtime WaitForSecondsRealtime;
            public int PeriodMS;
            /// <summary>
            /// Set from Clock.NowNS at the start of each pass, before the entry point runs.
            /// </summary>
            public long LastEntryTimestamp;

            /// <summary>
            /// CoroutineEntry tests this before every pass, which is after each wait returns, so
            /// clearing it ends the loop at the next check.
            /// </summary>
            public bool Running;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public CoroutineContext(string name, System.Action entryPoint, Action<Exception> exceptionHandler, int periodMS, ProfilerHooks profilingHooks)
            {
                Name = name;
                EntryPoint = entryPoint;
                ExceptionHandler = exceptionHandler;
                ProfilingHooks = profilingHooks;
                PeriodMS = periodMS;
                // One instance per context is reused for every wait; periodMS 250 gives 0.25
                // seconds, and the float division keeps a period under 1000 ms from truncating to
                // zero.
                WaitForSecondsRealtime = new UnityEngine.WaitForSecondsRealtime(periodMS / 1000f);
            }
        }

        private Dictionary<string, CoroutineContext> mContexts = new Dictionary<string, CoroutineContext>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ICoTaskRegistry.RegisterCoTask(string name, System.Action entryPoint, System.Action<System.Exception> exceptionHandler, int periodMS, ProfilerHooks profilerHooks)
        {
            var context = new CoroutineContext(name, entryPoint, exceptionHandler, periodMS, profilerHooks);
            context.Running = true;

            // Dictionary.Add throws ArgumentException on a duplicate name before the added event
            // is raised, and the first registration stays in place.
            mContexts.Add(context.Name, context);

            OnCoroutineAdded?.Invoke(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ICoTaskRegistry.UnregisterCoTask(string name)
        {
            // Removing the entry ends the enumerators already handed out once their current wait
            // ends.
            if (mContexts.Remove(name, out var context)) context.Running = false;
            // Raised even when no coroutine had that name.
            OnCoroutineRemoved?.Invoke(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ICoTaskRegistry.ModifyCoTaskPeriod(string name, int periodMS)
        {
            CoroutineContext context;
            if (!mContexts.TryGetValue(name, out context))
            {
                Log.Warning($"Could not find coroutine \"{name}\"");
                return;
            }

            // The coroutine waits on the WaitForSecondsRealtime held in the context, so its wait
            // time changes too; a wait already begun keeps its end.
            context.PeriodMS = periodMS;
            context.WaitForSecondsRealtime.waitTime = periodMS / 1000f;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IEnumerator> EnumerateCoroutines()
        {
            // The dictionary is walked lazily, so registering or unregistering while the result is
            // still being enumerated makes the dictionary enumerator throw
            // InvalidOperationException.
            foreach (var context in mContexts)
            {
                yield return Start(context.Value.Name);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator Start(string coroutineName)
        {
            CoroutineContext context;
            if (!mContexts.TryGetValue(coroutineName, out context))
            {
                throw new Exception($"No coroutine '{coroutineName}' exists.");
            }

            // Each call makes a new enumerator over the same context, so starting one name twice
            // runs its entry point in two loops that share the period and the Running flag.
            return CoroutineEntry(context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop(string coroutineName)
        {
            // A bit shotgunny right now and removes all contexts.
            mContexts.Clear();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerator CoroutineEntry(CoroutineContext context)
        {
            Log.Debug($"  Coroutine work for {context.Name} starting.");

            while (context.Running)
            {
                try
                {
                    context.LastEntryTimestamp = Clock.NowNS;

                    OnScopeBegin(context.ProfilingHooks.ScopeName);
                    context.EntryPoint();
                }
                catch (Exception ex)
                {
                    // The handler takes the exception and the loop goes on to wait and run again;
                    // only an exception thrown by the handler itself leaves the enumerator.
                    context.ExceptionHandler(ex);
                }
                finally
                {
                    // Ends the sample opened above even when EntryPoint throws.
                    OnScopeEnd();
                }

                // The first pass runs as soon as the enumerator is first advanced, and each later
                // pass follows one period.
                yield return context.WaitForSecondsRealtime;
            }
        }



        /// <summary>
        /// Without FEATURE_PROFILE_MARK defined, calls to this method and to OnScopeEnd are removed
        /// together with their arguments, so the scope name is not even read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_PROFILE_MARK")]
        private static void OnScopeBegin(string scopeName)
        {
            Profiler.BeginSample(scopeName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_PROFILE_MARK")]
        private static void OnScopeEnd()
        {
            Profiler.EndSample();
        }
    }

}
