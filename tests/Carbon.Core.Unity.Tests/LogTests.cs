/*
 * Tests the two-way bridge between the framework's Log and Unity's logger. Each test boots the
 * support code, then makes Debug.unityLogger.logHandler either a RecordingHandler, to see what Log
 * sends into Unity, or the booted UnityLogHooks, to see which Unity messages reach Log. RecordLog
 * watches the framework side through the static Log.MessageLogged event. Other tests check that
 * the hooks refuse a second SetUp or an early TearDown, that the error escalator installs them
 * with an Error filter, and how UnityLogMessage.Equal compares.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Carbon.Core.Unity.Tests
{
    public class LogTests
    {
        /// <summary>
        /// Takes the place of Unity's log handler and keeps each message as it would print.
        /// Formatted text is stored with its LogType. An exception is stored as only its Message,
        /// under LogType.Exception.
        /// </summary>
        private sealed class RecordingHandler : ILogHandler
        {
            public readonly List<(LogType Type, string Text)> Logged = new List<(LogType, string)>();

            public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
            {
                Logged.Add((logType, string.Format(format, args)));
            }

            public void LogException(Exception exception, UnityEngine.Object context)
            {
                Logged.Add((LogType.Exception, exception.Message));
            }
        }

        // Runs action while recording what reaches Log.
        private static List<(Log.Severity Sev, Log.Channel Channel, string Message)> RecordLog(Action action)
        {
            var logged = new List<(Log.Severity, Log.Channel, string)>();
            // The delegate is held in a local so that the same instance can be removed afterwards.
            // The stack argument is ignored.
            Log.MessageHandler record = (sender, sev, channel, message, stack) => logged.Add((sev, channel, message));
            Log.MessageLogged += record;
            try
            {
                action();
            }
            finally
            {
                // Removed in finally because MessageLogged is static. A handler left attached by a
                // throwing action would keep recording during every later test.
                Log.MessageLogged -= record;
            }
            return logged;
        }

        [Fact]
        public void FrameworkLogReachesUnityExceptErrors()
        {
            TestSupport.Boot();
            var unity = new RecordingHandler();
            // Replaced after Boot so that this recorder, and not whatever Boot installed, receives
            // the Unity-side output.
            Debug.unityLogger.logHandler = unity;

            Log.Warning("x");
            Log.Error("e");
            Log.Assert(false, "a");
            Log.Exception(new InvalidOperationException("boom"));

            // Only the warning and the exception arrive, because the error and the failed assert
            // are kept out of Unity.
            Assert.Equal(2, unity.Logged.Count);
            Assert.Equal((LogType.Warning, "[WARN][General] x"), unity.Logged[0]);
            Assert.Equal(LogType.Exception, unity.Logged[1].Type);
            // Only the prefix is checked, so anything appended after the message is allowed.
            Assert.StartsWith("[FATAL][Debug] boom", unity.Logged[1].Text);
        }

        [Fact]
        public void UnityLogReachesFrameworkOnTheDebugChannelWithoutComingBack()
        {
            var start = TestSupport.Boot();
            // The booted hooks become Unity's handler, so Debug calls are routed into Log.
            Debug.unityLogger.logHandler = start.LogHooks;

            var logged = RecordLog(() =>
            {
                Debug.LogWarning("y");
                Debug.unityLogger.Log(LogType.Assert, "z");
                // With the filter at Warning, Unity drops LogType.Log messages, so "filtered"
                // never reaches Log.
                Debug.unityLogger.filterLogType = LogType.Warning;
                Debug.Log("filtered");
            });

            // Assert maps to FATAL and warning to WARN, both on the Debug channel. Each appears
            // once, so Log does not echo them back into Unity and round again.
            Assert.Equal(new[] { (Log.Severity.WARN, Log.Channel.Debug, "y"), (Log.Severity.FATAL, Log.Channel.Debug, "z") }, logged);
        }

        [Fact]
        public void SetUpTwiceOrTearDownFirstThrows()
        {
            var start = TestSupport.Boot();
            // Boot has already set these hooks up, so a second SetUp is refused. A fresh instance
            // was never set up, so its TearDown is refused.
            Assert.Throws<InvalidOperationException>(() => start.LogHooks.SetUp());
            Assert.Throws<InvalidOperationException>(() => new UnityLogHooks().TearDown());
        }

        [Fact]
        public void ErrorEscalatorInstallsTheHooksWithAnErrorFilter()
        {
            TestSupport.Boot();
            var unity = new RecordingHandler();
            Debug.unityLogger.logHandler = unity;

            // Its seven test messages enter Log once each; the assert, FATAL, like the errors,
            // stays out of Unity, which pauses on them.
            var logged = RecordLog(() => UnityErrorEscalator.Initialize(null));
            Assert.IsType<UnityLogHooks>(Debug.unityLogger.logHandler);
            Assert.True(Debug.unityLogger.logEnabled);
            // With the filter at Error, warnings are dropped before the hooks see them, as the
            // second part shows.
            Assert.Equal(LogType.Error, Debug.unityLogger.filterLogType);
            Assert.Equal(new[] { Log.Severity.MESSAGE, Log.Severity.ERROR, Log.Severity.ERROR, Log.Severity.FATAL, Log.Severity.ERROR, Log.Severity.WARN, Log.Severity.MESSAGE },
                logged.ConvertAll(m => m.Sev));
            Assert.All(logged, m => Assert.Equal(Log.Channel.Debug, m.Channel));
            Assert.Empty(unity.Logged);

            // The filter keeps warnings out of Log; errors pass.
            logged = RecordLog(() =>
            {
                Debug.LogWarning("w");
                Debug.LogError("e");
            });
            // Assert.Single also fails if the warning slipped through as a second entry.
            Assert.Equal((Log.Severity.ERROR, Log.Channel.Debug, "e"), Assert.Single(logged));
        }

        [Fact]
        public void UnityLogMessageEqualComparesTextAndOptionallyType()
        {
            // Only the player is reset, because this test does not need the Log hooks.
            StandInPlayer.Reset();
            var message = new UnityLogMessage("c", "s", LogType.Warning);
            // By default Equal compares the LogType as well as both strings. Passing true drops
            // the type check but keeps the text comparison case-sensitive, so "C" against "c"
            // fails.
            Assert.True(message.Equal(new UnityLogMessage("c", "s", LogType.Warning)));
            Assert.False(message.Equal(new UnityLogMessage("c", "s", LogType.Error)));
            Assert.True(message.Equal(new UnityLogMessage("c", "s", LogType.Error), true));
            Assert.False(message.Equal(new UnityLogMessage("C", "s", LogType.Warning), true));
        }
    }
}
