using System.Text.RegularExpressions;
using ObmeLia.Configuration;
using ObmeLia.Extensions;
using ObmeLia.Logging;

namespace ObmeLia.Utilities
{
    public static class WebUtilities
    {
        /// <summary>
        /// The Origin header of the request, or the scheme, host and port of its Referer when the
        /// browser sent no Origin; null when it has neither.
        /// </summary>
        public static string GetEffectiveRequestOrigin(IHttpListenerRequest request, ILog logger)
        {
            var origin = request.Headers?.Get("Origin");
            if (!string.IsNullOrEmpty(origin))
            {
                return origin;
            }

            var referer = request.Headers?.Get("Referer");
            if (Uri.TryCreate(referer, UriKind.Absolute, out var refererUri))
            {
                logger.Debug("No Origin header; using the Referer's origin");
                return refererUri.GetLeftPart(UriPartial.Authority);
            }

            logger.Debug("Request has neither an Origin nor a Referer header");
            return null;
        }

        /// <summary>
        /// True for an absolute https URI whose host matches one of the patterns, by default the
        /// hosts allowed for request commands.
        /// </summary>
        public static bool IsValidValnovanUri(Uri uri, IReadOnlyCollection<Regex> hostPatterns = null)
        {
            if (uri == null || !uri.IsAbsoluteUri || uri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }

            return (hostPatterns ?? Constants.UriAllowLists.RequestCommand).Any(pattern => pattern.IsMatch(uri.Host));
        }
    }
}
