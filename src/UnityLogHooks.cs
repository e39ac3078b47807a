using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Services;
using Carbon.Core.Threading;
using Carbon.Core.Unity;
using UnityEngine;

namespace Carbon.Core.Unity
{
    public class UnityLogHooks : StandardLogHooks, ILogHandler
    {
        private const string           kOutputLogFile = "Player.log";
        private static readonly char[] sEolChars = new char[]{ '\r', '\n' };

        private readonly UnityLogSettings mUnityLogSettings;

        private readonly ILogger    mUnityLogger;
        private readonly ILogHandler mUnityLogHandler;

        private bool mTeeLogsToUnity;

        // Set on a thread while FallbackLogMessage hands a message to the engine's logger; shared
        // by every instance, as Log and the engine's logger are.
        private static readonly ThreadLocalData<bool> sEnteredLogSystemAlready = new ThreadLocalData<bool>();

        /// <summary>
        /// Default settings; the engine's handler at this time is kept to receive the messages
        /// that are forwarded to the engine while these hooks are its handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnityLogHooks()
        {
            mUnityLogSettings = new UnityLogSettings();
            mUnityLogHandler = UnityEngine.Debug.unityLogger.logHandler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override BuildInfo GetBuildInfo()
        {
            return UnityMiscHelpers.GetUnityBuildInfo();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp()
        {
            if(mIsSetup)
            { This.Throw<InvalidOperationException>("Already setup"); }

            mTeeLogsToUnity = true;

            base.SetUp();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()
        {
            if(!mIsSetup)
            { This.Throw<InvalidOperationException>("Not setup"); }

            mTeeLogsToUnity = false;

            base.TearDown();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnLoggerMessage(object sender, Log.Severity sev, Log.Channel channel, string message, StackTrace stackTrace)
        {
            if(mTeeLogsToUnity)
            {

                // IMPORTANT!!
                //
                // Unity 4 pauses on error for FATAL or ERROR. That means we can only let unity know
                //   about log for anything lesser (warnings etc.).
                //
                if(sev != Log.Severity.ERROR && sev != Log.Severity.FATAL)
                {

                    // Retail builds always fall back to native Unity for the IO, as we should
                    //   be perf tuned there anyway.
                    //
#if(!USE_CARBON_LOGS_ONLY_IN_RETAIL)
                    FallbackLogMessage(sender, sev, channel, message, stackTrace == null ? null : stackTrace.ToString());
#else
                    if(mUnityLogSettings.TeeCarbonToNative)
                    {
                        UnityEngine.Debug.unityLogger.Log(CarbonSeverityToUnityLogType(sev), UnityFormatLogMessage(sender, sev, channel, message, stackTrace == null ? null : stackTrace.ToString()));
                    }
#endif

                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnException(object sender, Exception ex)
        {
            if(mTeeLogsToUnity)
            {
                FallbackLogMessage(sender, Log.Severity.FATAL, Log.Channel.Debug, ex.Message, ex.StackTrace);
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnAssert(string message, System.Diagnostics.StackTrace stackTrace, bool debug)
        {
            // Unity and Visual Studio pop modal dialogs on asserts so it's useful to override the default behavior.
            Log.Error("Assert Failed: {0}\n{1}", message, stackTrace == null || !debug ? "No stack trace." : stackTrace.ToString());
        }

        #region Unity ILogHandler implementation

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ILogHandler.LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
        {
            // If we're in Unity and are inside of Unity we should log the data to Unity
            // as a fallback. Context does not map properly unfortunately.

            // We don't want this to happen in retail instances because the Unity framework
            // damn near pauses when logging to the console.

            // A message that the log code is forwarding to the engine goes on to the engine's own
            // handler, so it does not come back into Log.
            if(sEnteredLogSystemAlready.Value)
            {
                mUnityLogHandler.LogFormat(logType, context, format, args);
                return;
            }

#if(!USE_CARBON_LOGS_ONLY_IN_RETAIL)

            if(mUnityLogSettings.FallbackUnityToCarbon)
            {
                Log.Debug(String.Format(format, args));
            }
            else
            { this.OnUnityLogMessageReceived(String.Format(format, args), null, logType); }

#endif
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ILogHandler.LogException(Exception exception, UnityEngine.Object context)
        {
            // See note about LogFormat as this is basically the same thing.
            // See ILogHandler in unity for documentation.

#if(!USE_CARBON_LOGS_ONLY_IN_RETAIL)
            if(mUnityLogSettings.FallbackUnityToCarbon)
            {
                Log.Error(exception.ToString());
            }
            else
            { this.OnUnityLogMessageReceived(exception.Message, exception.StackTrace, LogType.Error); }
#endif
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnUnityLogMessageReceived(string logString, string stackTrace, LogType type)
        {
            {
                // Normally you wouldn't spew up into "Debug" if you already knew something is an error, but for Unity we know that
                //   it's on them and they're dumping logs with log channels that are sloppy. We should stuff them into debug.
                Log.Message(UnityLogTypeToCarbonSeverity(type), Log.Channel.Debug, stackTrace == null ? logString : logString + "\n" + stackTrace);
            }
        }

        #endregion

        #region Science ᕙ(`▿´)ᕗ
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void FallbackLogMessage(object sender, Log.Severity sev, Log.Channel channel, string message, string stackTraceString)
        {
            var logType = CarbonSeverityToUnityLogType(sev);

            if(mUnityLogSettings.TeeCarbonToNative)
            {
                sEnteredLogSystemAlready.Value = true;
                try
                {
                    UnityEngine.Debug.unityLogger.Log(logType, UnityFormatLogMessage(sender, sev, channel, message, stackTraceString));
                }
                finally
                {
                    sEnteredLogSystemAlready.Value = false;
                }
            }
        }

        /// <summary>
        /// Formats a log message, the way that you'd want Unity to format logs
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static string UnityFormatLogMessage(object sender, Log.Severity sev, Log.Channel channel, string message, string stackTraceString)
        {
            return StandardFormatLogMessage(sender, sev, channel, message, stackTraceString, "", sEolChars[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_ASSERT_DEBUG")]
        private void FailIfReenteringLogSystem()
        {
            Log.Assert(sEnteredLogSystemAlready.Value == false, "Unity code is trying to log data from the same context it's been inside the log code");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static Log.Severity UnityLogTypeToCarbonSeverity(LogType logType)
        {
            switch(logType)
            {
                default:

                    Log.Warning("Unknown Unity LogType mapping for " + logType);
                    return Log.Severity.MESSAGE;

                case LogType.Log:         return Log.Severity.MESSAGE;
                case LogType.Warning:     return Log.Severity.WARN;
                case LogType.Error:       return Log.Severity.ERROR;

                case LogType.Exception:
                case LogType.Assert:      return Log.Severity.FATAL;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static LogType CarbonSeverityToUnityLogType(Log.Severity sev)
        {
            switch(sev)
            {
                default:
                {
                    if(Debugger.IsAttached)
                        Debugger.Break();

                    throw new ArgumentOutOfRangeException(nameof(sev), "Unknown Carbon Log Severity for " + sev);
                }

                case Log.Severity.MESSAGE:          return LogType.Log;
                case Log.Severity.WARN:             return LogType.Warning;
                case Log.Severity.ERROR:            return LogType.Error;
                case Log.Severity.FATAL:            return LogType.Exception;
            }
        }

        #endregion
    }
}
