using System.ComponentModel.DataAnnotations;

namespace ObmeLia.SessionBridge.Messages;

/// <summary>
/// Validates health report requests before processing.
/// </summary>
public interface ISessionBridgeReportRequestValidator
{
    /// <summary>
    /// Uses the DataAnnotations ValidationResult, where ValidationResult.Success is null.
    /// </summary>
    ValidationResult Validate(HealthReportRequest message);
}
