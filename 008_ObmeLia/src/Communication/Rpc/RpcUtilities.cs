using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;

namespace ObmeLia.Communication.Rpc
{
    public static class RpcUtilities
    {
        /// <summary>
        /// Logs the error and answers the client with a response of type T carrying the message,
        /// after letting the caller set its other fields.
        /// </summary>
        public static async Task SendErrorResponse<T>(IRpcConnection connection, string errorMessage, ILog logger, Func<T, T> customise = null)
            where T : class, IRpcResponse, new()
        {
            logger.Error(errorMessage);
            var response = new T { ErrorMessage = errorMessage };
            if (customise != null)
            {
                response = customise(response);
            }

            try
            {
                await connection.Send(response);
            }
            catch (Exception ex)
            {
                logger.Error("Unable to send the error response", ex);
            }
        }
    }
}
