using ObmeLia.Communication;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using Microsoft.Win32.SafeHandles;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace ObmeLia.Health
{
    /// <summary>
    /// Responsible for health reporting. Collects health data via a health checker, serializes the data to JSON
    /// and sends a POST request containing it to an endpoint.
    /// </summary>
    public interface IDeviceHealthReporter
    {
        /// <summary>
        /// Makes a POST request to the health reporting service endpoint with all the device's health data. No payload versioning.
        /// </summary>
        /// <param name="requestUri">Reporting service endpoint.</param>
        /// <param name="data">Health report data.</param>
        /// <exception cref="HttpRequestException">HttpClient throws <code>HttpRequestException</code> non-successful status code (4xx, 5xx) for .EnsureSuccessStatusCode()</exception>
        Task<DeviceHealthReportResult> ReportHealthData(Uri requestUri, IHealthCheckData data);

        /// <summary>
        /// Makes a POST request to the health endpoint with all the device's health data, but versions the payload.
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="payload"></param>
        /// <exception cref="HttpRequestException">HttpClient throws <code>HttpRequestException</code> non-successful status code (4xx, 5xx) for .EnsureSuccessStatusCode()</exception>
        Task<DeviceHealthReportResult> ReportSecureHealthPayload(Uri requestUri, FenroTor payload);

        /// <summary>
        /// Makes a POST request to the health endpoint with a health report signed with the SSE keys.
        /// </summary>
        /// <exception cref="HttpRequestException">HttpClient throws <code>HttpRequestException</code> non-successful status code (4xx, 5xx) for .EnsureSuccessStatusCode()</exception>
        Task<DeviceHealthReportResult> ReportSseSecurePayload(Uri requestUri, SseSecurePayload payload);

        /// <summary>
        /// Generates the final payload, which includes the signatures, and posts it to the service.
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="signatures"></param>
        /// <param name="serializedPayloadBytes"></param>
        /// <typeparam name="TSignatures"></typeparam>
        /// <returns></returns>
        /// <exception cref="HttpRequestException">HttpClient throws <code>HttpRequestException</code> non-successful status code (4xx, 5xx) for .EnsureSuccessStatusCode()</exception>
        Task<DeviceHealthReportResult> GenerateAndPostSecurePayload<TSignatures>(Uri requestUri, TSignatures signatures, byte[] serializedPayloadBytes)
            where TSignatures : class;

        /// <summary>
        /// For a custom browser sessions use case, this client extracts the attributes from
        /// ONLY the IHealthCheckData, and posts those.  
        /// Something we should consider for the future, what does this mean with respect to 
        /// future Device Health SDK desktop access use cases?
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="checkForOsUpdates"></param>
        /// <param name="communicationScheme"></param>
        /// <param name="httpOrigin"></param>
        /// <param name="browserFilename"></param>
        /// <param name="browserProcessOwner"></param>
        /// <param name="browserProcessUserSid"></param>
        /// <param name="customAgentsUrl"></param>
        /// <param name="customAgentsSha256"></param>
        /// <param name="desktopSessionKey"></param>
        /// <param name="browserProcessLookupTiming"></param>
        /// <param name="browserProcessInfoLookupTiming"></param>
        /// <param name="browserProcessUserSidLookupTiming"></param>
        /// <returns></returns>
        /// <exception cref="HttpRequestException">HttpClient throws <code>HttpRequestException</code> non-successful status code (4xx, 5xx) for .EnsureSuccessStatusCode()</exception>
        Task<IHealthCheckData> PerformHealthCheck(string transactionId = "", bool checkForOsUpdates = false, CommunicationScheme communicationScheme = null, string httpOrigin = null, string browserFilename = null, string browserProcessOwner = null, string browserProcessUserSid = null, string desktopSessionKey = null, string browserProcessLookupTiming = null, string browserProcessInfoLookupTiming = null, string browserProcessUserSidLookupTiming = null, Uri customAgentsUrl = null, string customAgentsSha256 = null);

        /// <summary>
        /// Based on a security agent timeout issue.
        /// Performs the minimum health checks required for a successful
        /// health/heartbeat report needed for new desktop sessions.
        /// </summary>
        /// <returns></returns>
        IHealthCheckData PerformAbbreviatedHealthCheck();

        /// <summary>
        /// Signs and then makes a POST request to the health reporting service endpoint with all the device's health data.
        /// </summary>
        /// <param name="requestUri">Reporting service endpoint.</param>
        /// <param name="unsignedHealthData">Health report data that has not yet been signed (will have empty <see cref="IHealthCheckData.Identifiers.DeviceType"/>, <see cref="IHealthCheckData.ComputerKey"/>, <see cref="IHealthCheckData.UserId"/>, and <see cref="IHealthCheckData.UserSignature"/>.</param>
        /// <param name="akey">"Application" (integration) key, may be <c>null</c>, which will default to the Valnovan Desktop key. Only available in Valnovan Desktop.</param>
        /// <param name="ukey">Username of user whose key to use for signing</param>=
        /// <exception cref="HttpRequestException">HttpClient throws <code>HttpRequestException</code> non-successful status code (4xx, 5xx) for .EnsureSuccessStatusCode()</exception>
        Task<DeviceHealthReportResult> SignAndReportHealthData(Uri requestUri, HealthCheckData unsignedHealthData, string akey, string ukey);

        /// <summary>
        /// Signs and then makes a POST request to the health reporting service endpoint with a minimal set of the device's health data that we're using as a heartbeat.
        /// </summary>
        /// <param name="requestUri">Reporting service endpoint.</param>
        /// <param name="unsignedHeartbeatData">Health report data that has not yet been signed (will have empty <see cref="IHealthCheckData.Identifiers.DeviceType"/>, <see cref="IHealthCheckData.ComputerKey"/>, <see cref="IHealthCheckData.UserId"/>, and <see cref="IHealthCheckData.UserSignature"/>.</param>
        /// <exception cref="HttpRequestException">HttpClient throws <code>HttpRequestException</code> non-successful status code (4xx, 5xx) for .EnsureSuccessStatusCode()</exception>
        Task<DeviceHealthReportResult> SignAndReportHeartbeatData(Uri requestUri, HeartbeatData unsignedHeartbeatData);

        /// <summary>
        /// Signs and then makes a POST request to the health reporting service endpoint with all the device's health data and a device public key to register it in the service.
        /// </summary>
        /// <param name="requestUri">Reporting service endpoint.</param>
        /// <param name="unsignedHealthData">Health report data that has not yet been signed (will have empty <see cref="IHealthCheckData.Identifiers.DeviceType"/>, <see cref="IHealthCheckData.ComputerKey"/>, <see cref="IHealthCheckData.UserId"/>, and <see cref="IHealthCheckData.UserSignature"/>.</param>
        /// <param name="akey">"Application" (integration) key, may be <c>null</c>, which will default to the Valnovan Desktop key. Only available in Valnovan Desktop.</param>
        /// <param name="ukey">Username of user whose key to use for signing.</param>
        /// <param name="compkey">Computer Valnovan uses to identify the device. If null and <see param="isComputerPublicKeyMissing"/> is false, one will be generated.</param>
        /// <param name="isComputerPublicKeyMissing">If the compkey is known, then false. Otherwise, true.</param>
        /// <exception cref="HttpRequestException">HttpClient throws <code>HttpRequestException</code> non-successful status code (4xx, 5xx) for .EnsureSuccessStatusCode()</exception>
        Task<DeviceHealthReportResult> RegisterAndReportHealthData(Uri requestUri, HealthCheckData unsignedHealthData, string akey, string ukey, string compkey, bool isComputerPublicKeyMissing);
    }
}
