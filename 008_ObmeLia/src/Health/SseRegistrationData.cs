/*
 * Registration payload that adds a device public key and an enrollment JWT to the base health
 * check data, serialized under the device_public_key and dha_enroll_jwt keys.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Health
{
	[DataContract]
	public class SseRegistrationData : HealthCheckData
	{
		[DataMember(Name = "device_public_key")]
		public string DevicePublicKey { get; set; }

		[DataMember(Name = "dha_enroll_jwt")]
		public string EnrollJsonWebToken { get; set; }

		/// <summary>
		/// Transaction id, reporting identifiers and the wrapped health data pass straight to the
		/// base constructor.
		/// </summary>
		public SseRegistrationData(string transactionId, string devicePublicKey, string enrollJsonWebToken, ReportingIdentifiers reportingIdentifiers, IHealthCheckData healthCheckData) :
			base(transactionId, reportingIdentifiers, healthCheckData)
		{
			DevicePublicKey = devicePublicKey;
			EnrollJsonWebToken = enrollJsonWebToken;
		}
	}
}
