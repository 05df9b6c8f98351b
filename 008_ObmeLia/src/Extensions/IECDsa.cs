/*
 * Disposable ECDSA key contract: sign data to ASN.1 DER, verify signatures.
 */
using System;

namespace ObmeLia.Extensions
{
    public interface IECDsa : IDisposable
    {
        byte[] SignDataAsAsn1Der(byte[] data);

        bool VerifyData(byte[] data, byte[] signature);
    }
}
