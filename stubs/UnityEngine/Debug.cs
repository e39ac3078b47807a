// Stand-in for the Unity engine (not Unity's code): Debug, LogType, ILogHandler, ILogger and Logger (the default handler writes to the console).
using System;
using System.Globalization;

namespace UnityEngine
{
    // Unity's order, most severe first; Exception stands apart.
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);

        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }

        bool logEnabled { get; set; }

        LogType filterLogType { get; set; }

        void Log(LogType logType, object message);

        void LogFormat(LogType logType, string format, params object[] args);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
            logEnabled = true;
            filterLogType = LogType.Log;
        }

        public ILogHandler logHandler { get; set; }

        public bool logEnabled { get; set; }

        public LogType filterLogType { get; set; }

        // Exceptions always pass while logging is on; otherwise a type passes when it is at
        // least as severe as the filter (a filter of Exception lets only exceptions through).
        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled)
            {
                return false;
            }
            if (logType == LogType.Exception)
            {
                return true;
            }
            return filterLogType != LogType.Exception && logType <= filterLogType;
        }

        public void Log(LogType logType, object message)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, null, "{0}", GetString(message));
            }
        }

        public void LogFormat(LogType logType, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, null, format, args);
            }
        }

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, context, format, args);
            }
        }

        public void LogException(Exception exception, Object context)
        {
            if (logEnabled)
            {
                logHandler.LogException(exception, context);
            }
        }

        private static string GetString(object message)
        {
            if (message == null)
            {
                return "Null";
            }
            return message is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : message.ToString();
        }
    }

    public static class Debug
    {
        private static ILogger sLogger = new Logger(new ConsoleLogHandler());

        public static ILogger unityLogger => sLogger;

        public static void Log(object message)
        {
            sLogger.Log(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            sLogger.Log(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            sLogger.Log(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            sLogger.LogException(exception, null);
        }

        public static void LogFormat(string format, params object[] args)
        {
            sLogger.LogFormat(LogType.Log, format, args);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            sLogger.LogFormat(LogType.Warning, format, args);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            sLogger.LogFormat(LogType.Error, format, args);
        }

        /// <summary>
        /// Unity marks Debug.Assert Conditional on UNITY_ASSERTIONS, so its calls vanish from
        /// builds without that symbol. Here the calls always stay and run.
        /// </summary>
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                sLogger.Log(LogType.Assert, "Assertion failed");
            }
        }

        internal static void StandInReset()
        {
            sLogger = new Logger(new ConsoleLogHandler());
        }

        // Writes "[LogType] message" lines to Console.Out.
        private sealed class ConsoleLogHandler : ILogHandler
        {
            /// <summary>
            /// The context argument is ignored here. Unity's console uses it to point at the object
            /// that logged.
            /// </summary>
            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                Console.Out.WriteLine("[" + logType + "] " + string.Format(format, args));
            }

            public void LogException(Exception exception, Object context)
            {
                // Only the exception's type name and message are written, without the stack trace
                // that Unity's console shows.
                Console.Out.WriteLine("[" + LogType.Exception + "] " + exception.GetType().Name + ": " + exception.Message);
            }
        }
    }
}
