using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ObmeLia.Communication;
using ObmeLia.Configuration;
using ObmeLia.DataAnnotations;
using ObmeLia.Enums;
using ObmeLia.Utilities;

namespace ObmeLia.Command;

public static class CommandParser
{
    public const string StatusUriKey = "eh_status_url";
    public const string TransactionIDKey = "txid";
    public const string ServiceUriKey = "eh_service_url";
    public const string AKeyParamName = "akey";
    public const string UKeyParamName = "ukey";
    public const string DesktopSessionKey = "desktop_session_key";
    public const string SsoUserEmail = "user_email";
    public const string CustomAgentsUrl = "custom_agents_url";
    public const string CustomAgentsSha256 = "custom_agents_sha256";
    public const string ShowUIKey = "show";
    public const string FeatureIDUriKey = "fid";
    public const string CalriLiaCodeKey = "code";
    public const string HealthReportAction = "report";
    public const string StatusAction = "status";
    public const string FeatureAction = "feature";
    public const string CalriLiaAlertAction = "calrilia";
    public const string RegisterAction = "register";
    public const string BluetoothAdvertisementAction = "bluetooth-advertisement";
    public const string SsoEmailAction = "sso_username";
    public const string OpenSystemBrowserAction = "open_system_browser";
    public const string EnrollAuthenticatorKeypair = "enroll_authenticator_keypair";
    public const string CallingProcessKey = "process_file_name";
    public const string CloseAppAction = "close";
    public const string NotifyUpdateAction = "notify_update";
    public const string CloseAppTypeKey = "close_type";
    public const string EnrollAuthenticatorAction = "enroll_authenticator";
    public const string EnrollAuthenticatorResponseAction = "enroll_authenticator_response";
    public const string MfaRequestAction = "mfa";
    public const string AuthenticatorTimeoutAction = "authenticator_timeout";

    /// <summary>
    /// The routes whose requests carry an akey; where an administrator configures allowed akeys,
    /// only those may use them.
    /// </summary>
    public static readonly IReadOnlyCollection<string> AKeyAllowListedCommands = new[]
    {
        HealthReportAction, RegisterAction, SsoEmailAction, EnrollAuthenticatorAction, EnrollAuthenticatorKeypair, MfaRequestAction
    };

    /// <summary>
    /// Turns a launch link into a command. It throws ArgumentException for a null link, a scheme
    /// other than http or https, an unknown action, or a failed validation, and it never returns
    /// null. Only the health report and the CalriLia alert use additionalParams.
    /// </summary>
    public static ICommand ParseUriString(Uri launchUri, Dictionary<string, string> additionalParams = null)
    {
        if (launchUri == null)
        {
            throw new ArgumentException("Error cannot process null Launch Uri", nameof(launchUri));
        }
        if (launchUri.Scheme != "https" && launchUri.Scheme != "http")
        {
            throw new ArgumentException("Error Launch Uri has invalid scheme [" + launchUri.Scheme + "]", nameof(launchUri));
        }

        // The values are URL-decoded. A repeated key is read back comma-joined; for example,
        // txid=a&txid=b gives "a,b".
        var queryParameters = System.Web.HttpUtility.ParseQueryString(launchUri.Query);
        additionalParams = additionalParams ?? new Dictionary<string, string>();

        ICommand parsedCommand = null;
        // Action matching is case-sensitive. Uri lower-cases the host, but path segments keep
        // their case, so "/Status" on an allowed host matches nothing.
        switch (ExtractActionFromHostOrPath(launchUri))
        {
            case HealthReportAction:
                parsedCommand = ParseHealthReportCommand(queryParameters, launchUri.Scheme, additionalParams);
                break;
            case StatusAction:
                parsedCommand = ParseStatusCommand(queryParameters);
                break;
            case CloseAppAction:
                parsedCommand = ParseCloseAppCommand(queryParameters);
                break;
            case NotifyUpdateAction:
                parsedCommand = ParseNotifyUpdateCommand(queryParameters);
                break;
            case FeatureAction:
                parsedCommand = ParseFeatureCommand(queryParameters);
                break;
            case SsoEmailAction:
                parsedCommand = ParseSsoEmailCommand(queryParameters);
                break;
            case CalriLiaAlertAction:
                parsedCommand = ParseCalriLiaAlertCommand(launchUri, additionalParams);
                break;
            default:
                parsedCommand = null;
                break;
        }

        if (parsedCommand == null)
        {
            throw new ArgumentException("Application Uri contains invalid action " + launchUri.Host);
        }

        // Runs after parsing so that attributes on the command type, such as the key format on
        // SsoEmailCommand, are enforced.
        AssertCommandValid(parsedCommand);
        return parsedCommand;
    }

    public static void AssertCommandValid(object request)
    {
        ModelValidator.AssertModelValid(request);
    }

    // Commands are expected in the form 'scheme://host/{command}?param1=value1&param2=value2...'
    // when the host is one of the allowed incoming hosts, otherwise as 'scheme://{command}?param1=value1&param2=value2...'
    // Where:
    // 'command' is one of commands that the agent can execute
    // 'param1', 'param2' are params that are specific to a particular command
    // The query parameters are parsed using HttpUtility.ParseQueryString
    // This method extracts the command/action from the host or the path
    private static string ExtractActionFromHostOrPath(Uri uri)
    {
        if (Constants.Http.AllowedIncomingHosts.Contains(uri.Host)) {
            if (uri.Segments.Length > 1)
            {
                return uri.Segments[1].Replace("/", "");
            }
            else
            {
                throw new ArgumentException("Error Launch Uri needs a valid Path component [" + uri.AbsolutePath + "]");
            }
        }
        else
        {
            return uri.Host;
        }
    }

    private static CloseAppCommand ParseCloseAppCommand(NameValueCollection queryParameters)
    {
        var callingProcessFileName = queryParameters[CallingProcessKey];
        // A link-driven close is always a restart with the default 5000 interval; the process file
        // name may be null.
        return new CloseAppCommand(callingProcessFileName, null, ApplicationState.Restarting);
    }

    private static NotifyUpdateCommand ParseNotifyUpdateCommand(NameValueCollection queryParameters)
    {
        // No query parameters are read for this action.
        return new NotifyUpdateCommand();
    }

    // Parse data for status command
    private static StatusCommand ParseStatusCommand(NameValueCollection queryParameters)
    {
        var statusUriString = queryParameters[StatusUriKey];

        Uri statusUri = null;
        try
        {
            // A missing parameter passes null here and throws ArgumentNullException. A relative or
            // malformed string throws UriFormatException. Both are rethrown as ArgumentException.
            statusUri = new Uri(statusUriString);
        }
        catch (Exception e)
        {
            throw new ArgumentException("Status Uri provided is not valid\nMessage: " + e.Message, "launchUri.statusUri", e);
        }

        if (statusUri == null)
        {
            throw new ArgumentException("Error: Launch Uri must contain a status uri component");
        }
        return new StatusCommand(statusUri);
    }

    // Parse data for feature command
    private static FeatureCommand ParseFeatureCommand(NameValueCollection queryParameters)
    {
        var featureId = queryParameters[FeatureIDUriKey];

        // Only presence is checked; any non-empty fid is accepted.
        if (string.IsNullOrEmpty(featureId))
        {
            throw new ArgumentException("Feature ID is a required parameter in the Status Uri", "statusUri.featureID");
        }

        return new FeatureCommand(featureId);
    }

    // Parse data for health check command
    private static HealthReportCommand ParseHealthReportCommand(NameValueCollection queryParameters, string scheme, Dictionary<string, string> additionalParams)
    {
        var transactionIdString = queryParameters[TransactionIDKey];
        var serviceUriString = queryParameters[ServiceUriKey];
        // Missing keys become empty strings instead of null.
        var aKey = queryParameters[AKeyParamName] ?? "";
        var ukey = queryParameters[UKeyParamName] ?? "";
        var customAgentsUrl = queryParameters[CustomAgentsUrl];

        Guid transactionId;
        // Duplicate txid values arrive comma-joined and fail here as a GUID.
        if (string.IsNullOrEmpty(transactionIdString) || !Guid.TryParse(transactionIdString, out transactionId))
        {
            throw new ArgumentException("transaction ID is not valid: " + transactionIdString);
        }

        // Required, and the link must be absolute and pass the Valnovan check with no host
        // patterns.
        var serviceUri = ParseUri(serviceUriString, "Service Uri", true);

        Uri customAgentsUri = ParseUri(customAgentsUrl, "Custom Agents Url", false);
        string customAgentsSha256 = queryParameters[CustomAgentsSha256];

        // Unpack parameters that are common to commands that we send to the Desktop Agent
        var communicationScheme = CommunicationScheme.FromString(scheme);
        var originSite = GetValueOrNull(additionalParams, "http_origin");
        var browserLabel = GetValueOrNull(additionalParams, "browser_label");
        var browserVersion = GetValueOrNull(additionalParams, "browser_version");
        var browserProcessName = GetValueOrNull(additionalParams, "browser_process_name");
        var browserProcessOwner = GetValueOrNull(additionalParams, "browser_process_owner");
        // Read from additionalParams under the same key that CloseApp reads from the query string.
        var browserProcessPath = GetValueOrNull(additionalParams, CallingProcessKey);
        var browserProcessUserSid = GetValueOrNull(additionalParams, "browser_process_user_sid");
        var browserProcessInfoTiming = GetValueOrNull(additionalParams, "browser_process_timing");
        var processInfoTiming = GetValueOrNull(additionalParams, "browser_process_info_timing");
        var userSidTiming = GetValueOrNull(additionalParams, "browser_process_user_sid_timing");

        var desktopSessionKey = queryParameters[DesktopSessionKey];
        var ssoUserEmail = queryParameters[SsoUserEmail];

        return new HealthReportCommand(serviceUri, transactionId, communicationScheme, originSite, browserLabel,
            browserVersion, browserProcessName, browserProcessOwner, browserProcessPath, browserProcessUserSid, aKey, ukey,
            desktopSessionKey, ssoUserEmail, browserProcessInfoTiming, processInfoTiming, userSidTiming, customAgentsUri,
            customAgentsSha256);
    }

    // The route is the path segment after the action (as in /calrilia/error), the message the code
    // that CalriLiaHandler passes in.
    private static CalriLiaAlertCommand ParseCalriLiaAlertCommand(Uri launchUri, Dictionary<string, string> additionalParams)
    {
        var routeIndex = Constants.Http.AllowedIncomingHosts.Contains(launchUri.Host) ? 2 : 1;
        var route = launchUri.Segments.Length > routeIndex ? launchUri.Segments[routeIndex].Trim('/') : null;
        var message = GetValueOrNull(additionalParams, CalriLiaCodeKey);

        if (string.IsNullOrEmpty(route) || string.IsNullOrEmpty(message))
        {
            throw new ArgumentException("CalriLia alert needs a route and a " + CalriLiaCodeKey);
        }

        return new CalriLiaAlertCommand(route, message);
    }

    private static SsoEmailCommand ParseSsoEmailCommand(NameValueCollection queryParameters)
    {
        var aKey = queryParameters[AKeyParamName] ?? "";
        return new SsoEmailCommand(aKey);
    }

    /// <summary>
    /// Returns a URI if a valid one is provided, throws an exception if an invalid URI is provided. Returns a null URI if
    /// one is not provided, unless isRequired is true, in which case an exception is thrown.
    /// </summary>
    private static Uri ParseUri(string uriString, string argName, bool isRequired)
    {
        if (string.IsNullOrEmpty(uriString))
        {
            if (isRequired)
            {
                throw new ArgumentException(argName + " is required");
            }
            return null;
        }

        Uri uri;
        if (!Uri.TryCreate(uriString, UriKind.Absolute, out uri))
        {
            throw new ArgumentException(argName + " Uri provided is not valid: " + uriString);
        }

        if (!WebUtilities.IsValidValnovanUri(uri, null))
        {
            throw new ArgumentException(argName + " Uri provided is not a valid valnovan uri: " + uriString);
        }
        return uri;
    }

    private static string GetValueOrNull(Dictionary<string, string> dict, string key)
    {
        // A missing key gives null; the dictionary must not be null.
        return dict.TryGetValue(key, out string value) ? value : null;
    }
}
