/*
 * Disposable contract over TPM 2.0 commands from Tpm2Lib: creating primary and child keys, loading
 * them, hashing, signing, RSA encryption and decryption, capability queries, persisting objects
 * and reading public areas. Handles flow between the calls: a handle from CreatePrimary can be the
 * parent for Create, whose private blob Load turns into a usable key handle, and Hash returns a
 * validation ticket that Sign takes with the digest.
 */
using System;
using Tpm2Lib;

namespace ObmeLia.Extensions
{
    public interface ITpm : IDisposable
    {
        bool SafeFlushContext(TpmHandle ctxt);
        TpmHandle CreatePrimary(TpmHandle primaryHandle, SensitiveCreate inSensitive,
            TpmPublic inPublic, byte[] outsideInfo, PcrSelection[] creationPCR,
            out TpmPublic outPublic, out CreationData creationData,
            out byte[] creationHash, out TkCreation creationTicket);
        TpmPrivate Create(TpmHandle parentHandle, SensitiveCreate inSensitive,
            TpmPublic inPublic, byte[] outsideInfo, PcrSelection[] creationPCR,
            out TpmPublic outPublic, out CreationData creationData,
            out byte[] creationHash, out TkCreation creationTicket);
        TpmHandle Load(TpmHandle parentHandle, TpmPrivate inPrivate,
            TpmPublic inPublic);
        byte[] Hash(byte[] data, TpmAlgId hashAlg, TpmHandle hierarchy, out TkHashcheck validation);
        ISignatureUnion Sign(TpmHandle keyHandle, byte[] digest, ISigSchemeUnion inScheme,
            TkHashcheck validation);
        AuthValue OwnerAuth { get; }

        byte[] RsaEncrypt(TpmHandle keyHandle, byte[] message, IAsymSchemeUnion inScheme, byte[] label);

        byte[] RsaDecrypt(TpmHandle keyHandle, byte[] cipherText, IAsymSchemeUnion inScheme, byte[] label);

        byte GetCapability(Cap capability, uint property, uint propertyCount,
            out ICapabilitiesUnion capabilityData);

        /// <summary>
        /// Makes a loaded object persistent at persistentHandle, authorized by the auth hierarchy
        /// handle, as TPM2_EvictControl does.
        /// </summary>
        void EvictControl(TpmHandle auth,
                    TpmHandle objectHandle,
                    TpmHandle persistentHandle);
        TpmPublic ReadPublic(TpmHandle keyHandle, out byte[] name, out byte[] qualifiedName);
    }
}
