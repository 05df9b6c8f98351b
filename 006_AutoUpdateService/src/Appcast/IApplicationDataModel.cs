namespace AutoUpdateService.Appcast
{
    /// <summary>
    /// The application entry of an appcast: the version on offer and where to get it.
    /// </summary>
    public interface IApplicationDataModel
    {
        string Version { get; }

        /// <summary>
        /// Lowest Windows version ("a.b.c.d") the version can be installed on.
        /// </summary>
        string MinimumSystemVersion { get; }

        /// <summary>
        /// Where the installer is downloaded from.
        /// </summary>
        string Url { get; }

        /// <summary>
        /// Base64 ECDSA signature (r and s, 32 bytes each) of the installer's SHA-512 hash.
        /// </summary>
        string WindowsDsaSignature { get; }
    }
}
