namespace ObmeLia.Enums
{
    /// <summary>
    /// Represents the target file permission being requested
    /// </summary>
    public enum FilePermission
    {
        /// <summary>
        /// Default is the zero value, so an unset field means Default.
        /// </summary>
        Default,
        OwnerReadWrite
    }
}
