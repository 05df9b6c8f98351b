/*
 * Origin enforcement for the local HTTP interface. The request's effective origin must match one
 * of three precompiled, case-insensitive regexes, and only then are CORS response headers echoing
 * that origin added. Any failure in that block becomes a 403 Invalid origin. The URI-only overload
 * is not supported and throws.
 */
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace ObmeLia.Communication.RouteOptions
{
    public class EvteDexEnforcement : IRouteOptionEnforcement
    {
        private static ILog logger;

        static EvteDexEnforcement()
        {
            logger = LogManager.GetLogger<EvteDexEnforcement>();

            // IgnoreCase accepts origins that differ only in letter case. Compiled moves the regex
            // build cost into this static constructor so that matching is cheaper on each request.
            var compilationOptions = RegexOptions.IgnoreCase | RegexOptions.Compiled;

            // Each pattern is anchored with ^ and $ and begins with https, so an http origin, or
            // one with a port or path after the host suffix, does not match.
            AcceptedOriginPatterns = new List<Regex> {
                new Regex("^https:\\/\\/.*[.]authportal[.]example$", compilationOptions),
                new Regex("^https:\\/\\/api-.*[.]govportal[.]example$", compilationOptions),
                new Regex("^https:\\/\\/api-.*[.]gov[.]enrollhub[.]example$", compilationOptions),
            };
        }

        /// <summary>
        /// List of regular expressions describing origins that should be allowed to call the API.
        /// Used to restrict usage of the local HTTP interface from origins that aren't trusted.
        /// </summary>
        public static readonly IReadOnlyCollection<Regex> AcceptedOriginPatterns;

        public Task Enforce(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            string origin = WebUtilities.GetEffectiveRequestOrigin(request, logger);
            try
            {
                // First throws InvalidOperationException when no pattern matches. A null origin
                // makes Match throw ArgumentNullException. Both land in the catch below and become
                // 403.
                _ = AcceptedOriginPatterns.First(pattern => pattern.Match(origin).Success);

                // The exact matched origin is echoed, not a wildcard, so the browser accepts the
                // response only for that origin.
                response.Headers.Add("Access-Control-Allow-Origin", origin);
                response.Headers.Add("Access-Control-Allow-Headers", "x-xsrftoken, content-type");
                response.Headers.Add("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                response.Headers.Add("Cache-Control", "no-store, must-revalidate");

                // Support Chrome's Private Network Access requirements.
                //  https://developer.chrome.com/blog/private-network-access-preflight/
                if (request.Headers.Get("Access-Control-Request-Private-Network") == "true")
                {
                    response.Headers.Add("Access-Control-Allow-Private-Network", "true");
                }
            }
            catch
            {
                throw new HttpListenerException(403, "Invalid origin " + origin);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// This check relies on request headers to find the origin, so a URI alone gives it nothing
        /// to test.
        /// </summary>
        public void Enforce(Uri requestUri)
        {
            throw new NotSupportedException();
        }
    }
}
