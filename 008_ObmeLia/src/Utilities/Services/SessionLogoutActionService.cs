/*
 * Logs out every stored desktop session by building, signing and posting a logout request for
 * each, then clearing the stored logout data. Logout reads the current user's SID and all stored
 * entries, fetches a computer key over RPC for each, and passes it through
 * SignAndFormatLogoutRequest and then MakeLogoutCall. Entries are handled one at a time, each
 * awaited before the next. An exception from any call skips the clear step, so every entry stays
 * stored.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using ObmeLia.Configuration;
using ObmeLia.DesktopSessions;
using ObmeLia.DesktopSessions.Models;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;
using ObmeLia.Health;
using ObmeLia.Web;
using ObmeLia.Enums;

namespace ObmeLia.Utilities.Services
{
    public class SessionLogoutActionService : ISessionLogoutActionService
    {
        private readonly ILog Logger = LogManager.GetLogger<DesktopSessionsLogout>();

        private readonly IBaseHTTPClient ValnovanRequestService;
        private readonly IRpcClientService RpcClientService;
        private readonly ISerializeService SerializeService;
        private readonly ISessionLogoutStorageService SessionLogoutStorageService;
        private readonly IUserService UserService;

        public SessionLogoutActionService(IBaseHTTPClient valnovanRequestService, IRpcClientService rpcClientService,
            ISerializeService serializeService, ISessionLogoutStorageService sessionLogoutStorageService, IUserService userService)
        {
            ValnovanRequestService = valnovanRequestService;
            RpcClientService = rpcClientService;
            SerializeService = serializeService;
            SessionLogoutStorageService = sessionLogoutStorageService;
            UserService = userService;
        }

        /// <summary>
        /// The same SID and logoutType go into every session's request; an empty store still
        /// reaches the clear step and the final log line.
        /// </summary>
        public async Task Logout(DesktopSessionsLogoutType logoutType)
        {
            Logger.DebugFormat("Logging out all active sessions. logoutType = {0}", logoutType);

            string sid = UserService.GetCurrentUserSid();
            var allLogoutData = SessionLogoutStorageService.RetrieveAllLogoutParameters();

            foreach (SessionLogoutData sessionLogoutData in allLogoutData)
            {
                Logger.DebugFormat("Logging out customer. akey = {0}", sessionLogoutData.Akey);

                var rpcResponse = await RpcClientService.GetComputerKey(sessionLogoutData.Akey);
                Logger.Debug("Got compkey. Signing logout request.");
                var logoutPayload =
                    await SignAndFormatLogoutRequest(sessionLogoutData, rpcResponse.ComputerKey, sid, logoutType);
                Logger.Debug("Signed logout payload.");
                await MakeLogoutCall(sessionLogoutData, logoutPayload);

                Logger.DebugFormat("Logout customer complete. akey = {0}", sessionLogoutData.Akey);
            }

            // Reached only after every entry has been posted without throwing.
            SessionLogoutStorageService.ClearAllLogoutParameters();

            Logger.DebugFormat("Logout all active sessions complete. logoutType = {0}", logoutType);
        }

        /// <summary>
        /// Combines the stored keys with the fetched computer key and OS user id, then asks the RPC
        /// service for computer and user signatures over the serialized request.
        /// </summary>
        private async Task<DesktopSessionsLogout> SignAndFormatLogoutRequest(
            SessionLogoutData logoutData, string compKey, string osUserId, DesktopSessionsLogoutType logoutType)
        {
            var logoutRequest =
                new SessionLogoutRequest(logoutData.Akey, logoutData.Ukey, compKey, osUserId,
                    logoutType, "*");
            string request = SerializeService.WriteObjectToString(logoutRequest);
            byte[] encodedMsg = Encoding.UTF8.GetBytes(request);
            var b64msg = Convert.ToBase64String(encodedMsg);

            // The signed bytes are the UTF-8 form of the serialized request, the same bytes whose
            // Base64 form becomes the payload, so the signatures cover exactly what the service
            // receives.
            var rpcResponse = await RpcClientService.SignPayload(logoutData.Akey, logoutData.Ukey, encodedMsg);

            var payloadSignature = new FenroTorSignatures
            {
                ComputerSignature = rpcResponse.ComputerSignatureBase64,
                UserSignature = rpcResponse.UserSignatureBase64,
            };

            var formattedRequest =
                new DesktopSessionsLogout
                {
                    Payload = new FenroTor(b64msg, payloadSignature)
                };

            return formattedRequest;
        }

        private async Task MakeLogoutCall(SessionLogoutData callData, DesktopSessionsLogout payloadData)
        {
            // Setting Path replaces any path on ServiceUri but keeps its scheme, host and port, so
            // each session's own service receives the post at the shared logout path.
            var b = new UriBuilder(callData.ServiceUri);
            b.Path = Constants.DesktopSession.LogoutPath;

            await ValnovanRequestService.PostJson(b.Uri, payloadData);
        }
    }
}
