using System;

namespace ObmeLia.DesktopAuthenticator.Models
{
    /// <summary>
    /// The details of an authenticator enrollment, as the enroll command carried them.
    /// </summary>
    public class EnrollmentData
    {
        public Guid TransactionId { get; set; }

        public string RequestTraceGroup { get; set; }

        public string DesktopAuthenticatorKey { get; set; }

        public string AccountKey { get; set; }

        public string UserKey { get; set; }

        public Uri EnrollmentUrl { get; set; }

        public bool BiometricsRequired { get; set; }

        public string OriginNonce { get; set; }
    }
}
