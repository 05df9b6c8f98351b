using ObmeLia.Extensions;

namespace ObmeLia.Utilities
{
    public interface ITpmConnector
    {
        /// <summary>
        /// Initialize the TPM device
        /// </summary>
        /// <returns></returns>
        ITpm Connect();

        /// <summary>
        /// Check this before Connect. The ITpm returned by Connect must be disposed.
        /// </summary>
        bool IsTpmAvailable();
    }
}
