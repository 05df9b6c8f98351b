/*
 * Creates, loads and uses TPM 2.0 keys through Tpm2Lib. Every key sits under a primary storage key
 * that GetPrimaryStorageKey re-creates on each call and flushes at the end. Signing keys are ECDSA
 * P-256 with SHA-256, and encryption keys are RSA 2048 with OAEP SHA-256. The create methods
 * return public and private blobs rather than loaded handles; LoadKey turns those blobs back into
 * a handle that SignData, EncryptData and DecryptData use.
 */
using System.Security.Cryptography;

using Tpm2Lib;

using ObmeLia.Extensions;

namespace ObmeLia.Utilities.Services {
	public class TpmService : ITpmService {
		/// <summary>
		/// One hash algorithm is used for the ECDSA scheme, TPM hashing and OAEP, so signatures and
		/// ciphertexts stay consistent.
		/// </summary>
		private const TpmAlgId HashingAlgorithm = TpmAlgId.Sha256;
		private const EccCurve Curve = EccCurve.NistP256;

		public (TpmPublic, TpmPrivate) CreateSigningKey(ITpm tpm) {
			AuthValue ownerAuth = tpm.OwnerAuth;
			// A primary key comes from the owner hierarchy seed and a fixed template, so
			// re-creating it yields the same parent each time.
			TpmHandle primaryStorageKey = GetPrimaryStorageKey(tpm);

			EccParms eccParms = new EccParms(
				new SymDefObject(),
				new SchemeEcdsa(HashingAlgorithm),
				Curve,
				new NullKdfScheme()
			);
			// Left empty because the TPM generates the public point and returns it in
			// keyPublicOut.
			EccPoint eccPoint = new EccPoint();

			// retain the full type path to avoid the collision with TpmAlgId.
			TpmPublic keyPublic = new TpmPublic(
				Tpm2Lib.TpmAlgId.Sha256,
				ObjectAttr.Sign | ObjectAttr.UserWithAuth | ObjectAttr.SensitiveDataOrigin | ObjectAttr.FixedTPM | ObjectAttr.FixedParent,
				null,
				eccParms,
				eccPoint
			);

			TpmPrivate keyPrivate = tpm.Create(
				primaryStorageKey,
				new SensitiveCreate(
					ownerAuth,
					null
				),
				keyPublic,
				null,
				new PcrSelection[0],
				out TpmPublic keyPublicOut,
				out CreationData _,
				out byte[] _,
				out TkCreation _
			);

			// Only the primary's handle is released; the new key is returned as blobs and has not
			// been loaded.
			tpm.SafeFlushContext(primaryStorageKey);

			// keyPublicOut is returned instead of keyPublic because only the output holds the
			// generated public point.
			return (keyPublicOut, keyPrivate);
		}

		public (TpmPublic, TpmPrivate) CreateEncryptionKey(ITpm tpm) {
			AuthValue ownerAuth = tpm.OwnerAuth;
			TpmHandle primaryStorageKey = GetPrimaryStorageKey(tpm);

			RsaParms rsaParms = new RsaParms(
				new SymDefObject(),
				new NullAsymScheme(),
				2048,
				0
			);
			Tpm2bPublicKeyRsa rsaPublicKey = new Tpm2bPublicKeyRsa();

			// retain the full type path to avoid the collision with TpmAlgId.
			TpmPublic keyPublic = new TpmPublic(
				Tpm2Lib.TpmAlgId.Sha256,
				ObjectAttr.Sign | ObjectAttr.UserWithAuth | ObjectAttr.SensitiveDataOrigin | ObjectAttr.Decrypt | ObjectAttr.FixedTPM | ObjectAttr.FixedParent,
				null,
				rsaParms,
				rsaPublicKey
			);

			TpmPrivate keyPrivate = tpm.Create(
				primaryStorageKey,
				new SensitiveCreate(
					ownerAuth,
					null
				),
				keyPublic,
				null,
				new PcrSelection[0],
				out TpmPublic keyPublicOut,
				out CreationData _,
				out byte[] _,
				out TkCreation _
			);

			tpm.SafeFlushContext(primaryStorageKey);

			return (keyPublicOut, keyPrivate);
		}

		public TpmHandle LoadKey(ITpm tpm, byte[] publicKeyBytes, byte[] privateKeyBytes) {
			// The bytes must be TPM-marshaled blobs of a key created under this same primary
			// template.
			TpmPrivate privateKey = Marshaller.FromTpmRepresentation<TpmPrivate>(privateKeyBytes);
			TpmPublic publicKey = Marshaller.FromTpmRepresentation<TpmPublic>(publicKeyBytes);
			TpmHandle primaryStorageKey = GetPrimaryStorageKey(tpm);

			TpmHandle handle = tpm.Load(
				primaryStorageKey,
				privateKey,
				publicKey
			);

			// Flushing the parent after Load leaves the child loaded; the caller owns the returned
			// handle and must flush it.
			tpm.SafeFlushContext(primaryStorageKey);

			return handle;
		}

		public string ExportTpmEcdsaPublicKeyAsPem(TpmPublic publicKey) {
			// Converts the key to a CNG blob, then to ASN.1 DER, and wraps the DER in a PEM block
			// labelled PUBLIC KEY.
			return TpmUtilities.ExportDerKeyAsPem(
				TpmUtilities.ExportCngPublicKeyAsAsn1Der(
					TpmUtilities.ExportTpmEcdsaPublicKeyAsCng(publicKey)
				),
				"PUBLIC KEY"
			);
		}

		public byte[] SignData(ITpm tpm, TpmHandle signingKeyHandle, byte[] dataToSign) {
			TpmHash hash = TpmHash.FromData(HashingAlgorithm, dataToSign);

			// The TPM computes the SHA-256 digest. The Null hierarchy means no ticket is issued,
			// so Sign below gets a null hash check.
			byte[] hashData = tpm.Hash(hash, HashingAlgorithm, TpmRh.Null, out TkHashcheck _);

			// The handle must be an ECDSA key such as one from CreateSigningKey; for any other
			// signature type the cast yields null.
			SignatureEcdsa ecdsaSignatureObject = tpm.Sign(signingKeyHandle, hashData, null, TpmHashCheck.Null()) as SignatureEcdsa;
			return TpmUtilities.ExportSignatureAsAsn1Der(ecdsaSignatureObject);
		}

		public byte[] EncryptData(ITpm tpm, TpmHandle encryptionKeyHandle, byte[] dataToEncrypt) {
			return tpm.RsaEncrypt(encryptionKeyHandle, dataToEncrypt, new SchemeOaep(HashingAlgorithm));
		}

		public byte[] DecryptData(ITpm tpm, TpmHandle encryptionKeyHandle, byte[] cipherToDecrypt) {
			// Decryption must use the same OAEP SHA-256 padding as EncryptData, or the ciphertext
			// won't decrypt.
			return tpm.RsaDecrypt(encryptionKeyHandle, cipherToDecrypt, new SchemeOaep(HashingAlgorithm));
		}

		private TpmHandle GetPrimaryStorageKey(ITpm tpm) {
			AuthValue ownerAuth = tpm.OwnerAuth;

			EccParms eccParams = new EccParms(
				new SymDefObject(TpmAlgId.Aes, 128, TpmAlgId.Cfb),
				new NullAsymScheme(),
				Curve,
				new NullKdfScheme()
			);
			EccPoint eccPoint = new EccPoint();

			// retain the full type path to avoid the collision with TpmAlgId.
			TpmPublic storageKeyPublic = new TpmPublic(
				Tpm2Lib.TpmAlgId.Sha256,
				ObjectAttr.FixedParent | ObjectAttr.FixedTPM | ObjectAttr.Restricted | ObjectAttr.Decrypt | ObjectAttr.UserWithAuth | ObjectAttr.SensitiveDataOrigin,
				null,
				eccParams,
				eccPoint
			);

			// Created in the owner hierarchy using the TPM's owner auth; every caller must flush
			// the returned handle.
			return tpm.CreatePrimary(
				TpmHandle.RhOwner,
				new SensitiveCreate(
					ownerAuth,
					null
				),
				storageKeyPublic,
				null,
				new PcrSelection[0],
				out TpmPublic _,
				out CreationData _,
				out byte[] _,
				out TkCreation _
			);
		}
	}
}
