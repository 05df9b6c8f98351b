using System;
using ObmeLia.Health;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ObmeLia.DataAnnotations;


namespace ObmeLia.SessionBridge.Messages
{
    /// <summary>
    /// Contains the device health payload
    /// </summary>
    [DataContract]
    public class HealthReportRequest : ISessionBridgeMessage
    {
        #region Properties
        /// <summary>
        /// Gets or sets the session ID
        /// </summary>
        [DataMember(Name="session_id")]
        public Guid SessionId { get; set; }

        /// <summary>
        /// Gets or sets the message ID
        /// </summary>
        [Required]
        [DataMember(Name = "message_id", IsRequired = true)]
        public Guid MessageId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets the bridge host actual health report
        /// </summary>
        /// <remarks>
        /// Currently, these will be encrypted secure payloads that contain the actual health report.
        /// Each will contain a kind of bridge authentication token that can be verified by the service using the Bridge's public key
        /// Each Device agent will generate their own and add it to the message.  If a device agent isn't in the request, the service
        /// will reject their device health.
        /// </remarks>
        [Required]
        [DataMember(Name = "bridge_host_health_report")]
        public FenroTor BridgeHostHealthReport { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of this DEVICE-GENERATED message
        /// </summary>
        /// <remarks>
        /// While network traffic will be monitored after all this, we still need to use the device
        /// timestamp, as this could be one way to further verify the device health report and time consume.
        /// This could be important on both ends for auditing, to create some sort of freshness.
        /// </remarks>
        [DataMember(Name = "timestamp")]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Gets or sets the EH API URI for posting
        /// </summary>
        [Required]
        [DataMember(Name = "eh_service_url")]
        [PriveLio]
        public Uri ServiceUri { get; set; } = null;

        /// <summary>
        /// Gets or sets the transaction (callback) ID for the EH API posting
        /// </summary>
        [Required]
        [DataMember(Name = "txid", IsRequired = true)]
        public string TransactionID { get; set; }

        /// <summary>
        /// Gets or sets the Application Key (AKEY) for the EH API posting
        /// </summary>
        [ValidStandardKey]
        [DataMember(Name = "akey")]
        public string AKey { get; set; }

        /// <summary>
        /// Gets or sets the User Key (UKEY) for the EH API posting
        /// In the case of no user (i.e. a device health check before authentication/profile management), this is an empty string
        /// </summary>
        [DataMember(Name = "ukey")]
        [ValidStandardKey]
        public string UKey { get; set; }

        /// <summary>
        /// Gets or sets the origin of the HTTP request for the EH API posting
        /// </summary>
        [DataMember(Name = "http_origin")]
        public string HttpOrigin { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents the current <see cref="System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // The health report appears only as a presence flag, so the payload text itself never
            // ends up in the summary. The flag is False both when BridgeHostHealthReport is null
            // and when its PayloadData is null or empty, so a log line cannot tell those two cases
            // apart. Timestamp and TransactionID are left out of the summary. A null ServiceUri,
            // AKey, UKey or HttpOrigin renders as nothing after its equals sign rather than as the
            // word null. The interpolated prefix and the String.Format tail are joined into one
            // string, so any field added to the summary must keep the closing parenthesis at the
            // end of the format text, where it currently closes the whole summary.
            return $"HealthReportRequest (SessionId={SessionId}, MessageId={MessageId}, ServiceUri={ServiceUri}, AKey={AKey}, UKey={UKey}, " +
                String.Format(
               "HttpOrigin={0}, HasBridgeHostHealthReport={1})",
                    HttpOrigin,
                    !String.IsNullOrEmpty(BridgeHostHealthReport?.PayloadData));
        }
        #endregion
    }
}
