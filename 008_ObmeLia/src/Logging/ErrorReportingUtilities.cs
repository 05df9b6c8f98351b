/*
 * Sends warning, error and fatal reports to Sentry. Each report goes through one private path that
 * builds an event and drops anything below the Warning floor. It then either captures the event
 * or, when the SUPPRESS_SENTRY_REPORTING environment variable is true, writes the event's indented
 * JSON to the local log instead. InitializeErrorReporting and StopErrorReporting share the one SDK
 * handle held in a static field, so both replace or release the same session.
 */
using ObmeLia.Configuration;
using Sentry;
using System;
using System.IO;
using System.Text;
using System.Text.Json;

#nullable enable
namespace ObmeLia.Logging
{
    public static class ErrorReportingUtilities
    {
        /// <summary>
        /// Handle returned by SentrySdk.Init; it is null before the first init and after
        /// StopErrorReporting, so the null-conditional disposals do nothing then.
        /// </summary>
        private static IDisposable? _activeSdkSession;
        private static readonly ILog _logger = LogManager.GetLogger("ErrorReportingUtilities");
        
        private const SentryLevel SENTRY_MIN_LOG_LEVEL = SentryLevel.Warning;

        public static void InitializeErrorReporting()
        {
            // Disposing the previous handle first means a second call restarts the SDK instead of
            // leaving the old handle undisposed.
            _activeSdkSession?.Dispose();
            _activeSdkSession = SentrySdk.Init(options =>
            {
                options.Dsn = "https://00000000000000000000000000000000@o0.ingest.us.sentry.io/0";
                options.Environment = "Beta";
                options.SendDefaultPii = false;
                options.ShutdownTimeout = TimeSpan.FromSeconds(Constants.ErrorReporting.ShutdownTimeoutSeconds);
                options.SetBeforeSend((@event) =>
                {
                    if (@event.User == null)
                    {
                        @event.User = new SentryUser();
                    }
                    @event.User.IpAddress = "0.0.0.0";

                    return @event;
                });
                options.AutoSessionTracking = false;
                options.TracesSampleRate = 0.0;
                options.EnableMetrics = true;
            });
        }

        public static void StopErrorReporting()
        {
            _activeSdkSession?.Dispose();
            _activeSdkSession = null;
        }

        public static bool IsErrorReportingSuppressedByEnv()
        {
            var suppressReporting = Environment.GetEnvironmentVariable("SUPPRESS_SENTRY_REPORTING");
            if (!string.IsNullOrEmpty(suppressReporting))
            {
                // Only the text true, in any letter case, suppresses reporting; values such as 1
                // or yes, an empty string and an unset variable all report normally.
                return suppressReporting.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        public static void ReportWarning(string message)
        {
            ReportExceptionToSentry(message, null, SentryLevel.Warning);
        }

        public static void ReportError(string message)
        {
            ReportExceptionToSentry(message, null, SentryLevel.Error);
        }

        public static void ReportError(string message, Exception ex)
        {
            ReportExceptionToSentry(message, ex, SentryLevel.Error);
        }

        public static void ReportFatal(string message)
        {
            ReportExceptionToSentry(message, null, SentryLevel.Fatal);
        }

        public static void ReportFatal(string message, Exception ex)
        {
            ReportExceptionToSentry(message, ex, SentryLevel.Fatal);
        }

        private static void ReportExceptionToSentry(string message, Exception? ex, SentryLevel level)
        {
            SentryEvent sentryEvent;
            if (ex != null)
            {
                sentryEvent = new SentryEvent(ex);
            }
            else
            {
                sentryEvent = new SentryEvent();
            }

            // SentryLevel orders Debug, Info, Warning, Error, Fatal, so with Warning as the floor
            // only Debug and Info return here; the public methods above pass Warning, Error or
            // Fatal. The event is built before this check.
            if (level < SENTRY_MIN_LOG_LEVEL)
            {
                return;
            }

            // Set essential event properties
            sentryEvent.Level = level;
            sentryEvent.Message = new SentryMessage { Message = message };

            // The variable is read on every report, so setting or clearing it while running
            // changes the behaviour of the next report.
            if (IsErrorReportingSuppressedByEnv())
            {
                // Log the event JSON instead of sending it
                var json = SerializeSentryEvent(sentryEvent);
                _logger.Info($"Sentry {level} report suppressed due to SUPPRESS_SENTRY_REPORTING:\n{json}");
                return;
            }
            
            // Send directly to Sentry
            SentrySdk.CaptureEvent(sentryEvent);
        }

        private static string SerializeSentryEvent(SentryEvent sentryEvent)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    // The writer's using block ends before ToArray, so the writer is disposed and
                    // its buffered output flushed into the stream first.
                    using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                    {
                        sentryEvent.WriteTo(writer, null);
                    }
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch (Exception serializationEx)
            {
                // A serialization failure does not propagate; the suppressed-report log line still
                // gets the error text and the event's message.
                return $"Failed to serialize SentryEvent: {serializationEx.Message}. Original message: {sentryEvent.Message}";
            }
        }
    }
}
