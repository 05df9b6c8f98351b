using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ObmeLia.SessionBridge.Messages
{
    /// <summary>
    /// Contains the response to an EH API posting
    /// </summary>
    [DataContract]
    public class HealthReportResponse : ISessionBridgeMessage
    {
        #region Properties
        /// <summary>
        /// Gets or sets the session ID
        /// </summary>
        [DataMember(Name = "session_id", IsRequired = true)]
        [Required]
        public Guid SessionId { get; set; }

        /// <summary>
        /// Gets or sets the message ID
        /// </summary>
        [DataMember(Name = "message_id", IsRequired = true)]
        [Required]
        public Guid MessageId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets the timestamp of this SERVICE-GENERATED message
        /// </summary>
        [DataMember(Name = "timestamp", IsRequired = true)]
        [Required]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Gets or sets a flag indicating whether the overall operation succeeded
        /// </summary>
        [DataMember(Name = "success", IsRequired = true)]
        [Required]
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets a brief error code indicating what went wrong
        /// </summary>
        [DataMember(Name = "error_code", EmitDefaultValue = false)]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets an error message with detail on what went wrong (or empty for success)
        /// </summary>
        [DataMember(Name = "error_message", EmitDefaultValue = false)]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the ID of the message this is a reply to
        /// </summary>
        [DataMember(Name = "reply_to", IsRequired = true)]
        [Required]
        public Guid ReplyTo { get; set; }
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
            // Error details are appended only for a failed response; on success they are omitted
            // even if ErrorCode or ErrorMessage happen to be set. A failure with null fields still
            // yields ", ErrorCode=, ErrorMessage=", because string concatenation treats null as
            // empty.
            var s = !Success ? ", ErrorCode=" + ErrorCode + ", ErrorMessage=" + ErrorMessage : string.Empty;
            // Timestamp is not part of the summary; ReplyTo is shown so the line can be matched to
            // the request whose MessageId it echoes.
            return $"HealthReportResponse (SessionId={SessionId}, MessageId={MessageId}, ReplyTo={ReplyTo}, Success={Success}{s})";
        }
        #endregion
    }
}
