/*
 * Lifecycle states of the application, from start-up and running through quitting, restarting or
 * session end.
 */
namespace ObmeLia.Enums
{
    public enum ApplicationState
    {
        Initializing,
        Running,
        Quitting,
        Restarting,
        SessionEnding
    }
}
