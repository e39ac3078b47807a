using System;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// An exception sent through the engine's log.
    /// </summary>
    public class UnityLogException : Exception
    {
        public UnityLogException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An exception sent through the engine's log for a critical fault.
    /// </summary>
    public class UnityLogCriticalException : UnityLogException
    {
        public UnityLogCriticalException(string message) : base(message)
        {
        }
    }
}
