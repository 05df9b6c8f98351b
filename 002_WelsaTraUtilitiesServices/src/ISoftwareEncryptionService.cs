namespace WelsaTra.Utilities.Services;

/// <summary>
/// Software counterpart to TpmService that works on key bytes instead of TPM handles. Private keys
/// travel only in encrypted form.
/// </summary>
public interface ISoftwareEncryptionService
{
    /// <summary>
    /// Creates a 2048-bit RSA encryption key. This key is only capable of encrypting and decrypting data.
    /// </summary>
    /// <returns>Public and private key pair - public key is DER-encoded, while the private key is encrypted.</returns>
    (byte[] publicKey, byte[] privateKey) CreateRsaEncryptionKey();
    
    /// <summary>
    /// Creates an ECDSA key capable of signing data. This key is only capable of signing.
    /// </summary>
    /// <returns>Public and private key pair - public key is DER-encoded, while the private key is encrypted.</returns>
    (byte[] publicKey, byte[] privateKey) CreateEcdsaSigningKey();

    /// <summary>
    /// Encrypts the provided data using the provided public key.
    /// </summary>
    /// <param name="rsaPublicKey">Key to encrypt data with (DER-encoded).</param>
    /// <param name="dataToEncrypt">Data to encrypt.</param>
    /// <returns>Encrypted data.</returns>
    byte[] EncryptData(byte[] rsaPublicKey, byte[] dataToEncrypt);

    /// <summary>
    /// Decrypts the provided data using the provided private key.
    /// </summary>
    /// <param name="rsaPrivateKey">Key to use to decrypt data (encrypted).</param>
    /// <param name="cipherToDecrypt">Cipher to decrypt.</param>
    /// <returns>Decrypted cipher.</returns>
    byte[] DecryptData(byte[] rsaPrivateKey, byte[] cipherToDecrypt);

    /// <summary>
    /// Signs the provided data using the provided private key.
    /// </summary>
    /// <param name="privateKey">Key to use to sign the data (encrypted).</param>
    /// <param name="dataToSign">Data to sign.</param>
    /// <returns>Signed data.</returns>
    byte[] SignData(byte[] privateKey, byte[] dataToSign);
}
