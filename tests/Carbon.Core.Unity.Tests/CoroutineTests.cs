/*
 * Registers periodic tasks on the coroutine store that TestSupport boots and drives them with
 * StandInPlayer frames. The tests check call counts against the periods and that task exceptions
 * are routed to the handler. They also check that an unknown name produces a warning and that
 * unregistering or stopping ends the calls. One test skips the player, builds a bare
 * CoroutineStore and steps the handed-out enumerator by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Carbon.Core.Threading;
using UnityEngine;
using Xunit;

namespace Carbon.Core.Unity.Tests
{
    public class CoroutineTests
    {
        [Fact]
        public void TasksRunAtTheirPeriodsAndHandExceptionsToTheHandler()
        {
            var start = TestSupport.Boot();
            ICoTaskRegistry registry = start.CoroutineStore;
            int fast = 0;
            int slow = 0;
            var handled = new List<Exception>();
            // Both tasks use the same period unit, so the slow task's 500 is five times the fast
            // task's 100.
            registry.RegisterCoTask("fast", () => ++fast, handled.Add, 100, new ProfilerHooks("fast"));
            // This task throws on every run, and the exception goes to handled.Add while the task
            // keeps being scheduled.
            registry.RegisterCoTask("slow", () => { ++slow; throw new InvalidOperationException("slow"); }, handled.Add, 500, new ProfilerHooks("slow"));
            // Registration alone adds the tasks to the store, before any frame has run.
            Assert.Equal(2, start.CoroutineStore.EnumerateCoroutines().Count());
            // Registering an existing name again throws ArgumentException rather than replacing
            // the task.
            Assert.Throws<ArgumentException>(() => registry.RegisterCoTask("fast", () => { }, handled.Add, 100, null));

            // The next Update starts both, each running its entry point at once, then once a period.
            StandInPlayer.RunFrames(1 + 60);
            // The range allows one call of slack for where the last period falls against the
            // frames run.
            Assert.InRange(fast, 10, 11);
            Assert.Equal(3, slow);
            // Each of the slow task's throws reached the handler exactly once, so none was lost or
            // doubled.
            Assert.Equal(slow, handled.Count);
            Assert.All(handled, e => Assert.Equal("slow", e.Message));

            var logged = new List<(Log.Severity, string)>();
            // Captures the severity and text of every logged message so the warning can be checked
            // without a real console.
            Log.MessageHandler record = (sender, sev, channel, message, stack) => logged.Add((sev, message));
            Log.MessageLogged += record;
            try
            {
                // A period change for a name that is not registered does not throw; it only logs a
                // warning.
                registry.ModifyCoTaskPeriod("missing", 10);
            }
            finally
            {
                // Unsubscribed in finally so the recorder does not keep collecting after this
                // test.
                Log.MessageLogged -= record;
            }
            Assert.Contains((Log.Severity.WARN, "Could not find coroutine \"missing\""), logged);
        }

        [Fact]
        public void UnregisterThenStopEndsTheCalls()
        {
            var start = TestSupport.Boot();
            ICoTaskRegistry registry = start.CoroutineStore;
            int ended = 0;
            int drained = 0;
            // Null profiler hooks are accepted.
            registry.RegisterCoTask("ended", () => ++ended, e => { }, 50, null);
            registry.RegisterCoTask("drained", () => ++drained, e => { }, 50, null);
            StandInPlayer.RunFrames(10);
            Assert.True(ended > 0 && drained > 0);

            // Unregistering ends the task's own loop, so "drained" ends too.
            registry.UnregisterCoTask("drained");
            // One frame lets the already-running "drained" loop observe its unregistration and
            // finish.
            StandInPlayer.RunFrame();
            registry.UnregisterCoTask("ended");
            // "ended" is unregistered and the processor is stopped in the same step, so the 30
            // frames below must add no calls to either counter.
            start.CoroutineProcessor.Stop();
            int endedAtStop = ended;
            int drainedAtStop = drained;
            StandInPlayer.RunFrames(30);
            Assert.Equal(endedAtStop, ended);
            Assert.Equal(drainedAtStop, drained);
        }

        [Fact]
        public void UnregisteringEndsACoroutineAlreadyHandedOut()
        {
            var store = new CoroutineStore();
            ICoTaskRegistry registry = store;
            int calls = 0;
            registry.RegisterCoTask("t", () => ++calls, e => { }, 50, null);
            // Start hands the task's enumerator to the caller, and the first MoveNext runs the
            // entry point once.
            var routine = store.Start("t");
            Assert.True(routine.MoveNext());
            registry.UnregisterCoTask("t");
            // Unregistering ends this enumerator at its next step without another call of the
            // entry point.
            Assert.False(routine.MoveNext());
            Assert.Equal(1, calls);
        }

        [Fact]
        public void AModifiedPeriodIsTheOneWaited()
        {
            var start = TestSupport.Boot();
            ICoTaskRegistry registry = start.CoroutineStore;
            int calls = 0;
            registry.RegisterCoTask("t", () => ++calls, e => { }, 1000, null);
            // The change is made before any frame, and the count below matches a 100 period, not
            // 1000.
            registry.ModifyCoTaskPeriod("t", 100);
            StandInPlayer.RunFrames(1 + 60);
            Assert.InRange(calls, 10, 11);
        }

        [Fact]
        public void AnExceptionFromTheHandlerEndsTheTask()
        {
            var start = TestSupport.Boot();
            ICoTaskRegistry registry = start.CoroutineStore;
            int calls = 0;
            // The handler rethrows. The task then gets no second call, and the rethrow does not
            // escape RunFrames.
            registry.RegisterCoTask("bad", () => { ++calls; throw new InvalidOperationException(); }, e => throw e, 50, null);
            StandInPlayer.RunFrames(30);
            Assert.Equal(1, calls);
        }
    }
}
