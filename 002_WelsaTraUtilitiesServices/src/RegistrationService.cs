/*
 * Manages TPM-backed and software-backed keys for user, computer and device identities, keeping
 * every key blob as a named file in IKeyStorageService. Signing loads the stored public and
 * private blobs, opens a TPM connection, loads the key, signs, and releases the handle before the
 * connection is disposed. Secret strings are encrypted either with a fresh TPM encryption key or
 * with a fresh software RSA key, and the ciphertext is stored beside that key. The file name
 * helpers at the end fix the naming scheme that ties all these operations together. The private
 * key file name also serves as the TPM persistence identifier.
 */
using System.Security.Cryptography;
using System.Text;

using ObmeLia.Exceptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

using Tpm2Lib;

namespace WelsaTra.Utilities.Services;

public class RegistrationService : IRegistrationService
{
    private readonly ITpmConnector TpmConnector;
    private readonly ITpmService TpmService;
    private readonly IKeyStorageService KeyStorageService;
    private readonly IECDsaConnector ECDsaConnector;
    private readonly IHashingService HashingService;
    private readonly ISoftwareEncryptionService SoftwareEncryptionService;

    public RegistrationService(ITpmConnector tpmConnector, ITpmService tpmService, IKeyStorageService keyStorageService, IECDsaConnector eCDsaConnector, IHashingService hashingService, ISoftwareEncryptionService softwareEncryptionService)
    {
        TpmConnector = tpmConnector;
        TpmService = tpmService;
        KeyStorageService = keyStorageService;
        ECDsaConnector = eCDsaConnector;
        HashingService = hashingService;
        SoftwareEncryptionService = softwareEncryptionService;
    }

    private static ObmeLia.Logging.ILog logger = ObmeLia.Logging.LogManager.GetLogger<RegistrationService>();

    /// <summary>
    /// Both files must be readable for this to return true. Any exception, including an
    /// ArgumentException from an invalid name, yields false.
    /// </summary>
    public bool HasSigningKey(string akey, string ukey)
    {
        try 
        {
            KeyStorageService.RetrieveKey(GetUserSigningPrivateKeyFileName(akey, ukey));
            KeyStorageService.RetrieveKey(GetUserSigningPublicKeyFileName(akey, ukey));
            return true;
        } catch (Exception) 
        {
            return false;
        }
    }

    public string CreateUserSigningKey(string akey, string ukey)
    {
        var privateKeyFileName = GetUserSigningPrivateKeyFileName(akey, ukey);
        var publicKeyFileName = GetUserSigningPublicKeyFileName(akey, ukey);
        // Keys are stored only after the TPM creates them. A later call with the same akey and
        // ukey replaces both files and clears the old persisted key first.
        using(var tpm = TpmConnector.Connect())
        {
            // Remove any old keys that may have been persisted for some reason
            TpmService.RemovePersistedKeyIfPresent(tpm, privateKeyFileName);

            // Create the signing key
            var (tpmPublicKey, tpmPrivateKey) = TpmService.CreateSigningKey(tpm);

            // Store the private key
            KeyStorageService.StoreKey(privateKeyFileName, tpmPrivateKey.GetTpmRepresentation());

            // Store the persisted public key
            KeyStorageService.StoreKey(publicKeyFileName, tpmPublicKey.GetTpmRepresentation());

            // Return the PEM of the public key
            return TpmService.ExportTpmEcdsaPublicKeyAsPem(tpmPublicKey, false);
        }
    }

    /// <summary>
    /// This reuses an existing public key unless it is missing or the caller flags it as missing,
    /// in which case a new keypair overwrites both files.
    /// </summary>
    public string GetOrCreateValnovanComputerSigningKey(string akey, bool isComputerPublicKeyMissing)
    {
        return GetOrCreateComputerSigningKey(GetAKeyComputerSigningPublicKeyFileName(akey), GetAKeyComputerSigningPrivateKeyFileName(akey), akey, isComputerPublicKeyMissing);
    }

    public void RemoveValnovanComputerKeys(string akey)
    {
        var privateKeyFileName = GetAKeyComputerSigningPrivateKeyFileName(akey);
        var publicKeyFileName = GetAKeyComputerSigningPublicKeyFileName(akey);

        // The TPM persisted key is removed before the files are deleted, and DeleteKeys ignores
        // files that are already gone.
        using(var tpm = TpmConnector.Connect())
        {
            // Remove the private key from TPM persistence, if present
            TpmService.RemovePersistedKeyIfPresent(tpm, privateKeyFileName);
        }

        // Delete any stored keys, if present
        KeyStorageService.DeleteKeys([privateKeyFileName, publicKeyFileName]);

        return;
    }

    public byte[] Sign(string akey, string ukey, byte[] dataToSign)
    {
        var privateKeyFileName = GetUserSigningPrivateKeyFileName(akey, ukey);
        var publicKeyFileName = GetUserSigningPublicKeyFileName(akey, ukey);
        // Both blobs are read before the TPM is opened, so a missing key file throws without any
        // TPM work.
        var privateKeyBytes = KeyStorageService.RetrieveKey(privateKeyFileName);
        var publicKeyBytes = KeyStorageService.RetrieveKey(publicKeyFileName);
        using(var tpm = TpmConnector.Connect())
        {
            // The private key file name doubles as the persistence identifier, matching the name
            // used by RemovePersistedKeyIfPresent in CreateUserSigningKey and RemoveKeys.
            var keyHandle = TpmService.LoadPersistentKey(tpm, publicKeyBytes, privateKeyBytes, privateKeyFileName);
            var signatureResult = TpmService.SignData(tpm, keyHandle, dataToSign);
            TpmService.CleanupHandle(tpm, keyHandle);
            return signatureResult;
        }
    }

    /// <summary>
    /// The string is encoded as UTF-8, so a verifier must hash the same UTF-8 bytes.
    /// </summary>
    public byte[] Sign(string akey, string ukey, string stringToSign) => Sign(akey, ukey, Encoding.UTF8.GetBytes(stringToSign));

    public bool VerifySignature(string akey, string ukey, byte[] signedData, byte[] signature)
    {
        // Verification needs no TPM connection; the stored public blob is converted to PEM and
        // imported into a software ECDsa object.
        var publicKey = Marshaller.FromTpmRepresentation<TpmPublic>(KeyStorageService.RetrieveKey(GetUserSigningPublicKeyFileName(akey, ukey)));
        using (var key = ECDsa.Create())
        {
            key.ImportFromPem(TpmService.ExportTpmEcdsaPublicKeyAsPem(publicKey, false));
            // TpmService.SignData signs the SHA-256 of the data's SHA-256.
            return key.VerifyHash(SHA256.HashData(SHA256.HashData(signedData)), signature, DSASignatureFormat.Rfc3279DerSequence);
        }
    }

    /// <summary>
    /// This follows the same flow as user Sign, but uses the akey-only computer key names.
    /// </summary>
    public byte[] SignAsComputer(string akey, byte[] dataToSign)
    {
        var privateKeyFileName = GetAKeyComputerSigningPrivateKeyFileName(akey);
        var publicKeyFileName = GetAKeyComputerSigningPublicKeyFileName(akey);
        var privateKeyBytes = KeyStorageService.RetrieveKey(privateKeyFileName);
        var publicKeyBytes = KeyStorageService.RetrieveKey(publicKeyFileName);
        using(var tpm = TpmConnector.Connect())
        {
            var keyHandle = TpmService.LoadPersistentKey(tpm, publicKeyBytes, privateKeyBytes, privateKeyFileName);
            var signatureResult = TpmService.SignData(tpm, keyHandle, dataToSign);
            TpmService.CleanupHandle(tpm, keyHandle);
            return signatureResult;
        }
    }

    public void EncryptAndStoreCompkey(string akey, string compkey)
    {
        // New compkeys are always written through the software RSA path, under the
        // "software-compkey-" name.
        EncryptAndStoreSoftwareKey(GetAkeySoftwareEncryptionPrivateKeyFileName(akey), GetCompkeySoftwareFileName(akey), compkey);
    }

    public string RetrieveAndDecryptCompkey(string akey)
    {
        // When both forms exist, the software-encrypted compkey wins; the TPM-encrypted "compkey-"
        // file is read only when the software file is absent.
        if (KeyStorageService.KeyExists(GetCompkeySoftwareFileName(akey)))
        {
            return RetrieveAndDecryptSoftwareKey(GetAkeySoftwareEncryptionPrivateKeyFileName(akey), GetCompkeySoftwareFileName(akey));
        }
        // Reaching this line with no TPM compkey file makes RetrieveKey throw.
        return RetrieveAndDecryptTpmKey(GetAkeyEncryptionPublicKeyFileName(akey), GetAkeyEncryptionPrivateKeyFileName(akey), GetCompkeyFileName(akey));
    }

    public bool CompkeyExists(string akey)
    {
        return KeyStorageService.KeyExists(GetCompkeySoftwareFileName(akey)) || KeyStorageService.KeyExists(GetCompkeyFileName(akey));
    }

    public void EncryptAndStoreValnovanDeviceId(string ztnaId, int orgId, string valnovanDeviceId)
    {
        // Each call creates a new TPM encryption key and overwrites the key pair and the
        // ciphertext for this ztnaId and orgId.
        EncryptAndStoreTpmKey(GetZtnaIdEncryptionPublicKeyFileName(ztnaId,orgId), GetZtnaIdEncryptionPrivateKeyFileName(ztnaId,orgId), GetValnovanDeviceIdFileName(ztnaId,orgId), valnovanDeviceId);
    }
    public string RetrieveAndDecryptValnovanDeviceId(string ztnaId, int orgId)
    {
        return RetrieveAndDecryptTpmKey(GetZtnaIdEncryptionPublicKeyFileName(ztnaId,orgId), GetZtnaIdEncryptionPrivateKeyFileName(ztnaId,orgId), GetValnovanDeviceIdFileName(ztnaId,orgId));
    }

    public string GetOrCreateSSEComputerSigningKey(string ztnaId, int orgId)
    {
        // The SSE path always passes false, so it recreates the key only when the public key file
        // cannot be read.
        return GetOrCreateComputerSigningKey(GetZtnaIdComputerSigningPublicKeyFileName(ztnaId, orgId), GetZtnaIdComputerSigningPrivateKeyFileName(ztnaId, orgId), ztnaId, false);
    }

    public byte[] SignAsSSEComputer(string ztnaId, int orgId, byte[] dataToSign)
    {
        var privateKeyFileName = GetZtnaIdComputerSigningPrivateKeyFileName(ztnaId, orgId);
        var privateKeyBytes = KeyStorageService.RetrieveKey(privateKeyFileName);
        // Only the private key file name is kept in a variable because it is needed again as the
        // persistence identifier.
        var publicKeyBytes = KeyStorageService.RetrieveKey(GetZtnaIdComputerSigningPublicKeyFileName(ztnaId, orgId));
        using(var tpm = TpmConnector.Connect())
        {
            var keyHandle = TpmService.LoadPersistentKey(tpm, publicKeyBytes, privateKeyBytes, privateKeyFileName);
            var signatureResult = TpmService.SignData(tpm, keyHandle, dataToSign);
            TpmService.CleanupHandle(tpm, keyHandle);
            return signatureResult;
        }
    }

    /// <summary>
    /// A key pair the provider can't open counts as not found (IOException), which callers treat
    /// as an absent optional signature.
    /// </summary>
    public byte[] SignWithKspKeypair(string keypairName, byte[] dataToSign)
    {
        IECDsa keypair;
        try
        {
            keypair = ECDsaConnector.Connect(keypairName);
        }
        catch (CryptographicException e)
        {
            throw new FileNotFoundException("Key pair " + keypairName + " not found", e);
        }

        // The using block disposes the connected key pair after signing, whether signing succeeds
        // or throws.
        using(keypair)
        {
            return keypair.SignDataAsAsn1Der(dataToSign);
        }
    }

    public void RemoveSSEComputerKeys(string ztnaId, int orgId)
    {
        var privateKeyFileName = GetZtnaIdComputerSigningPrivateKeyFileName(ztnaId, orgId);
        using(var tpm = TpmConnector.Connect())
        {
            TpmService.RemovePersistedKeyIfPresent(tpm, privateKeyFileName);
        }

        // Both computer key files are deleted; the device ID files are removed separately by
        // RemoveSSEValnovanDeviceId.
        KeyStorageService.DeleteKeys([privateKeyFileName, GetZtnaIdComputerSigningPublicKeyFileName(ztnaId, orgId)]);
    }

    public void RemoveSSEValnovanDeviceId(string ztnaId, int orgId)
    {
        // No TPM call is made here; these encryption keys are loaded with LoadKey and not by
        // persistence name, so deleting the files is enough.
        KeyStorageService.DeleteKeys([GetZtnaIdEncryptionPrivateKeyFileName(ztnaId, orgId), GetZtnaIdEncryptionPublicKeyFileName(ztnaId, orgId), GetValnovanDeviceIdFileName(ztnaId, orgId)]);
    }

    public void RemoveKeys(string akey, string ukey)
    {
        var privateKeyFileName = GetUserSigningPrivateKeyFileName(akey, ukey);
        var publicKeyFileName = GetUserSigningPublicKeyFileName(akey, ukey);

        using(var tpm = TpmConnector.Connect())
        {
            // Remove the private key from TPM persistence, if present
            TpmService.RemovePersistedKeyIfPresent(tpm, privateKeyFileName);
        }

        // Delete any stored keys, if present
        KeyStorageService.DeleteKeys([privateKeyFileName, publicKeyFileName]);

        return;
    }

    private string RetrieveAndDecryptTpmKey(string publicKeyFileName, string privateKeyFileName, string storedKeyFileName)
    {
        var publicKeyBytes = KeyStorageService.RetrieveKey(publicKeyFileName);
        var privateKeyBytes = KeyStorageService.RetrieveKey(privateKeyFileName);
        var storedKeyBytes = KeyStorageService.RetrieveKey(storedKeyFileName);
        using(var tpm = TpmConnector.Connect())
        {
            // LoadKey takes no persistence identifier, unlike the signing paths. The handle is
            // released before the decrypted UTF-8 text is returned.
            var keyHandle = TpmService.LoadKey(tpm, publicKeyBytes, privateKeyBytes);
            var storedKeyResultBytes = TpmService.DecryptData(tpm, keyHandle, storedKeyBytes);
            TpmService.CleanupHandle(tpm, keyHandle);
            return Encoding.UTF8.GetString(storedKeyResultBytes);
        }
    }

    private string RetrieveAndDecryptSoftwareKey(string privateKeyFileName, string storedKeyFileName)
    {
        var privateKeyBytes = KeyStorageService.RetrieveKey(privateKeyFileName);
        var storedKeyBytes = KeyStorageService.RetrieveKey(storedKeyFileName);
        // Only the PKCS#8 private key is needed, since it holds the full RSA key used to decrypt.
        var storedKeyResultBytes = SoftwareEncryptionService.DecryptData(privateKeyBytes, storedKeyBytes);
        return Encoding.UTF8.GetString(storedKeyResultBytes);
    }

    private void EncryptAndStoreTpmKey(string publicKeyFileName, string privateKeyFileName, string storedKeyFileName, string storedKey)
    {
        using(var tpm = TpmConnector.Connect())
        {
            var (pub, priv) = TpmService.CreateEncryptionKey(tpm);
            var privateKeyBytes = priv.GetTpmRepresentation();
            var publicKeyBytes = pub.GetTpmRepresentation();
            // The key files are written before encryption, so a failure during encryption leaves
            // the new key pair stored with the previous ciphertext.
            KeyStorageService.StoreKey(privateKeyFileName, privateKeyBytes);
            KeyStorageService.StoreKey(publicKeyFileName, publicKeyBytes);

            // Create handle for newly created public/private key
            var keyHandle = TpmService.LoadKey(tpm, publicKeyBytes, privateKeyBytes);

            // Encrypt key to store using new public key and store in file
            var encryptedData = TpmService.EncryptData(tpm, keyHandle, Encoding.UTF8.GetBytes(storedKey));
            KeyStorageService.StoreKey(storedKeyFileName, encryptedData);

            TpmService.CleanupHandle(tpm, keyHandle);
        }
    }

    private void EncryptAndStoreSoftwareKey(string privateKeyFileName, string storedKeyFileName, string storedKey)
    {
        // Only the private key is persisted; the public key is used once to encrypt and is then
        // discarded.
        var (publicKey, privateKey) = SoftwareEncryptionService.CreateRsaEncryptionKey();
        KeyStorageService.StoreKey(privateKeyFileName, privateKey);

        // Encrypt data to store using new public key and store in file
        var data = Encoding.UTF8.GetBytes(storedKey);
        var encryptedData = SoftwareEncryptionService.EncryptData(publicKey, data);
        KeyStorageService.StoreKey(storedKeyFileName, encryptedData);
    }

    /// <param name="isComputerPublicKeyMissing">Whether or not the computer public key is missing.
    /// If this is true, we should always recreate the key.</param>
    private string GetOrCreateComputerSigningKey(string publicKeyFileName, string privateKeyFileName, string identifierForLogging, bool isComputerPublicKeyMissing)
    {
        // TryRetrieveKey returns null for an invalid name or an unreadable file, and either case
        // triggers creation.
        var publicKeyBytes = KeyStorageService.TryRetrieveKey(publicKeyFileName);
        // For example, if the file exists but isComputerPublicKeyMissing is true, a new key is
        // still created and overwrites both files.
        if (publicKeyBytes == null || isComputerPublicKeyMissing)
        {
            logger.Info("Creating new computer keypair for " + LoggingUtilities.Redact(identifierForLogging));
            using(var tpm = TpmConnector.Connect())
            {
                // Remove any old keys that may have been persisted for some reason
                TpmService.RemovePersistedKeyIfPresent(tpm, privateKeyFileName);

                // Create the signing key
                var (tpmPublicKey, tpmPrivateKey) = TpmService.CreateSigningKey(tpm);

                // Store the private key
                KeyStorageService.StoreKey(privateKeyFileName, tpmPrivateKey.GetTpmRepresentation());

                // Store the persisted public key
                KeyStorageService.StoreKey(publicKeyFileName, tpmPublicKey.GetTpmRepresentation());

                // Return the PEM of the public key
                return TpmService.ExportTpmEcdsaPublicKeyAsPem(tpmPublicKey, false);
            }

        } else {
            logger.Info("Found existing computer keypair for " + LoggingUtilities.Redact(identifierForLogging));
            // The existing key is returned as PEM without any TPM connection; the private key file
            // is not checked on this branch.
            var publicKey = Marshaller.FromTpmRepresentation<TpmPublic>(publicKeyBytes);
            return TpmService.ExportTpmEcdsaPublicKeyAsPem(publicKey, false);
        }
    }

    /// <summary>
    /// Names are built by concatenation and must still pass KeyStorageService validation. For
    /// example, akey "A1" and ukey "U1" give "privatekey-A1-U1", while a ukey containing "/" makes
    /// StoreKey throw ArgumentException.
    /// </summary>
    private string GetUserSigningPrivateKeyFileName(string akey, string ukey) => "privatekey-" + akey + "-" + ukey;
    private string GetUserSigningPublicKeyFileName(string akey, string ukey) => "publickey-" + akey + "-" + ukey;
    /// <summary>
    /// The computer key names differ from the user key names only by the missing "-ukey" suffix, so
    /// "privatekey-A1" and "privatekey-A1-U1" can sit side by side.
    /// </summary>
    private string GetAKeyComputerSigningPrivateKeyFileName(string akey) => "privatekey-" + akey;
    private string GetAKeyComputerSigningPublicKeyFileName(string akey) => "publickey-" + akey;
    /// <summary>
    /// For example, ztnaId "z" and orgId 7 give "privatekey-zo-z-7".
    /// </summary>
    private string GetZtnaIdComputerSigningPrivateKeyFileName(string ztnaId, int orgId)
       => $"privatekey-zo-{ztnaId}-{orgId}";
    private string GetZtnaIdComputerSigningPublicKeyFileName(string ztnaId, int orgId)
       => $"publickey-zo-{ztnaId}-{orgId}";
    private string GetAkeyEncryptionPrivateKeyFileName(string akey) => "encryptionprivatekey-" + akey;
    private string GetAkeyEncryptionPublicKeyFileName(string akey) => "encryptionpublickey-" + akey;
    private string GetAkeySoftwareEncryptionPrivateKeyFileName(string akey) => "encryptionprivatekey-software-" + akey;
    private string GetZtnaIdEncryptionPrivateKeyFileName(string ztnaId, int orgId) => $"encryptionprivatekey-zo-{ztnaId}-{orgId}";
    private string GetZtnaIdEncryptionPublicKeyFileName(string ztnaId, int orgId) => $"encryptionpublickey-zo-{ztnaId}-{orgId}";
    private string GetCompkeyFileName(string akey) => $"compkey-{akey}";
    /// <summary>
    /// The "software-" prefix is what RetrieveAndDecryptCompkey and CompkeyExists test to decide
    /// which decryption path applies.
    /// </summary>
    private string GetCompkeySoftwareFileName(string akey) => $"software-compkey-{akey}";
    private string GetValnovanDeviceIdFileName(string ztnaId, int orgId) => $"duodeviceid-zo-{ztnaId}-{orgId}";
}
