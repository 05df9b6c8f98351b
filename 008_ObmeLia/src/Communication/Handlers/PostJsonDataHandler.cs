/*
 * Base for POST handlers whose body is a JSON command. GetPostDataJsonFromRequest checks the
 * content type and reads the body as text in the request's declared encoding. It then re-encodes
 * that text as UTF-8, deserializes it into the requested command type and runs two validation
 * steps before returning it. Subclasses wrap its exceptions in their own 400 responses.
 */
using System;
using System.IO;
using System.Text;
using ObmeLia.Command;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Handlers
{
    public class PostJsonDataHandler
    {
        public T GetPostDataJsonFromRequest<T>(IHttpListenerRequest request) where T : IPostCommand
        {
            // A substring test, so a header such as "application/json; charset=utf-8" passes as
            // well as the bare type.
            if (!request.ContentType.Contains("application/json"))
            {
                throw new System.Net.HttpListenerException((int)StatusCode.BadRequest, "handler requires a JSON content-type");
            }

            var bytes = Encoding.UTF8.GetBytes(this.ReadPostDataFromRequest(request));
            SerializeService serializeService = new SerializeService();
            var payload = serializeService.ReadObjectFromBytes<T>(bytes);
            // The payload is returned only after the parser's command assertion and then the
            // command's own Validate have both run, in that order.
            CommandParser.AssertCommandValid(payload);
            payload.Validate();
            return payload;
        }

        private string ReadPostDataFromRequest(IHttpListenerRequest request)
        {
            try
            {
                using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    // Any read failure yields an empty string, so the deserializer above receives
                    // empty bytes instead of the read exception.
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
