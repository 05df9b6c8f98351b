/*
 * Handles one health-report request per RPC connection: it receives a HealthReportRequest,
 * validates it, passes it to the reporting service, and replies with a HealthReportResponse. Each
 * stage returns an error text instead of throwing, and Handle keeps the first error it gets. The
 * reply is sent from a finally block, so every call to Handle attempts one response, even when
 * receiving or validation fails.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Handlers;
using ObmeLia.Communication.Rpc.RouteOptions;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.SessionBridge.Messages;

namespace ObmeLia.Communication.Rpc.Handlers
{
	public class SessionBridgeRpcHandler : IRpcHandlerWithRouteOptions
	{
		private static readonly ILog _logger;

		private readonly ISessionBridgeReportRequestValidator _validator;
		private readonly ISessionBridgeReportingService _reportingService;

		public System.Collections.Generic.IEnumerable<RpcRouteOption> RouteOptions
		{
			get
			{
				// A new single-element array is built on every read of this property.
				return new[]
				{
					RpcRouteOption.MicrosoftRdpClientOrValnovanOrCalranexSigned
				};
			}
		}

		static SessionBridgeRpcHandler()
		{
			_logger = LogManager.GetLogger<SessionBridgeRpcHandler>();
		}

		public SessionBridgeRpcHandler(
			ISessionBridgeReportRequestValidator validator,
			ISessionBridgeReportingService reportingService)
		{
			// Both dependencies are required, so a missing one fails at construction rather than
			// during the first call.
			_validator = validator ?? throw new ArgumentNullException(nameof(validator));
			_reportingService = reportingService ?? throw new ArgumentNullException(nameof(reportingService));
		}

		public async Task Handle(IRpcConnection connection)
		{
			// If receiving fails, no message id is known, so the response's ReplyTo stays
			// Guid.Empty.
			var replyTo = Guid.Empty;
			var success = false;
			var responseErrorMessage = (string)null;

			try
			{
				try
				{
					var (message, errorMessage) = await ReceiveMessageAsync(connection);

					if (message == null)
					{
						responseErrorMessage = errorMessage;
						return;
					}

					// ReplyTo is captured before validation, so a rejected message still gets a
					// response tied to its id.
					replyTo = message.MessageId;
					_logger.Info($"Received Passport session bridge request: {message}");

					errorMessage = ValidateMessage(message);

					if (errorMessage != null)
					{
						responseErrorMessage = errorMessage;
						return;
					}

					(success, responseErrorMessage) = await ForwardToHandlerAsync(message);
				}
				catch (Exception ex)
				{
					// The helper methods catch their own receive and forwarding errors, so this
					// mainly catches exceptions from logging, validation or the validator itself.
					_logger.Error("Error handling Passport session bridge connection", ex);
					responseErrorMessage = $"Internal error processing message: {ex.Message}";
				}
			}
			finally
			{
				// An early return also runs this line; success becomes true only when the
				// reporting service returns true.
				await SendResponseAsync(connection, replyTo, success, responseErrorMessage);
			}
		}

		private async Task<(HealthReportRequest message, string errorMessage)> ReceiveMessageAsync(IRpcConnection connection)
		{
			try
			{
				var response = await connection.Receive<HealthReportRequest>();
				return (response, null);
			}
			catch (Exception ex)
			{
				_logger.Error("Failed to receive Passport session bridge message", ex);
				// A null message together with this text tells Handle to stop and reply with the
				// parse error.
				return (null, $"Failed to parse message: {ex.Message}");
			}
		}

		private string ValidateMessage(HealthReportRequest message)
		{
			var validationResult = _validator.Validate(message);
			// Any non-null validation result counts as failure. The detailed reason is only
			// logged; the caller receives a generic text.
			if (validationResult != null)
			{
				_logger.Error($"Passport session bridge message validation failed: {validationResult.ErrorMessage}");
				return "Message validation failed";
			}

			_logger.Debug("Passport session bridge health report request validated successfully");
			_logger.Debug($"Timestamp: {message.Timestamp:o}");
			// Logs 0 bytes when the report or its payload is null.
			_logger.Debug($"Payload data length: {message.BridgeHostHealthReport?.PayloadData?.Length ?? 0} bytes");

			return null;
		}

		private async Task<(bool success, string errorMessage)> ForwardToHandlerAsync(HealthReportRequest message)
		{
			try
			{
				_logger.Info("Calling onHealthReportReceived with validated session bridge message");
				// A false result and a thrown exception both give success=false, but with
				// different error texts.
				var handlerResult = await _reportingService.HandleReportAsync(message);
				if (!handlerResult)
				{
					_logger.Error("Passport session bridge message processing reported failure");
					return (false, "Health report processing failed");
				}

				_logger.Info("Passport session bridge message processed successfully");
				return (true, null);
			}
			catch (Exception ex)
			{
				_logger.Error("Error forwarding passport session bridge message to health reporter", ex);
				return (false, "Failed to forward health report");
			}
		}

		private async Task SendResponseAsync(IRpcConnection connection, Guid replyTo, bool success, string errorMessage)
		{
			try
			{
				var response = new SessionBridge.Messages.HealthReportResponse
				{
					Success = success,
					ReplyTo = replyTo,
					ErrorMessage = errorMessage
				};
				await connection.Send(response);
				_logger.Debug($"Sent response to Passport session bridge (success={success})");
			}
			catch (Exception ex)
			{
				// Send failures are logged and swallowed, so Handle itself does not throw on a
				// broken connection.
				_logger.Error("Failed to send response to Passport session bridge", ex);
			}
		}
	}
}
