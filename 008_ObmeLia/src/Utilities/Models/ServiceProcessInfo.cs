namespace ObmeLia.Utilities.Models
{
    /// <summary>
    /// Holds one service's process number and start account. ProcessId is unsigned, matching the
    /// Windows process identifier type; a stopped service typically reports zero.
    /// </summary>
    public class ServiceProcessInfo
    {
        /// <summary>
        /// Gets or sets the ID of the process associated with the service.
        /// </summary>
        public uint ProcessId { get; set; }

        /// <summary>
        /// Gets or sets the name used by the process to sign in as when it starts.
        /// </summary>
        public string ServiceStartName { get; set; }        
    }
}
