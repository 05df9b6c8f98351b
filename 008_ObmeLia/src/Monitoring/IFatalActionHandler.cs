namespace ObmeLia.Monitoring;

/// <summary>
/// Minimal interface for components that need to signal a fatal system event.
/// Anything that holds a reference to this interface can trigger the fatal
/// shutdown sequence without needing to know anything about what that sequence involves.
/// </summary>
public interface IFatalActionHandler
{
    /// <summary>
    /// Takes no parameters, so callers cannot pass the cause through this call.
    /// </summary>
    void Handle();
}
