using System;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Interface for providing access to the current date and time
    /// </summary>
    public interface IDateTimeProvider
    {
        /// <summary>
        /// Only UTC is exposed, so any conversion to local time belongs to the caller.
        /// </summary>
        DateTime UtcNow { get; }
    }
}
