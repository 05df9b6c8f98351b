using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using static ObmeLia.StringRandomizationUtility.Randomizer;

namespace ObmeLia.Communication.TrustedPeerRPC
{
    /// <summary>
    /// Class handling sending RCP messages.
    /// </summary>
    public class TrustedPeerRPCConnection : ITrustedPeerRPCConnection
    {
        private ITrustedPeerMessagingConnection connection;

        private readonly Dictionary<string, Func<TrustedPeerMessage, Task<TrustedPeerMessage>>> procedureLookup;

        private readonly ConcurrentDictionary<string, TaskCompletionSource<TrustedPeerMessage>> outstandingRequestLookup;

        private int callTimeout;

        private static ILog logger = LogManager.GetLogger<TrustedPeerRPCConnection>();

        /// <summary>
        /// Message Field containing the request ID of a request.
        /// </summary>
        public const string RequestIdFieldName = "requestId";
        /// <summary>
        /// Message Field containing the method name existing for each request/response.
        /// </summary>
        public const string MethodFieldName = "method";
        /// <summary>
        /// Message field containing the request ID of the message this message is a response to.
        /// </summary>
        private const string ReplyToFieldName = "replyTo";

        /// <summary>
        /// Message field containing the connectionID for a ConnectionClosing packet
        /// </summary>
        private const string ConnectionIdFieldName = "connectionId";

        /// <summary>
        /// Id of the connection.
        /// <br/>
        /// Can also be accessed via the underlying connection's id property.
        /// </summary>
        public string connectionID { get; }

        /// <summary>
        /// Function which is executed when the underlying connection is lost.
        /// </summary>
        public Func<ITrustedPeerMessagingConnection, Task> OnConnectionLoss { get; set; }

        /// <summary>
        /// Creates a TrustedPeerRPCConnection with the given TrustedPeerMessage connection and method lookup.
        /// <br/>
        /// Starts listing for incoming TrustedPeerMessages and handles them accordingly.
        /// </summary>
        /// <param name="connection">TrustedPeerMessaging protocol</param>
        /// <param name="procedureLookup">Methods whichs are callable by the remote peer</param>
        /// <param name="timeout">Timeout in milliseconds after which a call times out. Defaults to one minute (60000)</param>
        public TrustedPeerRPCConnection(ITrustedPeerMessagingConnection connection, Dictionary<string, Func<TrustedPeerMessage, Task<TrustedPeerMessage>>> procedureLookup, int timeout = 60000)
        {
            this.connection = connection;
            this.procedureLookup = procedureLookup;

            connectionID = connection.id;
            this.callTimeout = timeout;
            outstandingRequestLookup = new ConcurrentDictionary<string, TaskCompletionSource<TrustedPeerMessage>>();
            // Receiving starts during construction, so OnConnectionLoss should be set right after
            // creation to catch an early disconnect.
            HandleNewMessageLoop().SafeFireAndForget<TrustedPeerRPCConnection>();
        }

        public void Cancel()
        {
            connection.Cancel();
        }

        /// <summary>
        /// Sends a message with the specified method to the other party and waits for a result.
        /// <br/>
        /// Optionally uses the given requestId and modifies the input message.
        /// </summary>
        /// <param name="method">Name of remote method to call.</param>
        /// <param name="message">Message to send.</param>
        /// <param name="requestId">Specified requestId to use.</param>
        /// <returns></returns>
        public async Task<TrustedPeerMessage> Call(string method, TrustedPeerMessage message, string requestId = null)
        {
            // A supplied requestId is used only as the lookup key and is not written into the
            // message. The message must already carry a matching requestId field for the peer's
            // reply to be matched.
            if (requestId == null)
            {
                // A random 64-bit value in hex keeps concurrent calls on one connection from
                // sharing a key.
                requestId = GenerateRandomUint64Hex();
                // Contents.Add throws if the message already has this field, so each message
                // object can be sent through Call only once.
                message.Contents.Add(RequestIdFieldName, requestId);
            }

            message.Contents.Add(MethodFieldName, method);

            var resultTask = new TaskCompletionSource<TrustedPeerMessage>();
            // The entry is registered before Send so that a reply arriving quickly still finds its
            // pending task. A reused requestId overwrites the earlier pending entry.
            outstandingRequestLookup[requestId] = resultTask;
            CancellationTokenSource src = new CancellationTokenSource();
            src.CancelAfter(callTimeout);
            // When the timeout fires, the awaiting caller gets a TaskCanceledException.
            // TrySetCanceled does nothing if a reply already completed the task.
            src.Token.Register(() =>
            {
                resultTask.TrySetCanceled();
            });
            await connection.Send(message);
            // The entry is removed only after a reply arrives; if this await throws, the removal
            // below does not run.
            TrustedPeerMessage msg = await resultTask.Task;
            outstandingRequestLookup.TryRemove(requestId, out var removedValue);
            return msg;
        }

        /// <summary>
        /// Sends a message to the other party to be associated with the given requestId.
        /// Removes request specific headers from the message before sending.
        /// </summary>
        /// <param name="requestId">RequestId to attach to finished message.</param>
        /// <param name="message">Message to send.</param>
        /// <returns></returns>
        private async Task Reply(string requestId, TrustedPeerMessage message)
        {
            // The copy drops method, requestId and replyTo so the peer's receive loop sees only
            // replyTo and treats this as a reply, not as a new request. The handler's own message
            // object is left unchanged.
            message = CreateCleanMessageCopy(message);

            message.Contents.Add(ReplyToFieldName, requestId);

            await connection.Send(message);
        }

        /// <summary>
        /// Loop for handling incoming messages.
        /// <br/>
        /// Differentiates between Requests and Responses.
        /// <br/>
        /// Requests are processed and replied to accordingly.
        /// <br/>
        /// Responses are associated with their respective request and sent to any listening tasks.
        /// </summary>
        private async Task HandleNewMessageLoop()
        {
            while (true)
            {
                try
                {
                    var message = await connection.Receive();
                    // Requests are checked first, so a message carrying both requestId and replyTo
                    // is handled as a request. Replies never hit this branch because Reply strips
                    // requestId before sending.
                    if (message.Contents.ContainsKey(RequestIdFieldName))
                    {
                        HandleRequest(message);
                    }
                    else if (message.Contents.ContainsKey(ReplyToFieldName))
                    {
                        HandleReply(message);
                    }
                    else
                    {
                        logger.Error("Received a TrustedPeerRPC message with neither requestId nor replyTo.");
                    }
                }
                catch (InvalidOperationException e)
                {
                    // Only this exact transport message counts as a lost connection and triggers
                    // OnConnectionLoss. Any other InvalidOperationException ends the loop
                    // silently. Other exception types leave the loop through SafeFireAndForget.
                    if (e.Message == "Channel underlying transport closed by peer. There may have been a network error, connection lost, protocol error, or other exception.")
                        await OnConnectionLoss(connection);
                    return;
                }
            }
        }

        /// <summary>
        /// Handles an incoming request.
        /// <br/>
        /// Looks for registered methods and extracts requestId; calls method and replies the outcome.
        /// </summary>
        /// <param name="message"></param>
        private void HandleRequest(TrustedPeerMessage message)
        {
            string requestId, method;
            if (!message.Contents.TryGetValue(RequestIdFieldName, out requestId))
            {
                logger.Error($"Request is missing requestId");
                return;
            }

            if (!message.Contents.TryGetValue(MethodFieldName, out method))
            {
                // The peer gets a named error message instead of a result, so its pending call
                // still completes.
                Reply(requestId, new TrustedPeerMessage("MethodParamNotIncluded")).SafeFireAndForget<TrustedPeerRPCConnection>();
                return;
            }

            if (!procedureLookup.ContainsKey(method))
            {
                logger.Error("Incoming TrustedPeerRPC requested a unknown method");
                Reply(requestId, new TrustedPeerMessage("InvalidMethod")).SafeFireAndForget<TrustedPeerRPCConnection>();
                return;
            }

            // The handler runs off the receive loop, so a slow method does not delay other
            // incoming messages. A thrown exception is turned into an error reply instead of
            // leaving the caller waiting.
            Task.Run(async () =>
            {
                TrustedPeerMessage replyMessage;
                try
                {
                    replyMessage = await procedureLookup[method](message);
                }
                catch (Exception e)
                {
                    logger.ErrorAndReport("Error during invocation of TrustedPeerRPC method", e);
                    replyMessage = new TrustedPeerMessage("ErrorDuringMethodInvocation");
                }
                await Reply(requestId, replyMessage);
            }).SafeFireAndForget<TrustedPeerRPCConnection>();
        }

        /// <summary>
        /// Handles an answer to a previously established request.
        /// <br/>
        /// Associates a result with the sent request id.
        /// </summary>
        /// <param name="message"></param>
        private void HandleReply(TrustedPeerMessage message)
        {
            // The indexer cannot miss here because the receive loop only calls this method after
            // finding replyTo.
            var replyTo = message.Contents[ReplyToFieldName];

            if (!outstandingRequestLookup.ContainsKey(replyTo))
            {
                logger.Error($"Received message with unknown replyTo");
                return;
            }

            // TrySetResult ignores a second reply for the same id and a reply for a call that
            // already timed out.
            outstandingRequestLookup[replyTo].TrySetResult(message);
        }

        /// <summary>
        /// Generates a copy of a message without any request or response header artifacts.
        /// </summary>
        /// <param name="inMessage">Message to clean.</param>
        private static TrustedPeerMessage CreateCleanMessageCopy(TrustedPeerMessage inMessage)
        {
            // Copying the dictionary keeps the header removal from touching the caller's message.
            var outMessage = new TrustedPeerMessage() { Contents = new Dictionary<string, string>(inMessage.Contents) };
            outMessage.Contents.Remove(MethodFieldName);
            outMessage.Contents.Remove(RequestIdFieldName);
            outMessage.Contents.Remove(ReplyToFieldName);
            return outMessage;
        }
    }
}
