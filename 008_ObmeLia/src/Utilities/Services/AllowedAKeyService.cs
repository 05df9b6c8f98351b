/*
 * Rejects requests whose akey is not in a configured allow list by throwing an
 * HttpListenerException with status 400. ValidateRequest skips OPTIONS requests and turns the
 * route into a command name. It calls ValidateAKeyInAllowList only for commands listed in
 * CommandParser.AKeyAllowListedCommands. That method rebuilds the allow list from configuration on
 * every call through GetAllowedAKeys, which keeps only well-formed entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ObmeLia.Command;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services
{
    public class AllowedAKeyService : IAllowedAKeyService
    {
        private readonly IConfigurationService _configurationService;

        private static readonly ILog logger = LogManager.GetLogger<AllowedAKeyService>();
        
        public AllowedAKeyService(IConfigurationService configurationService)
        {
            _configurationService = configurationService;
        }

        public void ValidateRequest(string routePath, string method, string akey)
        {
            if (method.Equals("OPTIONS", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Leading and trailing slashes are stripped, so "/status/" becomes "status" and
            // matches the plain command names in the list.
            var command = routePath.Trim('/');

            if (CommandParser.AKeyAllowListedCommands.Contains(command))
            {
                ValidateAKeyInAllowList(akey);
            }
        }

        public void ValidateAKeyInAllowList(string akey)
        {
            var allowedAKeys = GetAllowedAKeys();

            // A null list means no usable keys are configured, so every akey passes, including an
            // empty one.
            if (allowedAKeys != null)
            {
                // The comparison ignores case, so a lower-case request key matches the upper-cased
                // configured entry.
                if (string.IsNullOrEmpty(akey) || !allowedAKeys.Any(a => string.Equals(a, akey, StringComparison.OrdinalIgnoreCase)))
                {
                    logger.Warn("Rejecting request due to a disallowed akey");

                    throw new HttpListenerException((int)HttpStatusCode.BadRequest);
                }
            }
        }

        private List<string> GetAllowedAKeys()
        {
            var allAllowedAKeys = _configurationService.GetAllowedAKeys();
            if (allAllowedAKeys == null)
            {
                return null;
            }

            var allowedKeys = new List<string>();

            foreach (var currAKey in allAllowedAKeys)
            {
                // Trimming and upper-casing come before the format check, so " ab12… " with spaces
                // and lower case still passes if it has 20 letters or digits.
                var trimmedKey = currAKey.Trim().ToUpperInvariant();

                if (System.Text.RegularExpressions.Regex.IsMatch(trimmedKey, "^[A-Z0-9]{20}$"))
                {
                    allowedKeys.Add(trimmedKey);
                }
                else
                {
                    logger.Error("Invalid akey in AllowedAKeys config: " + currAKey);
                }
            }

            // If every configured entry is malformed, the result is the same as having no
            // configuration, and checking is switched off.
            if (!allowedKeys.Any())
            {
                return null;
            }

            return allowedKeys;
        }
    }
}
