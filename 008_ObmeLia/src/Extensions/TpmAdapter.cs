/*
 * Exposes a connected Tpm2Lib TPM through ITpm and holds the device together with its Tpm2 command
 * object, so Dispose releases both. Each command forwards its arguments, out parameters and return
 * value unchanged to Tpm2, so Tpm2Lib errors reach the caller as they are. After Dispose both
 * fields are null, and any later command or OwnerAuth read throws NullReferenceException.
 */
using System;
using Tpm2Lib;


namespace ObmeLia.Extensions
{
    public class TpmAdapter : ITpm
    {
        private Tpm2Device Device;

        private Tpm2 Tpm;

        internal TpmAdapter(Tpm2Device device, Tpm2 tpm)
        {
            // A rejected call sets no field, so the caller still owns whichever passed-in object
            // was non-null and must dispose it.
            if (device == null || tpm == null) {
                throw new InvalidOperationException("TpmAdapter() was called without a connected Tpm");
            }

            Device = device;
            Tpm = tpm;
        }

        public void Dispose()
        {
            // Tpm2 is disposed before the device it sends commands through, and each field is
            // nulled, so a second Dispose does nothing.
            if (Tpm != null) {
                Tpm.Dispose();
                Tpm = null;
            }

            if (Device != null) {
                Device.Dispose();
                Device = null;
            }
        }

        /// <summary>
        /// Read from Tpm2 on each access, not copied at construction.
        /// </summary>
        public AuthValue OwnerAuth => Tpm.OwnerAuth;

        /// <summary>
        /// Returns the new key's private part; the key is not in the TPM until Load is given this
        /// result together with outPublic.
        /// </summary>
        public TpmPrivate Create(
            TpmHandle parentHandle,
            SensitiveCreate inSensitive,
            TpmPublic inPublic,
            byte[]? outsideInfo,
            PcrSelection[] creationPCR,
            out TpmPublic outPublic,
            out CreationData creationData,
            out byte[] creationHash,
            out TkCreation creationTicket
        )
        {
            return Tpm.Create(
                parentHandle,
                inSensitive,
                inPublic,
                outsideInfo,
                creationPCR,
                out outPublic,
                out creationData,
                out creationHash,
                out creationTicket
            );
        }

        /// <summary>
        /// Unlike Create, returns a handle to a key already loaded in the TPM, which can serve as
        /// parentHandle for Create and Load.
        /// </summary>
        public TpmHandle CreatePrimary(
            TpmHandle primaryHandle,
                SensitiveCreate inSensitive,
                TpmPublic inPublic,
                byte[]? outsideInfo,
                PcrSelection[] creationPCR,
                out TpmPublic outPublic,
                out CreationData creationData,
                out byte[] creationHash,
                out TkCreation creationTicket
            )
        {
            return Tpm.CreatePrimary(
                primaryHandle,
                inSensitive,
                inPublic,
                outsideInfo,
                creationPCR,
                out outPublic,
                out creationData,
                out creationHash,
                out creationTicket
            );
        }

        /// <summary>
        /// The validation ticket returned here is what Sign expects for this digest.
        /// </summary>
        public byte[] Hash(byte[] data, TpmAlgId hashAlg, TpmHandle hierarchy, out TkHashcheck validation)
        {
            return Tpm.Hash(
                data,
                hashAlg,
                hierarchy,
                out validation
            );
        }

        public TpmHandle Load(TpmHandle parentHandle, TpmPrivate inPrivate, TpmPublic inPublic)
        {
            return Tpm.Load(parentHandle, inPrivate, inPublic);
        }

        public bool SafeFlushContext(TpmHandle ctxt)
        {
            return Tpm.SafeFlushContext(ctxt);
        }

        public ISignatureUnion Sign(TpmHandle keyHandle, byte[] digest, ISigSchemeUnion inScheme, TkHashcheck validation)
        {
            return Tpm.Sign(
                keyHandle,
                digest,
                inScheme,
                validation
            );
        }

        public byte[] RsaEncrypt(TpmHandle keyHandle, byte[] message, IAsymSchemeUnion inScheme, byte[] label)
        {
            return Tpm.RsaEncrypt(
                keyHandle,
                message,
                inScheme,
                label
            );
        }

        public byte[] RsaDecrypt(TpmHandle keyHandle, byte[] cipherText, IAsymSchemeUnion inScheme, byte[] label)
        {
            return Tpm.RsaDecrypt(
                keyHandle,
                cipherText,
                inScheme,
                label
            );
        }

        /// <summary>
        /// The returned byte is the TPM's more-data flag: non-zero means properties remain beyond
        /// those returned.
        /// </summary>
        public byte GetCapability(Cap capability, uint property, uint propertyCount, out ICapabilitiesUnion capabilityData)
        {
            return Tpm.GetCapability(capability, property, propertyCount, out capabilityData);
        }

        /// <summary>
        /// Makes a loaded object persistent at persistentHandle, or evicts a persistent one,
        /// authorized through auth.
        /// </summary>
        public void EvictControl(TpmHandle auth, TpmHandle objectHandle, TpmHandle persistentHandle)
        {
            Tpm.EvictControl(auth, objectHandle, persistentHandle);
        }

        public TpmPublic ReadPublic(TpmHandle keyHandle, out byte[] name, out byte[] qualifiedName)
        {
            return Tpm.ReadPublic(keyHandle, out name, out qualifiedName);
        }
    }
}
