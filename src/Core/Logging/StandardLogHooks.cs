using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Carbon.Core.Services;

namespace Carbon.Core
{
    /// <summary>
    /// Writes what Log reports to the console. SetUp subscribes to Log's events and writes the
    /// build info; TearDown unsubscribes. Subclasses route the messages elsewhere.
    /// </summary>
    public class StandardLogHooks : ISetUp
    {
        // --- Fields ---
        protected bool mIsSetup;

        // --- Methods ---
        public virtual void SetUp()
        {
            Log.MessageLogged += OnLoggerMessage;
            Log.ExceptionLogged += OnException;
            Log.AssertFailed += OnAssert;
            mIsSetup = true;

            Log.Info("Build: " + GetBuildInfo());
        }

        public virtual void TearDown()
        {
            Log.MessageLogged -= OnLoggerMessage;
            Log.ExceptionLogged -= OnException;
            Log.AssertFailed -= OnAssert;
            mIsSetup = false;
        }

        protected virtual BuildInfo GetBuildInfo()
        {
            var assembly = Assembly.GetEntryAssembly() ?? typeof(StandardLogHooks).Assembly;
            var name = assembly.GetName();
            return new BuildInfo(name.Name, name.Version?.ToString(), Environment.OSVersion.ToString());
        }

        protected virtual void OnLoggerMessage(object sender, Log.Severity sev, Log.Channel channel, string message, StackTrace stackTrace)
        {
            FallbackLogMessage(sender, sev, channel, message, stackTrace == null ? null : stackTrace.ToString());
        }

        protected virtual void OnException(object sender, Exception ex)
        {
            FallbackLogMessage(sender, Log.Severity.FATAL, Log.Channel.General, ex.Message, ex.StackTrace);
        }

        protected virtual void OnAssert(string message, StackTrace stackTrace, bool debug)
        {
            FallbackLogMessage(null, Log.Severity.FATAL, Log.Channel.General, "Assert Failed: " + message,
                stackTrace == null || !debug ? null : stackTrace.ToString());
        }

        /// <summary>
        /// Writes one formatted message to the console.
        /// </summary>
        protected virtual void FallbackLogMessage(object sender, Log.Severity sev, Log.Channel channel, string message, string stackTraceString)
        {
            Console.WriteLine(StandardFormatLogMessage(sender, sev, channel, message, stackTraceString, "", '\n'));
        }

        /// <summary>
        /// "{prefix}[SEVERITY][Channel] sender: message", then eol and the stack trace when there
        /// is one; the sender part is left out when sender is null.
        /// </summary>
        protected static string StandardFormatLogMessage(object sender, Log.Severity sev, Log.Channel channel, string message, string stackTraceString, string prefix, char eol)
        {
            var text = new StringBuilder(prefix);
            text.Append('[').Append(sev).Append("][").Append(channel).Append("] ");
            if (sender != null)
            {
                text.Append(sender).Append(": ");
            }

            text.Append(message);
            if (!string.IsNullOrEmpty(stackTraceString))
            {
                text.Append(eol).Append(stackTraceString);
            }

            return text.ToString();
        }
    }
}
