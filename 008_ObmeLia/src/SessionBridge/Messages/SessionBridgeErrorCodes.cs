namespace ObmeLia.SessionBridge.Messages;

/// <summary>
/// Error codes for session bridge responses.
/// </summary>
public static class SessionBridgeErrorCodes
{
    /// <summary>
    /// These are constants, so other assemblies compile the text in and must be rebuilt after a
    /// value changes.
    /// </summary>
    public const string RelayFailure = "relay_failure";
    public const string InternalError = "internal_error";
}
