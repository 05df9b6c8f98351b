using System;
using System.IO;
using System.Security.Cryptography;

namespace AutoUpdateService.Appcast
{
    /// <summary>
    /// Checks an installer's ECDSA P-256 signature over its SHA-512 hash against the update signing key.
    /// </summary>
    public class SignatureChecker
    {
        private const int SignatureSize = 64;

        private readonly string _signingPublicKey;

        /// <param name="signingPublicKey">Base64 SubjectPublicKeyInfo of the P-256 signing key.</param>
        public SignatureChecker(string signingPublicKey)
        {
            _signingPublicKey = signingPublicKey;
        }

        public byte[] HashFileSHA512(Stream file)
        {
            return SHA512.HashData(file);
        }

        /// <summary>
        /// Decodes a base64 signature, which must be r and s of 32 bytes each.
        /// </summary>
        /// <exception cref="FormatException">Not base64, or not 64 bytes.</exception>
        public byte[] DecryptBase64StringTo64ByteSize(string signature)
        {
            var bytes = Convert.FromBase64String(signature);
            if (bytes.Length != SignatureSize)
            {
                throw new FormatException($"Signature is {bytes.Length} bytes, expected {SignatureSize}");
            }

            return bytes;
        }

        public bool VerifyHash(byte[] hash, byte[] signature)
        {
            using (var key = ECDsa.Create())
            {
                key.ImportSubjectPublicKeyInfo(Convert.FromBase64String(_signingPublicKey), out _);
                return key.VerifyHash(hash, signature);
            }
        }
    }
}
