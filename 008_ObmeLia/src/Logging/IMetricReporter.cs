/*
 * Records how long an operation took, under a key, in milliseconds.
 */
using ObmeLia.SessionBridge;
using ObmeLia.SessionBridge.Messages;
using NLog;

namespace ObmeLia.Logging;

public interface IMetricReporter
{
    void ReportDuration(string key, double milliseconds);
}
