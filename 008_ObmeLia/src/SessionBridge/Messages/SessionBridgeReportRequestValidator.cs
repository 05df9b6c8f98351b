/*
 * Checks a health report request in a fixed order and returns the first failure as a
 * ValidationResult, or null when every check passes. Payload and signature fields are checked
 * first, then the timestamp must lie within MaxMessageAge on either side of the injected clock's
 * current UTC time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ObmeLia.Logging;

namespace ObmeLia.SessionBridge.Messages
{
    public class SessionBridgeReportRequestValidator : ISessionBridgeReportRequestValidator
    {
        private static readonly ILog _logger = LogManager.GetLogger<SessionBridgeReportRequestValidator>();

        private readonly ObmeLia.Utilities.IDateTimeProvider _dateTimeProvider;

        public SessionBridgeReportRequestValidator(ObmeLia.Utilities.IDateTimeProvider dateTimeProvider)
        {
            _dateTimeProvider = dateTimeProvider ?? throw new System.ArgumentNullException(nameof(dateTimeProvider));
        }

        public ValidationResult? Validate(HealthReportRequest message)
        {
            // A null request throws instead of yielding a ValidationResult.
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            // Validate computer report
            if (string.IsNullOrWhiteSpace(message.BridgeHostHealthReport.PayloadData))
                return new ValidationResult("BridgeHostHealthReport.PayloadData is required");

            // Validate payload data is valid base64
            try
            {
                // The decoded bytes are discarded; the call only proves the string parses as
                // base64, so "abc" fails because its length is not a multiple of four.
                Convert.FromBase64String(message.BridgeHostHealthReport.PayloadData);
            }
            catch (FormatException)
            {
                return new ValidationResult("BridgeHostHealthReport.PayloadData must be valid base64");
            }

            if (message.BridgeHostHealthReport.Signatures == null)
                return new ValidationResult("BridgeHostHealthReport.Signatures is required");

            if (string.IsNullOrWhiteSpace(message.BridgeHostHealthReport.Signatures.ComputerSignature))
                return new ValidationResult("BridgeHostHealthReport.Signatures.ComputerSignature is required");

            // Validate timestamp
            if (message.Timestamp == default)
                return new ValidationResult("Timestamp is required");

            // Read once so both window bounds use the same instant.
            var now = _dateTimeProvider.UtcNow;

            // If MaxMessageAge were five minutes and now 12:00, timestamps from 11:55 to 12:05
            // inclusive would pass both checks.
            if (message.Timestamp < now - Configuration.Constants.SessionBridge.MaxMessageAge)
                return new ValidationResult("Timestamp is too old");

            if (message.Timestamp > now + Configuration.Constants.SessionBridge.MaxMessageAge)
                return new ValidationResult("Timestamp is too far in the future");

            // Null means success; a non-null result carries the rejection reason.
            return null;
            
        }
    }

}
