using System;
using System.Formats.Asn1;
using System.Security.Cryptography;
using ObmeLia.Logging;
using ObmeLia.Utilities;

namespace ObmeLia.Extensions
{
    public static class AsymmetricKeyExtensions
    {
        // Export the private key as PKCS#8
        public static byte[] ExportRsaPkcs8(this RSA rsa)
        {
            // Only RSACng instances are supported; any other RSA type throws InvalidCastException
            // here.
            var cngKey = ((RSACng)rsa).Key;
            // Export fails unless the CNG key was created with plaintext export allowed.
            return cngKey.Export(CngKeyBlobFormat.Pkcs8PrivateBlob);
        }

        // Import a private key from PKCS#8
        public static RSA ImportRsaPkcs8(this byte[] pkcs8)
        {
            var cngKey = CngKey.Import(pkcs8, CngKeyBlobFormat.Pkcs8PrivateBlob);
            return new RSACng(cngKey);
        }

        // Export the private ECDsa key as PKCS#8
        public static byte[] ExportEcdsaPkcs8(this ECDsa ecdsa)
        {
            // Only ECDsaCng instances are supported; the cast throws for any other ECDsa type.
            var cngKey = ((ECDsaCng)ecdsa).Key;
            return cngKey.Export(CngKeyBlobFormat.Pkcs8PrivateBlob);
        }

        // Import ECDsa private key from PKCS#8
        public static ECDsa ImportEcdsaPkcs8(this byte[] pkcs8)
        {
            var cngKey = CngKey.Import(pkcs8, CngKeyBlobFormat.Pkcs8PrivateBlob);
            return new ECDsaCng(cngKey);
        }

        public static byte[] ExportRsaPublicKeyPkcs1(this RSA rsa)
        {
            RSAParameters parameters = rsa.ExportParameters(false); // false = public key only
            
            // Use AsnWriter to create a PKCS#1 RSAPublicKey
            AsnWriter writer = new AsnWriter(AsnEncodingRules.DER);
            using (writer.PushSequence())
            {
                // WriteIntegerUnsigned adds the 00 sign byte where needed, so the raw unsigned
                // parameters can be passed as they are.
                writer.WriteIntegerUnsigned(parameters.Modulus); // Modulus (n)
                writer.WriteIntegerUnsigned(parameters.Exponent); // Exponent (e)
            }

            // Encode into a byte array
            return writer.Encode();
        }

        public static RSA ImportRsaPublicKeyPkcs1(this byte[] pkcs1)
        {
            // Use AsnReader to decode the PKCS#1 RSAPublicKey structure
            var reader = new AsnReader(pkcs1, AsnEncodingRules.BER);
            // The outer SEQUENCE must be read first; the modulus and exponent are read from the
            // child reader in order, modulus before exponent.
            var sequence = reader.ReadSequence();

            // Trim leading zeroes from modulus and exponent
            byte[] modulus = sequence.ReadIntegerBytes().TrimLeadingZeroes();
            byte[] exponent = sequence.ReadIntegerBytes().TrimLeadingZeroes();

            // Ensure the reader is fully consumed
            sequence.ThrowIfNotEmpty();

            // Build RSAParameters
            var rsaParameters = new RSAParameters
            {
                Modulus = modulus,
                Exponent = exponent,
            };

            // Create and return an RSA instance
            var rsa = new RSACng();
            rsa.ImportParameters(rsaParameters);

            return rsa;
        }


        // Helper to trim leading zero bytes from a byte array
        public static byte[] TrimLeadingZeroes(this ReadOnlyMemory<byte> value)
        {
            var span = value.Span;

            int startIndex = 0;
            // Stops one byte short of the end, so an all-zero input keeps a single zero byte
            // instead of becoming empty; for example, 00 00 01 00 becomes 01 00.
            while (startIndex < span.Length - 1 && span[startIndex] == 0)
            {
                startIndex++;
            }

            return span.Slice(startIndex).ToArray();
        }

        public static byte[] TrimLeadingZeroes(this byte[] value)
        {
            return ((ReadOnlyMemory<byte>)value).TrimLeadingZeroes();
        }
    }
}
