/*
 * Holds one engine log entry's text, stack trace and type, with a field-by-field equality test
 * that can ignore the type.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Carbon.Core.Unity
{
    public struct UnityLogMessage
    {
        public string Condition;
        public string Stacktrace;
        public LogType Type;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnityLogMessage(string condition, string stacktrace, LogType type)
        {
            Condition = condition;
            Stacktrace = stacktrace;
            Type = type;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equal(UnityLogMessage unityLog, bool ignoretype)
        {
            // Strings compare by value here, and two null stack traces count as equal.
            return unityLog.Condition == Condition && unityLog.Stacktrace == Stacktrace && (ignoretype || unityLog.Type == Type);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equal(UnityLogMessage unityLog)
        {
            return Equal(unityLog, false);
        }
    }
}
