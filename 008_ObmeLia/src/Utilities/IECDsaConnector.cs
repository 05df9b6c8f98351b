/*
 * Opens a disposable ECDSA key by its key pair name.
 */
using ObmeLia.Extensions;

namespace ObmeLia.Utilities
{
    public interface IECDsaConnector
    {
        IECDsa Connect(string keypairName);
    }
}
