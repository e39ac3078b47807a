using System.Diagnostics;

namespace Carbon.Core
{
    /// <summary>
    /// The engine's log. Every call raises an event; log hooks (StandardLogHooks and its
    /// subclasses) subscribe to the events and write the messages out. With no hook subscribed
    /// messages go nowhere.
    /// </summary>
    public static class Log
    {
        // --- Types ---
        public enum Severity
        {
            MESSAGE,
            WARN,
            ERROR,
            FATAL,
            LEVEL_COUNT
        }

        public enum Channel
        {
            General,
            Debug
        }

        public delegate void MessageHandler(object sender, Severity sev, Channel channel, string message, StackTrace stackTrace);

        public delegate void ExceptionHandler(object sender, System.Exception ex);

        public delegate void AssertHandler(string message, StackTrace stackTrace, bool debug);

        // --- Constants ---
#if DEBUG
        private const bool kDebugBuild = true;
#else
        private const bool kDebugBuild = false;
#endif

        // --- Events ---

        /// <summary>
        /// Raised for every message; the stack trace is captured for ERROR and FATAL only, and is
        /// null otherwise. The sender is null for messages logged through these static calls.
        /// </summary>
        public static event MessageHandler MessageLogged;

        /// <summary>
        /// Raised by Exception.
        /// </summary>
        public static event ExceptionHandler ExceptionLogged;

        /// <summary>
        /// Raised when an Assert fails; debug is true in a DEBUG build.
        /// </summary>
        public static event AssertHandler AssertFailed;

        // --- Methods ---
        public static void Error(string format, params object[] args)
        {
            Message(Severity.ERROR, Channel.General, string.Format(format, args));
        }

        public static void Error(string message)
        {
            Message(Severity.ERROR, Channel.General, message);
        }

        public static void Warning(string message)
        {
            Message(Severity.WARN, Channel.General, message);
        }

        public static void Info(string message)
        {
            Message(Severity.MESSAGE, Channel.General, message);
        }

        public static void Debug(string message)
        {
            Message(Severity.MESSAGE, Channel.Debug, message);
        }

        public static void Message(Severity sev, Channel channel, string message)
        {
            var handler = MessageLogged;
            if (handler == null)
            {
                return;
            }

            var stackTrace = sev >= Severity.ERROR ? new StackTrace(1, true) : null;
            handler(null, sev, channel, message, stackTrace);
        }

        public static void Exception(System.Exception ex)
        {
            ExceptionLogged?.Invoke(null, ex);
        }

        public static void Assert(bool condition, string message)
        {
            if (condition)
            {
                return;
            }

            var handler = AssertFailed;
            if (handler != null)
            {
                handler(message, new StackTrace(1, true), kDebugBuild);
            }
        }
    }
}
