using System.Text;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using WelsaTra.Utilities.Services;

/// <summary>
/// Keeps the desktop authenticator key (dakey) of an akey/ukey pair encrypted in the key store,
/// as the computer key is kept: a new software RSA key pair per store, its private key stored
/// beside the cipher.
/// </summary>
public class LocalKeyProvider : IDesktopAuthenticatorEncryptionService
{
    private readonly IKeyStorageService _keyStorageService;
    private readonly ISoftwareEncryptionService _softwareEncryptionService;

    public LocalKeyProvider(ITpmConnector tpmConnector, ITpmService tpmService, IKeyStorageService keyStorageService, ISoftwareEncryptionService softwareEncryptionService)
    {
        _keyStorageService = keyStorageService;
        _softwareEncryptionService = softwareEncryptionService;
    }

    public void EncryptAndStoreAuthenticatorKey(string akey, string ukey, string dakey)
    {
        var (publicKey, privateKey) = _softwareEncryptionService.CreateRsaEncryptionKey();
        _keyStorageService.StoreKey(GetPrivateKeyFileName(akey, ukey), privateKey);
        _keyStorageService.StoreKey(GetDakeyFileName(akey, ukey), _softwareEncryptionService.EncryptData(publicKey, Encoding.UTF8.GetBytes(dakey)));
    }

    /// <summary>
    /// Throws a FileNotFoundException when no dakey is stored for the pair.
    /// </summary>
    public string DecryptAndRetrieveAuthenticatorKey(string akey, string ukey)
    {
        var cipher = _keyStorageService.RetrieveKey(GetDakeyFileName(akey, ukey));
        var privateKey = _keyStorageService.RetrieveKey(GetPrivateKeyFileName(akey, ukey));
        return Encoding.UTF8.GetString(_softwareEncryptionService.DecryptData(privateKey, cipher));
    }

    private static string GetPrivateKeyFileName(string akey, string ukey) => $"encryptionprivatekey-software-dakey-{akey}-{ukey}";

    private static string GetDakeyFileName(string akey, string ukey) => $"software-dakey-{akey}-{ukey}";
}
