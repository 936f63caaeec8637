/*
 * Implements ILogger with every level reported as off and every method empty, so code can log
 * without checking whether it has a logger. Delegates passed to Info, Debug or Warn are never
 * called, and format strings are never applied.
 */
using System;

namespace ObriNo.Core.Infrastructure.Logging
{
    /// <summary>
    /// An ILogger that writes nothing.
    /// </summary>
    public class NullLogger : ILogger
    {
        /// <summary>
        /// One shared instance serves every caller, since the class holds no state.
        /// </summary>
        public static readonly NullLogger Instance = new NullLogger();

        /// <summary>
        /// Callers that test these flags before building costly messages skip that work entirely.
        /// </summary>
        public bool IsDebugEnabled => false;

        public bool IsInfoEnabled => false;

        public bool IsWarnEnabled => false;

        public bool IsErrorEnabled => false;

        public bool IsFatalEnabled => false;

        public void Info(string message) { }

        public void Info(Func<object> func) { }

        public void InfoFormat(string message, params object[] data) { }

        public void Debug(string message) { }

        public void Debug(Func<string> func) { }

        public void DebugFormat(string message, params object[] data) { }

        public void Warn(string message) { }

        public void Warn(string message, Exception exception) { }

        public void Warn(Func<object> func) { }

        public void WarnFormat(string message, params object[] data) { }

        public void Error(string message) { }

        public void Error(string message, Exception exception) { }

        public void ErrorFormat(string message, params object[] data) { }

        public void ErrorFormat(Exception exception, string message, params object[] data) { }

        public void Fatal(string message) { }

        public void Fatal(string error, Exception exception) { }
    }
}
