/*
 * Creates, loads, persists and removes TPM keys through Tpm2Lib, and uses a loaded key's handle to
 * sign, encrypt or decrypt data. Key creation returns public and private parts, and the load
 * methods take those parts as byte arrays and return a handle. Persistent keys are named by a
 * private key name string, which is also how a single persisted key is removed.
 */
using Tpm2Lib;
using ObmeLia.Extensions;

namespace ObmeLia.Utilities.Services
{
    public interface ITpmService
    {
        (TpmPublic publicKey, TpmPrivate privateKey) CreateSigningKey(ITpm tpm);
        (TpmPublic publicKey, TpmPrivate privateKey) CreateEncryptionKey(ITpm tpm);
        TpmHandle LoadKey(ITpm tpm, byte[] publicKeyBytes, byte[] privateKeyBytes);
        TpmHandle LoadPersistentKey(ITpm tpm, byte[] publicKeyBytes, byte[] privateKeyBytes, string privateKeyName);
        void RemovePersistedKeyIfPresent(ITpm tpm, string privateKeyName);
        void RemoveAllPersistedKeys(ITpm tpm);
        string ExportTpmEcdsaPublicKeyAsPem(TpmPublic publicKey, bool raw = false);
        byte[] SignData(ITpm tpm, TpmHandle signingKeyHandle, byte[] dataToSign);
        byte[] EncryptData(ITpm tpm, TpmHandle encryptionKeyHandle, byte[] dataToEncrypt);
        byte[] DecryptData(ITpm tpm, TpmHandle encryptionKeyHandle, byte[] cipherToDecrypt);
        /// <summary>
        /// Takes a handle, such as one from the load methods, together with the TPM it belongs to.
        /// </summary>
        void CleanupHandle(ITpm tpm, TpmHandle handle);
    }
}
