using System.Collections.Generic;
using System.Web;


namespace ObmeLia.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// Removes a single query parameter from a URI if it exists.
        /// </summary>
        public static Uri DropQueryParameter(this Uri uri, string queryParameterKey)
        {
            return uri.DropQueryParameters(new[] { queryParameterKey });
        }

        /// <summary>
        /// Removes query parameters from a URI if they exist, by their keys.
        /// </summary>
        public static Uri DropQueryParameters(this Uri uri, IEnumerable<string> queryParameterKeys)
        {
            // Parsing decodes values, and ToString re-encodes them, so the encoding of kept
            // parameters may differ from the input.
            var queryParameters = HttpUtility.ParseQueryString(uri.Query);

            // Removing a key that is absent does nothing. A repeated key loses all of its values.
            foreach (var key in queryParameterKeys) {
                queryParameters.Remove(key);
            }

            var uriBuilder = new UriBuilder(uri);
            // An empty collection gives an empty query, so the result has no '?'.
            uriBuilder.Query = queryParameters.ToString();

            return uriBuilder.Uri;
        }

        /// <summary>
        /// The route of a request: the first segment of the path, or null when the path is empty.
        /// </summary>
        public static string GetRoute(this Uri uri)
        {
            var route = uri.Segments.Length > 1 ? uri.Segments[1].Trim('/') : string.Empty;
            return route.Length > 0 ? route : null;
        }
    }
}
