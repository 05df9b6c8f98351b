using System.Runtime.Serialization;

namespace ObmeLia.Health
{
	/// <summary>
	/// Response data contract for the Health Report Service Endpoint.
	/// </summary>
	[DataContract]
	public class HealthReportResponse
	{
		/// <summary>
		/// Extract the url to the latest Valnovan Desktop application release.
		/// </summary>
		[DataMember(Name = "available_update")]
		public string AvailableUpdate { get; set; }
	}
}
