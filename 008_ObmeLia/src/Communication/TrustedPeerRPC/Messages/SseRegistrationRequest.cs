/*
 * Carries an enrollment key file path, a JSON web token, a key type and an optional async flag as
 * a data contract, serialized under the short names given in each DataMember attribute.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Communication.TrustedPeerRPC.Messages
{
	[DataContract]
	public class SseRegistrationRequest
	{
		[DataMember(Name = "enrollKey", IsRequired = true)]
		public string EnrollKeyFilepath { get; internal set; }

		[DataMember(Name = "jwt", IsRequired = true)]
		public string EnrollJsonWebToken { get; internal set; }

		[DataMember(Name = "keyType", IsRequired = true)]
		public string KeyType { get; set; }

		/// <summary>
		/// Optional on the wire and kept as a string; the constructor sets it to "false" unless
		/// told otherwise.
		/// </summary>
		[DataMember(Name = "async", IsRequired = false)]
		public string HandleAsAsync { get; internal set; }

		public SseRegistrationRequest(
			string enrollKeyFilepath, 
			string enrollJsonWebToken, 
			string keyType,
			string handleAsAsync = "false")
		{
			EnrollKeyFilepath = enrollKeyFilepath;
			EnrollJsonWebToken = enrollJsonWebToken;
			KeyType = keyType;
			HandleAsAsync = handleAsAsync;
		}
	}
}
