using System;

namespace ObmeLia.Logging
{
    /// <summary>
    /// The logger every part of the product writes through; implemented by <see cref="NLogLoggerAdapter"/>.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Check these before building a costly message, so a disabled level skips the work.
        /// </summary>
        bool IsTraceEnabled { get; }
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }

        void Trace(string message);
        void Trace(string message, Exception exception);
        /// <summary>
        /// The exception comes before the params array so it cannot be taken as a format argument.
        /// </summary>
        void TraceFormat(string format, params object[] args);
        void TraceFormat(string format, Exception exception, params object[] args);

        void Debug(string message);
        void Debug(string message, Exception exception);
        void DebugFormat(string format, params object[] args);
        void DebugFormat(string format, Exception exception, params object[] args);

        void Info(string message);
        void Info(string message, Exception exception);
        void InfoFormat(string format, params object[] args);
        void InfoFormat(string format, Exception exception, params object[] args);

        void Warn(string message);
        void Warn(string message, Exception exception);
        void WarnFormat(string format, params object[] args);
        void WarnFormat(string format, Exception exception, params object[] args);
        /// <summary>
        /// Only warn, error and fatal have AndReport variants; warn takes no exception, and for
        /// error and fatal it is optional.
        /// </summary>
        void WarnAndReport(string message);

        void Error(string message);
        void Error(string message, Exception exception);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(string format, Exception exception, params object[] args);
        void ErrorAndReport(string message, Exception exception = null);

        void Fatal(string message);
        void Fatal(string message, Exception exception);
        void FatalFormat(string format, params object[] args);
        void FatalFormat(string format, Exception exception, params object[] args);
        void FatalAndReport(string message, Exception exception = null);
    }
}
