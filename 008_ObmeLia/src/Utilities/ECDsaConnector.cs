using System.Security.Cryptography;
using ObmeLia.Extensions;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Opens an ECDSA key pair that the platform key storage provider keeps under a name. Only
    /// Windows has such a provider; elsewhere Connect throws PlatformNotSupportedException.
    /// </summary>
    public class ECDsaConnector : IECDsaConnector
    {
        public IECDsa Connect(string keypairName)
        {
            return new ECDsaKeypair(new ECDsaCng(CngKey.Open(keypairName)));
        }

        private sealed class ECDsaKeypair(ECDsa key) : IECDsa
        {
            public byte[] SignDataAsAsn1Der(byte[] data)
            {
                return key.SignData(data, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
            }

            public bool VerifyData(byte[] data, byte[] signature)
            {
                return key.VerifyData(data, signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
            }

            public void Dispose()
            {
                key.Dispose();
            }
        }
    }
}
