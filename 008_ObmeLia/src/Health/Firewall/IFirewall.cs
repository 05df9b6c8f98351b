namespace ObmeLia.Health.Firewall
{
    /// <summary>
    /// Collects information about the presence of a local firewall.
    /// </summary>
    public interface IFirewall
    {
        /// <summary>
        /// Checks if a local firewall is enabled.
        /// </summary>
        /// <returns> True if the firewall is enabled, otherwise False. </returns>
        bool IsEnabled();
    }
}
