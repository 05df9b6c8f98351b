/*
 * Implements ILog on top of one NLog Logger: every public method, whatever its level, funnels
 * through the private Log overloads into a single method that builds a LogEventInfo and hands it
 * to NLog. The Format variants run string.Format first, the plain variants pass the text
 * untouched, and the AndReport variants only log. Level checks read straight from the wrapped
 * logger, so they follow NLog's configuration at the moment of the call.
 */
using System;
using NLog;

namespace ObmeLia.Logging
{
    /// <summary>
    /// Wraps an instance of NLog with the provided log interface
    /// </summary>
    public class NLogLoggerAdapter : ILog
    {
        /// <summary>
        /// The wrapped logger; its Name becomes the logger name on every event built here.
        /// </summary>
        private readonly Logger _logger;
        /// <summary>
        /// Given to NLog as the wrapper type so it skips this class's frames when it works out the
        /// calling site, such as for callsite layouts.
        /// </summary>
        private static readonly Type LoggerType = typeof(NLogLoggerAdapter);

        /// <summary>
        /// Reflects the wrapped logger's current configuration; callers can check it to skip
        /// building costly messages.
        /// </summary>
        public bool IsTraceEnabled { get { return _logger.IsTraceEnabled; } }

        public bool IsDebugEnabled { get { return _logger.IsDebugEnabled; } }

        public bool IsInfoEnabled { get { return _logger.IsInfoEnabled; } }

        public bool IsWarnEnabled { get { return _logger.IsWarnEnabled; } }

        public bool IsErrorEnabled { get { return _logger.IsErrorEnabled; } }

        public bool IsFatalEnabled { get { return _logger.IsFatalEnabled; } }

        public NLogLoggerAdapter(Logger logger)
        {
            _logger = logger;
        }

        public void Trace(string message)
        {
            Log(LogLevel.Trace, message);
        }

        public void Trace(string message, Exception exception)
        {
            Log(LogLevel.Trace, message, exception);
        }

        /// <summary>
        /// The format goes through string.Format even with no args, so literal braces must be
        /// doubled; "a{b" throws FormatException here rather than being logged.
        /// </summary>
        public void TraceFormat(string format, params object[] args)
        {
            Log(LogLevel.Trace, format, args);
        }

        /// <summary>
        /// Binds to the overload that takes the exception separately, so the exception is attached
        /// to the event and not treated as a format argument.
        /// </summary>
        public void TraceFormat(string format, Exception exception, params object[] args)
        {
            Log(LogLevel.Trace, format, exception, args);
        }


        public void Debug(string message)
        {
            Log(LogLevel.Debug, message);
        }

        public void Debug(string message, Exception exception)
        {
            Log(LogLevel.Debug, message, exception);
        }

        public void DebugFormat(string format, params object[] args)
        {
            Log(LogLevel.Debug, format, args);
        }

        public void DebugFormat(string format, Exception exception, params object[] args)
        {
            Log(LogLevel.Debug, format, exception, args);
        }


        public void Info(string message)
        {
            Log(LogLevel.Info, message);
        }

        public void Info(string message, Exception exception)
        {
            Log(LogLevel.Info, message, exception);
        }

        public void InfoFormat(string format, params object[] args)
        {
            Log(LogLevel.Info, format, args);
        }

        public void InfoFormat(string format, Exception exception, params object[] args)
        {
            Log(LogLevel.Info, format, exception, args);
        }


        public void Warn(string message)
        {
            Log(LogLevel.Warn, message);
        }

        public void Warn(string message, Exception exception)
        {
            Log(LogLevel.Warn, message, exception);
        }

        public void WarnFormat(string format, params object[] args)
        {
            Log(LogLevel.Warn, format, args);
        }

        public void WarnFormat(string format, Exception exception, params object[] args)
        {
            Log(LogLevel.Warn, format, exception, args);
        }


        public void WarnAndReport(string message)
        {
            // We don't log and report on agent
            Warn(message);
        }


        public void Error(string message)
        {
            Log(LogLevel.Error, message);
        }

        public void Error(string message, Exception exception)
        {
            Log(LogLevel.Error, message, exception);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            Log(LogLevel.Error, format, args);
        }

        public void ErrorFormat(string format, Exception exception, params object[] args)
        {
            Log(LogLevel.Error, format, exception, args);
        }

        public void ErrorAndReport(string message, Exception exception)
        {
            // We don't log and report on agent
            Error(message, exception);
        }


        public void Fatal(string message)
        {
            Log(LogLevel.Fatal, message);
        }

        public void Fatal(string message, Exception exception)
        {
            Log(LogLevel.Fatal, message, exception);
        }

        public void FatalFormat(string format, params object[] args)
        {
            Log(LogLevel.Fatal, format, args);
        }

        public void FatalFormat(string format, Exception exception, params object[] args)
        {
            Log(LogLevel.Fatal, format, exception, args);
        }

        public void FatalAndReport(string message, Exception exception)
        {
            // We don't log and report on agent
            Fatal(message, exception);
        }


        private void Log(LogLevel logLevel, string message)
        {
            // The cast picks the Exception overload; a bare null would match both it and the
            // params overload and fail to compile as ambiguous.
            Log(logLevel, message, (Exception)null);
        }

        private void Log(LogLevel logLevel, string format, params object[] args)
        {
            // Formatting happens here, before NLog sees the text, so args are applied with the
            // current culture's rules.
            Log(logLevel, string.Format(format, args), (Exception)null);
        }

        private void Log(LogLevel logLevel, string format, Exception exception, params object[] args)
        {
            Log(logLevel, string.Format(format, args), exception);
        }

        /// Directly forwards calls onto the NLog logger
        private void Log(LogLevel logLevel, string message, Exception exception)
        {
            // The finished message is supplied as the sole argument of a "{0}" template, so NLog
            // never reparses it; text such as "got {id}" is logged literally.
            var logEvent = new LogEventInfo(logLevel, _logger.Name, null, "{0}", new object[] { message }, exception);
            _logger.Log(LoggerType, logEvent);
        }
    }
}
