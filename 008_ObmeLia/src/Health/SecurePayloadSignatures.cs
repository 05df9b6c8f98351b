using System.Runtime.Serialization;

namespace ObmeLia.Health {
	/// <summary>
	/// The data holding class which represents the signatures of a <see cref="SecurePayload"/>. These
	/// are the Base64-encoded signatures of the Base64 encoded <see cref="SecurePayload.PayloadData"/>.
	///
	/// The properties are from the perspective of the requestor (web browser).
	/// </summary>
	[DataContract]
	public class SecurePayloadSignatures {
		/// <summary>
		/// The web browser's TPM-based signature of <see cref="SecurePayload.PayloadData"/>.
		///
		/// Only exists if a valid user TPM key exists.
		/// </summary>
		[DataMember(Name = "user_signature")]
		public string UserSignature;

		/// <summary>
		/// The native client's TPM-based signature of <see cref="SecurePayload.PayloadData"/>.
		///
		/// Exists only when a device key should exist.
		/// </summary>
		[DataMember(Name = "computer_signature")]
		public string ComputerSignature;
	}
}
