/*
 * Provides software-only cryptography: 2048-bit RSA key pairs with OAEP-SHA256 encryption and
 * decryption, and P-256 ECDsa key creation and signing. Keys are passed in and out as exported
 * byte arrays, with PKCS#1 RSA public keys and PKCS#8 private keys, so every call builds a fresh
 * key object and imports the key.
 */
using System.Security.Cryptography;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace WelsaTra.Utilities.Services;

public class SoftwareEncryptionService : ISoftwareEncryptionService
{
    private const int KeySize = 2048;

    public (byte[] publicKey, byte[] privateKey) CreateRsaEncryptionKey()
    {
        using var rsa = RSA.Create(KeySize);
        var publicKeyBytes = rsa.ExportRSAPublicKey();
        // The PKCS#8 private blob alone is enough for DecryptData, which is why callers can keep
        // only this half.
        var privateKeyBytes = rsa.ExportPkcs8PrivateKey();
        return (publicKeyBytes, privateKeyBytes);
    }

    public (byte[] publicKey, byte[] privateKey) CreateEcdsaSigningKey()
    {
        using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var publicKeyBytes = CryptoUtilities.ExportCngPublicKeyAsAsn1Der(ecdsa);
        var privateKeyBytes = ecdsa.ExportPkcs8PrivateKey();
        return (publicKeyBytes, privateKeyBytes);
    }

    public byte[] DecryptData(byte[] rsaPrivateKey, byte[] cipherToDecrypt)
    {
        using var rsa = RSA.Create(KeySize);
        rsa.ImportPkcs8PrivateKey(rsaPrivateKey, out _);
        // The padding must match EncryptData, and ImportPkcs8PrivateKey replaces the 2048-bit key
        // created on the line above.
        return rsa.Decrypt(cipherToDecrypt, RSAEncryptionPadding.OaepSHA256);
    }

    public byte[] EncryptData(byte[] rsaPublicKey, byte[] dataToEncrypt)
    {
        using var rsa = RSA.Create(KeySize);
        rsa.ImportRSAPublicKey(rsaPublicKey, out _);
        // OAEP with SHA-256 on a 2048-bit key caps the plaintext at 256 - 2*32 - 2 = 190 bytes;
        // longer input makes Encrypt throw.
        return rsa.Encrypt(dataToEncrypt, RSAEncryptionPadding.OaepSHA256);
    }

    public byte[] SignData(byte[] privateKey, byte[] dataToSign)
    {
        byte[]? hashedData = null;
        using (var sha256 = SHA256.Create())
        {
            hashedData = sha256.ComputeHash(dataToSign);
        }

        using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        ecdsa.ImportPkcs8PrivateKey(privateKey, out _);
        // SignData hashes its input again with SHA-256, so the signature covers
        // SHA-256(SHA-256(data)), and a verifier must hash twice to match.
        return ecdsa.SignData(hashedData, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
    }
}
