/*
 * Signs data with an ECDsa key and re-encodes the result as DER: the raw signature is split into
 * equal halves r and s, which CryptoUtilities turns into the ASN.1 form.
 */
using System;
using System.Formats.Asn1;
using System.Security.Cryptography;
using ObmeLia.Logging;
using ObmeLia.Utilities;

namespace ObmeLia.Extensions
{
    public static class EcdsaSignatureExtensions
    {
        public static byte[] SignDataRfc3279Der(this ECDsa ecdsa, byte[] data, HashAlgorithmName hashAlgorithm)
        {
            byte[] rawSignature = ecdsa.SignData(data, hashAlgorithm); // Standard signature

            // Split r and s (assumes equal lengths)
            int length = rawSignature.Length / 2;
            // Each half is one value; for a P-256 key the 64-byte signature gives 32 bytes of r
            // and 32 of s.
            byte[] r = new byte[length];
            byte[] s = new byte[length];
            Buffer.BlockCopy(rawSignature, 0, r, 0, length);
            Buffer.BlockCopy(rawSignature, length, s, 0, length);

            // Convert to RFC 3279 encoding (DER)
            return CryptoUtilities.ExportByteArraySignatureAsAsn1Der(r, s);
        }
    }
}
