using ObmeLia.Communication.RouteOptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Web;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Handlers
{
    public class CalriLiaHandler : IPostHandler
    {
        private static readonly ILog logger = LogManager.GetLogger<CalriLiaHandler>();

        /// <summary>
        /// A new list is built on each read.
        /// </summary>
        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption>()
        {
            RouteOption.RateLimited,
            RouteOption.EvteDex,
            RouteOption.ValnovanSigned
        };

        private readonly IUriHandler handler;

        public CalriLiaHandler(IUriHandler handler)
        {
            this.handler = handler;
        }

        public async Task Post(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            // The match is exact, so a value carrying a charset suffix is rejected as well.
            if (request.ContentType != "application/json")
            {
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, "handler requires a JSON content-type");
            }

            var jsonSerializerSettings = new DataContractJsonSerializerSettings
            {
                UseSimpleDictionaryFormat = true
            };
            var serializer = new DataContractJsonSerializer(typeof(CalriLiaMessage), jsonSerializerSettings);
            CalriLiaMessage messageData = null;

            // Any read failure, including malformed JSON, becomes a 400 instead of an unhandled
            // error.
            try
            {
                // The "as" cast leaves messageData null when the result is not a
                // CalriLiaMessage.
                messageData = serializer.ReadObject(request.InputStream) as CalriLiaMessage;
            }
            catch (HttpRequestException e)
            {
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, $"request returned a bad status code: {e}");
            }
            catch (Exception e)
            {
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, $"handler encountered an error when processing JSON request: {e}");
            }

            // get all responses and add to list
            var responses = new List<string>();
            // Every public property is read through reflection, so adding a property to
            // CalriLiaMessage adds another candidate code.
            var properties = messageData.GetType().GetProperties();

            for (int i = 0; i < properties.Length; i++)
            {
                object value = properties[i].GetValue(messageData);

                // Only properties holding a named, non-zero enum value count, so zero acts as "no
                // code"; every property of CalriLiaMessage must be an enum, since (int) unboxing
                // throws otherwise and a null value would throw on GetType.
                if (Enum.IsDefined(value.GetType(), value) && (int)value != 0)
                {
                    responses.Add(value.ToString());
                }
            }

            // Exactly one code must be set: none and several are both rejected as bad requests, so
            // the link handler never has to choose between codes.
            if (responses.Count == 0)
            {
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, "handler did not receive a valid code from CalriLia");
            }
            else if (responses.Count > 1)
            {
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, "handler received more than one code from CalriLia");
            }

            // call UriHandler with new response kv pair argument
            var parameters = new Dictionary<string, string> { { "code", responses[0] } };
            var handled = await handler.HandleUri(request.Url, parameters);

            if (handled)
            {
                // 204 is set only when the link handler reports success; a false result becomes a
                // 400.
                response.StatusCode = (int)HttpStatusCode.NoContent;
                logger.Info($"request uri handled, responding {response.StatusCode} [{request.Url}]");
            }
            else
            {
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, "handler couldn't process the command");
            }
        }
    }
}
