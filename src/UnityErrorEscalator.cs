/*
 * When FEATURE_DEBUG_ESCALATEERRORS is defined, Initialize makes a UnityLogHooks instance the
 * engine logger's handler and then sends one test message of each kind through it. Without that
 * symbol, every call to the three static methods is compiled away.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Carbon.Core.Unity
{
    public class UnityErrorEscalator : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_DEBUG_ESCALATEERRORS")]
        public static void Initialize(GameObject host)
        {
            // Using the same configuration process seen in Debug.unityLogger
            ILogHandler logHandler = new UnityLogHooks();
            var currUnityLogger    = UnityEngine.Debug.unityLogger;

            // UnityLogHooks reads the engine's current handler in its constructor, before this
            // assignment, so it keeps the previous handler to forward to and not itself.
            currUnityLogger.logHandler    = logHandler;
            currUnityLogger.logEnabled    = true;
            // With Error as the filter, the engine's logger passes on only errors and exceptions.
            currUnityLogger.filterLogType = LogType.Error;

            // These calls go straight to the handler and skip the logger's filter, so all seven
            // messages reach it.
            logHandler.LogFormat(LogType.Log, null, "This is a test of the emergency log system c.");
            logHandler.LogException(new UnityLogException("This is a test of the emergency log system exceptions."), null);
            logHandler.LogException(new UnityLogCriticalException("This is a test of the emergency log system criticalexceptions."), null);
            logHandler.LogFormat(LogType.Assert, null, "This is a test of the emergency log system asserts");
            logHandler.LogFormat(LogType.Error, null, "This is a test of the emergency log system errors");
            logHandler.LogFormat(LogType.Warning, null, "This is a test of the emergency log system warning");
            logHandler.LogFormat(LogType.Log, null, "This is a test of the emergency log system info.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_DEBUG_ESCALATEERRORS")]
        public static void Shutdown()
        {
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_DEBUG_ESCALATEERRORS")]
        private static void ClearMessageData()
        {
        }
    }
}
