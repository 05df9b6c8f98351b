/*
 * Turns incoming commands into asynchronous Redux-style action creators for the app's state store.
 * ProcessCommand switches on the command type, casts the command to its concrete class and hands
 * its fields to the matching IActionCreator method, so most cases are thin pass-throughs. The
 * Status case does more: it fetches a health status document over HTTP, filters and translates its
 * failure names and remediation messages, and wraps them in an ActionRequiredAction. Dependencies
 * are set once in the constructor and only read afterwards, and a null result means there is no
 * action to run.
 */
namespace LanteLor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ObmeLia.Health;
    using ObmeLia.Logging;
    using LanteLor.State;
    using LanteLor.State.Actions;
    using ObmeLia.Command;
    using ObmeLia.DesktopAuthenticator.Models;
    using ObmeLia.Remediation;
    using static ObmeLia.Remediation.RemediationEntities;
    using ObmeLia.Utilities.Services;
    using ObmeLia.Web;
    using Redux;

    public class CommandProcessor
    {
        private static ILog logger = LogManager.GetLogger<CommandProcessor>();

        /// <summary>
        /// Passed unchanged, with serializeService, to the Report and Register action creators.
        /// </summary>
        private readonly IRpcClientService rpcClientService;

        private readonly ISerializeService serializeService;

        /// <summary>
        /// Used only by the Status case, to check device encryption support before an encryption
        /// failure is recorded.
        /// </summary>
        private readonly IHealthInformationService healthInformationService;

        /// <summary>
        /// Used only to fetch the status document at a StatusCommand's StatusUri.
        /// </summary>
        public IBaseHTTPClient ValnovanHTTPClient { get; private set; } = null;

        public IActionCreator ActionCreator { get; private set; } = null;

        public IStore<AppState> Store { get; private set; } = null;

        public CommandProcessor(IBaseHTTPClient client, IActionCreator actionCreator, IStore<AppState> store, IRpcClientService rpcClientService, ISerializeService serializeService, IHealthInformationService healthInformationService)
        {
            this.ValnovanHTTPClient = client;
            this.ActionCreator = actionCreator;
            this.Store = store;
            this.rpcClientService = rpcClientService;
            this.serializeService = serializeService;
            this.healthInformationService = healthInformationService;
        }

        /// <summary>
        /// Decodes the command and handles it.
        /// </summary>
        public async Task<AsyncActionCreator<AppState>> ProcessCommand(ICommand command)
        {
            // Each case casts command to the class matching its Type. If the Type and the runtime
            // class disagree, an InvalidCastException escapes, because no case catches it. Types
            // without a case fall through to the final return null.
            switch (command.Type)
            {
                case CommandType.Report:
                    {
                        logger.Debug("Executing health check report command");

                        var healthReportCommand = (HealthReportCommand)command;
                        return this.ActionCreator.ReportHealthData(healthReportCommand, this.rpcClientService, this.serializeService);

                    }
                case CommandType.Status:
                    {
                        logger.Debug("Executing status command");
                        // These stay null unless a response arrives. A non-null failures list is
                        // the signal that an action is returned below.
                        IList<RemediationEntity> failures = null;
                        string helpDeskText = null;
                        string requiredVersion = null;
                        Dictionary<RemediationEntity, string> remediationMessages = null;

                        var statusCommand = (StatusCommand)command;

                        try
                        {
                            // A failure in the request, in the RemediationMessages cast or while
                            // building the dictionary lands in the catch below.
                            var status = await ValnovanHTTPClient.GetJson<EndpointHealthStatusResponse>(statusCommand.StatusUri);
                            if (status != null)
                            {
                                failures = new List<RemediationEntity>();
                                // Each failure name is mapped to an entity, and names that map to
                                // Unknown are dropped. For example, an encryption failure plus an
                                // unrecognised name yields [EncryptionUnsupported] on a device
                                // without encryption support, or [Encryption] on one with it.
                                foreach (string entityString in status.Status.Failures)
                                {
                                    RemediationEntity entity = RemediationEntities.EntityFromString(entityString);
                                    if (entity == RemediationEntity.Encryption)
                                    {
                                        // On an unsupported device, Encryption is replaced by
                                        // EncryptionUnsupported, and continue skips the Add below.
                                        if (!this.healthInformationService.GetEncryptionStatus().IsSupported)
                                        {
                                            logger.Debug("Bitlocker is not supported by this device");
                                            failures.Add(RemediationEntity.EncryptionUnsupported);
                                            continue;
                                        }
                                        failures.Add(RemediationEntity.Encryption);
                                    }
                                    else if (entity != RemediationEntity.Unknown)
                                    {
                                        failures.Add(entity);
                                    }
                                }

                                helpDeskText = status.Status.HelpdeskMessage;
                                requiredVersion = status.Status.RequiredVersion;
                                // RemediationMessages must really be a Dictionary<string, object>.
                                // Its keys become entities, Unknown keys are dropped and values
                                // are stringified. Two keys mapping to the same entity make
                                // ToDictionary throw, and a null value makes ToString throw. Both
                                // are caught below.
                                remediationMessages = ((Dictionary<string, object>)status.Status.RemediationMessages)
                                    .Select(pair => new KeyValuePair<RemediationEntity, string>(RemediationEntities.EntityFromString(pair.Key), pair.Value.ToString()))
                                    .Where(pair => pair.Key != RemediationEntity.Unknown)
                                    .ToDictionary(pair => pair.Key, pair => pair.Value);

                            }
                        }
                        catch (Exception e)
                        {
                            // The error is logged and swallowed. If it happens after failures was
                            // assigned, the action is still returned, carrying only what was set
                            // before the error.
                            logger.Error("Could not retrieve Action Required response from server", e);
                        }

                        // We resume a failure here if there are failures present
                        // Otherwise we just complete this command successfully
                        if (failures != null)
                        {
                            return this.ActionCreator.AsyncAction(new ActionRequiredAction(failures, helpDeskText, requiredVersion, remediationMessages));
                        }
                    }

                    // Reached only when no response was obtained, so null is returned.
                    break;
                case CommandType.CloseApp:
                    {
                        var closeAppCommand = (CloseAppCommand)command;
                        return this.ActionCreator.CloseApp(closeAppCommand.CallingProcessFileName, closeAppCommand.CloseCommandInterval, closeAppCommand.ApplicationState);
                    }
                case CommandType.NotifyUpdate:
                    // Uses no command fields; only the type matters.
                    return this.ActionCreator.AsyncAction(new NotifyUpdateAction(true));
                case CommandType.Register:
                    return this.ActionCreator.Register((RegisterCommand)command, this.rpcClientService, this.serializeService);
                case CommandType.BluetoothAdvertisement:
                    {
                        var advertisementCommand = (BluetoothAdvertisementCommand)command;
                        return this.ActionCreator.StartBluetoothAdvertisement(advertisementCommand.ServiceId, advertisementCommand.EncryptedPayload);
                    }
                case CommandType.EnrollAuthenticator:
                    {
                        var enrollCommand = (EnrollAuthenticatorCommand)command;
                        // Copies the enroll command's fields into the enrollment data record, in
                        // constructor order.
                        return this.ActionCreator.EnrollAuthenticator(new AuthenticatorEnrollmentData(
                            enrollCommand.Username, enrollCommand.TransactionId, enrollCommand.AccountKey, enrollCommand.UserKey,
                            enrollCommand.DesktopAuthenticatorKey, enrollCommand.EnrollmentUrl, enrollCommand.RequestTraceGroup,
                            enrollCommand.AccountName, enrollCommand.IsSilentEnroll, enrollCommand.BiometricsRequired,
                            enrollCommand.OriginNonce));
                    }
                case CommandType.EnrollAuthenticatorKeypair:
                    {
                        var keypairCommand = (EnrollAuthenticatorKeypairCommand)command;
                        // Reuses the EnrollAuthenticator creator with a smaller record: no
                        // username, account name, silent flag or origin nonce.
                        return this.ActionCreator.EnrollAuthenticator(new AuthenticatorAdditionalKeypairEnrollmentData(
                            keypairCommand.TransactionId, keypairCommand.DesktopAuthenticatorKey, keypairCommand.AccountKey,
                            keypairCommand.UserKey, keypairCommand.EnrollmentUrl, keypairCommand.RequestTraceGroup,
                            keypairCommand.BiometricsRequired));
                    }
                case CommandType.EnrollAuthenticatorResponse:
                    {
                        var responseCommand = (EnrollAuthenticatorResponseCommand)command;
                        return this.ActionCreator.EnrollAuthenticatorResponse(new AuthenticatorEnrollmentResponseData(
                            responseCommand.TransactionId, responseCommand.RequestTraceGroup, responseCommand.DesktopAuthenticatorKey,
                            responseCommand.AccountKey, responseCommand.UserKey, responseCommand.ContinueRegistrationUrl,
                            responseCommand.Success, responseCommand.OriginNonce));
                    }
                case CommandType.PerformMfa:
                    return this.ActionCreator.InitializeMfaState((PerformMfaCommand)command);
                case CommandType.AuthenticatorTimeout:
                    return this.ActionCreator.ProcessAuthenticatorTimeout();
                case CommandType.OpenSystemBrowser:
                    return this.ActionCreator.OpenSystemBrowser(((OpenSystemBrowserCommand)command).Url);
            }

            // Callers get null both for unhandled types and for a Status command without a usable
            // response.
            return null;
        }
    }
}
