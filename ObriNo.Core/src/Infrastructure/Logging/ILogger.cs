/*
 * A logging interface with Debug, Info, Warn, Error and Fatal levels. It offers plain and
 * format-string overloads and an enabled check for each level.
 */
using System;

namespace ObriNo.Core.Infrastructure.Logging
{
    public interface ILogger
    {
        void Info(string message);

        void Error(string message);

        void Error(string message, Exception exception);

        void InfoFormat(string message, params object[] data);

        void DebugFormat(string message, params object[] data);

        void ErrorFormat(Exception exception, string message, params object[] data);

        void Warn(string message, Exception exception);

        void Warn(string message);

        void WarnFormat(string message, params object[] data);

        void ErrorFormat(string message, params object[] data);

        /// <summary>
        /// The Func overloads take a delegate, so the message text is built only when an
        /// implementation invokes it.
        /// </summary>
        void Info(Func<object> func);

        void Debug(Func<string> func);

        void Debug(string message);

        void Warn(Func<object> func);

        /// <summary>
        /// Callers can check these flags before building costly log messages.
        /// </summary>
        bool IsDebugEnabled { get; }

        bool IsInfoEnabled { get; }

        bool IsWarnEnabled { get; }

        bool IsErrorEnabled { get; }

        bool IsFatalEnabled { get; }

        void Fatal(string error, Exception exception);

        void Fatal(string message);
    }
}
