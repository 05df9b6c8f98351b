/*
 * Declares creating a signing key and signing byte payloads, each selected by KeypairType, akey
 * and ukey.
 */
using ObmeLia.DesktopAuthenticator.Models;

namespace ObmeLia.DesktopAuthenticator.Services
{
    public interface IDesktopAuthenticatorSigningService
    {
        string CreateAuthenticatorSigningKey(KeypairType keypairType, string akey, string ukey);

        byte[] SignAuthenticatorPayload(KeypairType keypairType, string akey, string ukey, byte[] dataToSign);
    }
}
