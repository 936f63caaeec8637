/*
 * Passes each ILogger call straight to the wrapped log4net logger. LoggerFor finds the named
 * logger in the logging repository tied to this assembly, and log4net's configuration decides its
 * levels and outputs. The overloads that take a delegate check the level first, so the message is
 * built only when that level is on.
 */
using System;
using log4net;

namespace ObriNo.Core.Infrastructure.Logging
{
    /// <summary>
    /// ILogger over a named log4net logger.
    /// </summary>
    public class Log4NetLogger : ILogger
    {
        private readonly ILog _log;

        public Log4NetLogger(ILog log)
        {
            _log = log;
        }

        public static ILogger LoggerFor(string name)
        {
            // Within this assembly's repository, asking for the same name returns the same log4net
            // logger.
            return new Log4NetLogger(LogManager.GetLogger(typeof(Log4NetLogger).Assembly, name));
        }

        public bool IsDebugEnabled => _log.IsDebugEnabled;

        public bool IsInfoEnabled => _log.IsInfoEnabled;

        public bool IsWarnEnabled => _log.IsWarnEnabled;

        public bool IsErrorEnabled => _log.IsErrorEnabled;

        public bool IsFatalEnabled => _log.IsFatalEnabled;

        public void Info(string message) => _log.Info(message);

        public void Info(Func<object> func)
        {
            if (_log.IsInfoEnabled)
            {
                _log.Info(func());
            }
        }

        public void InfoFormat(string message, params object[] data) => _log.InfoFormat(message, data);

        public void Debug(string message) => _log.Debug(message);

        /// <summary>
        /// Debug's delegate returns a string, while the delegates for Info and Warn return an
        /// object that log4net renders itself.
        /// </summary>
        public void Debug(Func<string> func)
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug(func());
            }
        }

        public void DebugFormat(string message, params object[] data) => _log.DebugFormat(message, data);

        public void Warn(string message) => _log.Warn(message);

        public void Warn(string message, Exception exception) => _log.Warn(message, exception);

        public void Warn(Func<object> func)
        {
            if (_log.IsWarnEnabled)
            {
                _log.Warn(func());
            }
        }

        public void WarnFormat(string message, params object[] data) => _log.WarnFormat(message, data);

        public void Error(string message) => _log.Error(message);

        public void Error(string message, Exception exception) => _log.Error(message, exception);

        public void ErrorFormat(string message, params object[] data) => _log.ErrorFormat(message, data);

        /// <summary>
        /// This overload formats the message itself with string.Format and the current culture,
        /// then hands it to Error so the exception stays attached. A placeholder index beyond the
        /// supplied data throws FormatException.
        /// </summary>
        public void ErrorFormat(Exception exception, string message, params object[] data) => _log.Error(string.Format(message, data), exception);

        public void Fatal(string message) => _log.Fatal(message);

        public void Fatal(string error, Exception exception) => _log.Fatal(error, exception);
    }
}
