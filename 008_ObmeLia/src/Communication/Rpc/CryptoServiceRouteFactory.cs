/*
 * Builds the table that maps each RPC method name to the handler object serving it, and wires each
 * handler to the caller-supplied services it needs. Most entries are fixed in a single
 * initializer. The active-agent route is added after a Windows Server check, and the
 * encryption-status and pipe health routes are appended last. The pipe_health key is the same
 * string that NamedPipeHealthProbe passes to ConnectToPipeAsync.
 */
using System.Collections.Generic;
using ObmeLia.Communication.Rpc.Handlers;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Health.Agents.AiAgents;
using ObmeLia.Configuration;
using ObmeLia.Configuration.Agents.AiAgents;
using ObmeLia.Health;
using ObmeLia.Health.Agents;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Rpc
{
    /// <summary>
    /// Creates the public RPC route registry.
    /// </summary>
    public static class CryptoServiceRouteFactory
    {
        /// <summary>
        /// Builds the dictionary of RPC method names to their <see cref="IRpcHandler"/> implementations.
        /// </summary>
        public static IDictionary<string, IRpcHandler> Create(
            IRegistrationService registrationService,
            ISessionLogoutStorageService sessionLogoutService,
            IDesktopAuthenticatorSigningService desktopAuthenticatorSigningService,
            IDesktopAuthenticatorEncryptionService desktopAuthenticatorEncryptionService,
            ISystemService systemService,
            ISecurityAgentScanner<WindowsSecurityAgentDefinition> securityAgentScanner,
            IAgentDefinitionManager<WindowsSecurityAgentDefinition> securityAgentDefinitionManager,
            IAgentDefinitionManager<WindowsSecurityAgentDefinition> managementAgentDefinitionManager,
            IAiAgentService aiAgentService,
            IAgentDefinitionManager<AiAgentDefinition> aiAgentDefinitionManager,
            IEncryptionStateService encryptionStatusAppStateService,
            IConfigurationService configurationService)
        {
            // The index-initializer syntax assigns through the indexer, so a key that appears
            // twice replaces the earlier handler instead of throwing. Keys use the default
            // ordinal, case-sensitive string comparison. Several handlers receive the same
            // registrationService instance, and the reporting-identifiers handler also takes the
            // encryption service.
            var routes = new Dictionary<string, IRpcHandler>
            {
                // Signing/encryption key operations (Desktop Authenticator)
                ["com.melmerex.dha.register"] = new RegisterHandler(registrationService),
                ["com.melmerex.dha.get_compkey"] = new GetComputerKeyHandler(registrationService),
                ["com.melmerex.dha.get_reporting_identifiers"] =
                    new GetReportingIdentifiersHandler(registrationService, desktopAuthenticatorEncryptionService),
                ["com.melmerex.dha.sign_payload"] = new SignPayloadHandler(registrationService),
                ["com.melmerex.dha.validate_signature"] = new ValidateSignatureHandler(registrationService),

                // Registration data lifecycle
                ["com.melmerex.dha.cleanup_registration_data"] =
                    new CleanupRegistrationDataHandler(registrationService),
                ["com.melmerex.dha.sse_register"] = new SseRegisterHandler(registrationService),
                ["com.melmerex.dha.sign_sse_payload"] = new SignSsePayloadHandler(registrationService),
                ["com.melmerex.dha.sse_cleanup_registration_data"] =
                    new SseCleanupRegistrationDataHandler(registrationService),

                // Session logout (Desktop Authenticator)
                ["com.melmerex.dha.store_session_logout_data"] = new StoreSessionLogoutHandler(sessionLogoutService),

                // Desktop Authenticator signing service
                ["com.melmerex.dha.create_authenticator_signing_key"] =
                    new CreateAuthenticatorSigningKeyHandler(desktopAuthenticatorSigningService),
                ["com.melmerex.dha.sign_authenticator_payload"] =
                    new SignAuthenticatorPayloadHandler(desktopAuthenticatorSigningService),

                // Desktop Authenticator encryption service
                ["com.melmerex.dha.encrypt_and_store_authenticator_key"] =
                    new EncryptAndStoreAuthenticatorKeyHandler(desktopAuthenticatorEncryptionService),
                ["com.melmerex.dha.decrypt_and_retrieve_authenticator_key"] =
                    new DecryptAndRetrieveAuthenticatorKeyHandler(desktopAuthenticatorEncryptionService),
            };

            // Active agent detection
            var enableOnServer = true;
            // IsWindowsServer is always called first. Because enableOnServer is set to true, the
            // condition holds whether that call returns true or false, so the route is registered
            // on every system.
            if (!systemService.IsWindowsServer() || enableOnServer)
            {
                // This is the only handler that takes the scanner, all three definition managers
                // and the AI agent service, so it is the one place these dependencies are used.
                routes["com.melmerex.dha.get_active_security_agents"] = new GetActiveAgentsHandler(
                    securityAgentScanner,
                    securityAgentDefinitionManager,
                    managementAgentDefinitionManager,
                    aiAgentService,
                    aiAgentDefinitionManager);
            }

            // Encryption status
            routes["com.melmerex.dha.get_encryption_status"] =
                new GetEncryptionStatusHandler(encryptionStatusAppStateService);

            // Health probe — returns health status on the async RPC pipe
            routes["com.melmerex.dha.pipe_health"] = new PipeHealthHandler();

            // The concrete mutable Dictionary is returned behind IDictionary, so the caller can
            // still add or replace routes.
            return routes;
        }
    }
}
