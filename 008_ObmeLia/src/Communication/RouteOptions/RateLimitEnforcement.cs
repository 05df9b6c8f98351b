using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading.Tasks;
using ObmeLia.Exceptions.Http;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using Polly;
using Polly.RateLimiting;
using System.Threading.RateLimiting;

namespace ObmeLia.Communication.RouteOptions
{
    /// <summary>
    ///     Fixed-window rate limiter. Default is 240 requests per 60 seconds.
    ///     Override per-endpoint by passing non-default values to the constructor.
    /// </summary>
    public class RateLimitEnforcement : IRouteOptionEnforcement
    {
        private static readonly ILog _logger = LogManager.GetLogger<RateLimitEnforcement>();
        private readonly int _requestLimit;
        private readonly TimeSpan _window;
        private readonly IDateTimeProvider _dateTimeProvider;

        public bool RequiresRequestBody => false;

        // One pipeline per route — isolates the permit count and window per endpoint.
        private readonly ConcurrentDictionary<string, Lazy<ResiliencePipeline>> pipelines = new();

        // Tracks window start per route only — authoritative for RetryAfter calculation.
        private readonly ConcurrentDictionary<string, DateTime> windowStarts = new();
        /// <summary>
        /// One shared delegate is reused for every permit check, so no closure is allocated per
        /// request.
        /// </summary>
        private readonly Action _noopRateLimitAction = static () => { };

        /// <summary>
        ///     Creates a new rate limiter instance with specified limits.
        /// </summary>
        /// <param name="dateTimeProvider">Provider for date/time operations</param>
        /// <param name="requestLimit">
        ///     Maximum number of requests per window. Defaults to 240.
        /// </param>
        /// <param name="windowSeconds">
        ///     Time window in seconds. Defaults to 60.
        /// </param>
        public RateLimitEnforcement(IDateTimeProvider dateTimeProvider, int requestLimit = 240, int windowSeconds = 60)
        {
            _requestLimit = requestLimit;
            _window = TimeSpan.FromSeconds(windowSeconds);
            _dateTimeProvider = dateTimeProvider;
        }

        public Task Enforce(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            // A missing route is rejected as a bad request before any per-route limiter or window
            // start is created.
            var route = request.Url.GetRoute() ?? throw new HttpListenerException(400);

            try
            {
                EnforceRateLimit(route);
            }
            catch (RateLimiterRejectedException ex)
            {
                if (ex.RetryAfter.HasValue)
                {
                    // Rounded up so the caller never retries early; 0.2 seconds left becomes "1",
                    // and a zero wait becomes "0".
                    var retryAfterSeconds = (int)Math.Ceiling(ex.RetryAfter.Value.TotalSeconds);
                    response.Headers.Add("Retry-After", retryAfterSeconds.ToString());
                }
                // The header is added before throwing so it is already on the response when the
                // rejection is handled upstream.
                throw new TooManyRequestsHttpListenerException();
            }

            return Task.CompletedTask;
        }

        public void Enforce(Uri requestUri)
        {
            var route = requestUri.GetRoute() ?? throw new HttpListenerException(400);

            try
            {
                EnforceRateLimit(route);
            }
            catch (RateLimiterRejectedException)
            {
                // Unlike the request overload, this path only logs and sets no Retry-After.
                _logger.Warn($"Rate limit exceeded for route: {route}");
                throw new TooManyRequestsHttpListenerException();
            }
        }

        private void EnforceRateLimit(string route)
        {
            var safeRoute = route ?? string.Empty;

            // Lazy makes CreatePipeline run once per route even if GetOrAdd races and calls its
            // factory twice; otherwise two limiters could split the permit count.
            var pipeline = pipelines.GetOrAdd(
                safeRoute,
                _ => new Lazy<ResiliencePipeline>(CreatePipeline)).Value;

            // Recorded only on a route's first request and never reset; later windows are assumed
            // to tick from this instant.
            windowStarts.GetOrAdd(safeRoute, _ => _dateTimeProvider.UtcNow);

            try
            {
                // The action does nothing; executing it only acquires a permit, so rejection is
                // the sole effect.
                pipeline.Execute(_noopRateLimitAction);
            }
            catch (RateLimiterRejectedException)
            {
                // Re-throw with RetryAfter calculated from the route's window start
                throw new RateLimiterRejectedException(CalculateRetryAfter(safeRoute));
            }
        }

        private TimeSpan CalculateRetryAfter(string route)
        {
            if (!windowStarts.TryGetValue(route, out var windowStart))
            {
                return _window;
            }

            var elapsed = _dateTimeProvider.UtcNow - windowStart;

            // A window start at or after the current time yields the full window as the wait.
            if (elapsed <= TimeSpan.Zero)
                return _window;

            // Position inside the current window, for example a 60 second window with 150 seconds
            // elapsed gives 30 seconds, so the wait is 30 seconds.
            var elapsedInWindow = elapsed.Ticks % _window.Ticks;
            var retryAfter = _window.Ticks - elapsedInWindow;

            // On an exact boundary, such as 120 seconds elapsed, the new window has just opened
            // and no wait is reported.
            return elapsedInWindow == 0
                ? TimeSpan.Zero
                : TimeSpan.FromTicks(retryAfter);
        }

        private ResiliencePipeline CreatePipeline()
        {
            // QueueLimit=0 means immediate rejection when limit is reached
            var limiter = new FixedWindowRateLimiter(new FixedWindowRateLimiterOptions
            {
                PermitLimit = _requestLimit,
                Window = _window,
                QueueLimit = 0,
                AutoReplenishment = true
            });

            // Each call builds a separate limiter, so routes never share permits.
            return new ResiliencePipelineBuilder()
                .AddRateLimiter(limiter)
                .Build();
        }
    }
}
