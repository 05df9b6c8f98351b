using System;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using WelsaTra.Utilities.Services;

/// <summary>
/// Desktop authenticator signing keys of an akey/ukey pair: hardware-backed keys live in the TPM
/// (their blobs in the key store), software-backed keys in the key store. Biometric keys are
/// Windows Hello keys of the user's session, which this service does not hold.
/// </summary>
public class RemoteKeyProvider : IDesktopAuthenticatorSigningService
{
    private readonly ITpmConnector _tpmConnector;
    private readonly ITpmService _tpmService;
    private readonly IKeyStorageService _keyStorageService;
    private readonly ISoftwareEncryptionService _softwareEncryptionService;

    public RemoteKeyProvider(ITpmConnector tpmConnector, ITpmService tpmService, IKeyStorageService keyStorageService, ISoftwareEncryptionService softwareEncryptionService)
    {
        _tpmConnector = tpmConnector;
        _tpmService = tpmService;
        _keyStorageService = keyStorageService;
        _softwareEncryptionService = softwareEncryptionService;
    }

    public string CreateAuthenticatorSigningKey(KeypairType keypairType, string akey, string ukey)
    {
        var privateKeyFileName = GetPrivateKeyFileName(keypairType, akey, ukey);
        switch (keypairType)
        {
            case KeypairType.HardwareBacked:
                using (var tpm = _tpmConnector.Connect())
                {
                    _tpmService.RemovePersistedKeyIfPresent(tpm, privateKeyFileName);
                    var (publicKey, privateKey) = _tpmService.CreateSigningKey(tpm);
                    _keyStorageService.StoreKey(privateKeyFileName, privateKey.GetTpmRepresentation());
                    _keyStorageService.StoreKey(GetPublicKeyFileName(akey, ukey), publicKey.GetTpmRepresentation());
                    return _tpmService.ExportTpmEcdsaPublicKeyAsPem(publicKey, false);
                }
            case KeypairType.SoftwareBacked:
                var (softwarePublicKey, softwarePrivateKey) = _softwareEncryptionService.CreateEcdsaSigningKey();
                _keyStorageService.StoreKey(privateKeyFileName, softwarePrivateKey);
                return CryptoUtilities.ExportDerKeyAsPem(softwarePublicKey, false);
            default:
                throw new NotSupportedException("Unsupported authenticator keypair type " + keypairType);
        }
    }

    public byte[] SignAuthenticatorPayload(KeypairType keypairType, string akey, string ukey, byte[] dataToSign)
    {
        var privateKeyFileName = GetPrivateKeyFileName(keypairType, akey, ukey);
        switch (keypairType)
        {
            case KeypairType.HardwareBacked:
                var privateKeyBytes = _keyStorageService.RetrieveKey(privateKeyFileName);
                var publicKeyBytes = _keyStorageService.RetrieveKey(GetPublicKeyFileName(akey, ukey));
                using (var tpm = _tpmConnector.Connect())
                {
                    var keyHandle = _tpmService.LoadPersistentKey(tpm, publicKeyBytes, privateKeyBytes, privateKeyFileName);
                    var signature = _tpmService.SignData(tpm, keyHandle, dataToSign);
                    _tpmService.CleanupHandle(tpm, keyHandle);
                    return signature;
                }
            case KeypairType.SoftwareBacked:
                return _softwareEncryptionService.SignData(_keyStorageService.RetrieveKey(privateKeyFileName), dataToSign);
            default:
                throw new NotSupportedException("Unsupported authenticator keypair type " + keypairType);
        }
    }

    private static string GetPrivateKeyFileName(KeypairType keypairType, string akey, string ukey) =>
        keypairType == KeypairType.SoftwareBacked ? $"authenticatorprivatekey-software-{akey}-{ukey}" : $"authenticatorprivatekey-{akey}-{ukey}";

    private static string GetPublicKeyFileName(string akey, string ukey) => $"authenticatorpublickey-{akey}-{ukey}";
}
