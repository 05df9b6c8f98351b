/*
 * Declares encrypting and storing a key value under an akey and ukey pair, and decrypting it
 * again.
 */
namespace ObmeLia.DesktopAuthenticator.Services
{
    public interface IDesktopAuthenticatorEncryptionService
    {
        void EncryptAndStoreAuthenticatorKey(string akey, string ukey, string dakey);
        string DecryptAndRetrieveAuthenticatorKey(string akey, string ukey);
    }
}
