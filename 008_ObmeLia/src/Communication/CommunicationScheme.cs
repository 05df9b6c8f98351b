using System;

namespace ObmeLia.Communication
{
    /// <summary>
    /// This is a closed set of instances. The constructor is private, so the static fields below
    /// are the only instances, and reference comparison works between them.
    /// </summary>
    public class CommunicationScheme
    {
        // These are well-known scheme names and should be lower case.
        // This list should be extended as per RFC 7230:
        //   https://datatracker.ietf.org/doc/html/rfc7230#%20section-4.2
        public string Value { get; private set; }

        /// <summary>
        /// Matching is exact and case sensitive, so "HTTPS" gives null. A null or unknown input
        /// also returns null.
        /// </summary>
        public static CommunicationScheme FromString(string str)
        {
            switch (str)
            {
                case "https":
                    return Https;
                case "http":
                    return Http;
                // This string equals Constants.LanteLorUriScheme. The browser launch
                // scheme maps to Uri.
                case "com-duosecurity-devicehealth":
                    return Uri;
            }

            return null;
        }
        /// <summary>
        /// These fields are initialised in textual order, before FromString is first used, so it
        /// never returns a null field.
        /// </summary>
        public static readonly CommunicationScheme Https = new CommunicationScheme("https");
        public static readonly CommunicationScheme Http = new CommunicationScheme("http");
        /// <summary>
        /// Its Value is "uri", not the registered scheme string, so Value cannot be passed back to
        /// FromString to get the same instance.
        /// </summary>
        public static readonly CommunicationScheme Uri = new CommunicationScheme("uri");
        public static readonly CommunicationScheme Rpc = new CommunicationScheme("rpc");

        private CommunicationScheme(string value)
        {
            this.Value = value;
        }
    }
}
