using System;

namespace Carbon.Core
{
    public static class This
    {
        /// <summary>
        /// Throws a new TException made with message.
        /// </summary>
        public static void Throw<TException>(string message) where TException : Exception
        {
            throw (TException)Activator.CreateInstance(typeof(TException), message);
        }
    }
}
