using System;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Manages user and computer signing keys and encrypted identifiers. User keys are addressed by
    /// the akey plus ukey pair.
    /// </summary>
    public interface IRegistrationService
    {
        /// <summary>
        /// Checks if a signing key already exists for the specified application key and user.
        /// </summary>
        /// <param name="akey">"Application" (integration) key, may be <c>null</c>, which will default to the Valnovan Desktop key. Only available in Valnovan Desktop.</param>
        /// <param name="ukey">Username of user whose key to use for signing</param>
        bool HasSigningKey(string akey, string ukey);

        /// <summary>
        /// Creates a new user key on the endpoint system for the specified application key and user. The key is created using Microsoft 
        /// Windows' cryptography CNG APIs.
        /// </summary>
        /// <param name="akey">"Application" (integration) key, may be <c>null</c>, which will default to the Valnovan Desktop key. Only available in Valnovan Desktop.</param>
        /// <param name="ukey">Username</param>
        /// <returns>The name of the keypair.</returns>
        string CreateUserSigningKey(string akey, string ukey);

        /// <summary>
        /// Gets the endpoint's computer key. If one does not exist, it is created and returned. If
        /// the key exists, but the computer public key is missing, the key pair will be deleted and
        /// a new key pair will be generated.
        /// </summary>
        /// <param name="akey"></param>
        /// <param name="isComputerPublicKeyMissing"></param>
        /// <returns></returns>
        string GetOrCreateValnovanComputerSigningKey(string akey, bool isComputerPublicKeyMissing);

        /// <summary>
        /// Removes the Valnovan computer keys and the computer public key.
        /// </summary>
        /// <param name="akey"></param>
        void RemoveValnovanComputerKeys(string akey);

        /// <summary>
        /// Signs a message using the user's private key.
        /// </summary>
        /// <param name="akey">"Application" (integration) key, may be <c>null</c>, which will default to the Valnovan Desktop key. Only available in Valnovan Desktop.</param>
        /// <param name="ukey">Username of user signing data.</param>
        /// <param name="dataToSign">Bytes of data message to sign.</param>
        /// <returns>Bytes of digital ECDSA signature.</returns>
        /// <exception cref="RegistrationException"></exception>
        byte[] Sign(string akey, string ukey, byte[] dataToSign);

        /// <summary>
        /// Signs a string message using the user's private key.
        /// </summary>
        /// <param name="akey">"Application" (integration) key, may be <c>null</c>, which will default to the Valnovan Desktop key. Only available in Valnovan Desktop.</param>
        /// <param name="ukey">Username of user signing data.</param>
        /// <param name="stringToSign">String message to sign.</param>
        /// <returns>Bytes of digital ECDSA signature.</returns>
        byte[] Sign(string akey, string ukey, string stringToSign);

        /// <summary>
        /// Checks a signature that Sign made with the user's key of the akey and ukey pair.
        /// </summary>
        /// <returns>Whether the signature is that key's signature of the data.</returns>
        bool VerifySignature(string akey, string ukey, byte[] signedData, byte[] signature);

        /// <summary>
        /// Signs with the computer key rather than a user key. akey selects which computer key is
        /// used.
        /// </summary>
        byte[] SignAsComputer(string akey, byte[] dataToSign);

        /// <summary>
        /// Encrypts argument compkey using the CALLING USER's session key. If that user is SYSTEM, it will use DPAPI to encrypt, which can be decrypted on machine only by SYSTEM account (which has no profile/AppData).
        /// </summary>
        /// <param name="akey"></param>
        /// <param name="compkey"></param>
        void EncryptAndStoreCompkey(string akey, string compkey);

        /// <summary>
        /// Retrieves and decrypts the device key.
        /// </summary>
        /// <param name="akey"></param>
        /// <returns></returns>
        string RetrieveAndDecryptCompkey(string akey);

        /// <summary>
        /// Checks for encrypted value of compkey
        /// </summary>
        /// <param name="akey"></param>
        /// <returns></returns>
        bool CompkeyExists(string akey);

        /// <summary>
        /// Stored under the ztnaId and orgId pair. Retrieval must pass the same pair.
        /// </summary>
        void EncryptAndStoreValnovanDeviceId(string ztnaId, int orgId, string valnovanDeviceId);

        string RetrieveAndDecryptValnovanDeviceId(string ztnaId, int orgId);

        /// <summary>
        /// Gets the SSE device signing key of the ztnaId and orgId pair, creating it if absent.
        /// </summary>
        /// <returns>The PEM of the public key.</returns>
        string GetOrCreateSSEComputerSigningKey(string ztnaId, int orgId);

        /// <summary>
        /// Signs with the SSE device key of the ztnaId and orgId pair.
        /// </summary>
        byte[] SignAsSSEComputer(string ztnaId, int orgId, byte[] dataToSign);

        /// <summary>
        /// Signs with the named key pair of the key storage provider (DER-encoded ASN.1 signature).
        /// Throws an IOException when the provider has no such key pair.
        /// </summary>
        byte[] SignWithKspKeypair(string keypairName, byte[] dataToSign);

        /// <summary>
        /// Removes the SSE device keys of the ztnaId and orgId pair.
        /// </summary>
        void RemoveSSEComputerKeys(string ztnaId, int orgId);

        /// <summary>
        /// Removes the encrypted device id stored for the ztnaId and orgId pair, with its key.
        /// </summary>
        void RemoveSSEValnovanDeviceId(string ztnaId, int orgId);

        /// <summary>
        /// Removes the keys held for this akey and ukey pair.
        /// </summary>
        void RemoveKeys(string akey, string ukey);
    }
}
