/*
 * Turns a compact JWT string into an instance of a data contract type by decoding its payload
 * segment and deserializing the JSON. The payload is converted from base64url to standard base64
 * before decoding. A missing required member is reported as an exception naming the missing
 * members. Every failure, including those thrown inside, is logged once and rethrown.
 */
using ObmeLia.Logging;
using ObmeLia.Web.Models;
using Microsoft.IdentityModel.JsonWebTokens;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;

namespace ObmeLia.Web.Services
{
    public class JwtService : IJwtService
    {
        private static ILog logger = LogManager.GetLogger<JwtService>();

        private JsonWebTokenHandler handler;

        public JwtService()
        {
            handler = new JsonWebTokenHandler();
        }

        public T ParseJwtPayload<T>(string jwtString)
        {
            try
            {
                // ReadJsonWebToken only splits and reads the token; no signature, issuer or
                // lifetime check is made here.
                var payload = handler.ReadJsonWebToken(jwtString)
                    .EncodedPayload;
                var settings = new DataContractJsonSerializerSettings
                {
                    UseSimpleDictionaryFormat = true
                };
                // Base64url drops padding: a 10-character payload gets "==" to reach 12, a
                // multiple of 4 that Convert.FromBase64String accepts.
                while (payload.Length % 4 > 0)
                {
                    payload += "=";
                }
                // Base64url uses '-' and '_' where standard base64 uses '+' and '/'.
                using (var ms = new MemoryStream(Convert.FromBase64String(payload.Replace('-', '+').Replace('_', '/'))))
                {
                    var serializer = new DataContractJsonSerializer(typeof(T), settings);
                    try
                    {
                        return (T)serializer.ReadObject(ms);
                    }
                    catch (SerializationException ex)
                    {
                        // Captures the text between "required data member(s) '" and "' was/were
                        // not found" in the serializer message, giving the missing member name or
                        // names.
                        Regex r = new Regex("(?<=required data member.? ')(.*)(?=' (?:was|were) not found)");
                        Match m = r.Match(ex.Message);

                        if (m.Success)
                        {
                            throw new Exception("Missing parameter(s) " + m.Value);
                        }
                        else
                        {
                            throw new Exception("Unknown error serializing request");
                        }
                    }
                }
            } catch(Exception ex)
            {
                // The plain Exceptions thrown above also land here, so they are logged before the
                // bare throw passes them on with their stack trace intact.
                logger.Error("Failed to parse JWT", ex);
                throw;
            }
        }
    }
}
