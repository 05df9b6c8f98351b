/*
 * Stores and retrieves per-account logout hosts through IConfigurationService, keyed by akey and
 * ukey. Only the hostname is persisted: retrieval rebuilds an https URI from it, and each
 * SessionLogoutData, whether stored or rebuilt, is passed to CommandParser.AssertCommandValid. The
 * bulk operations walk the Customers and Users subkeys to find every registered pair.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using ObmeLia.Command;
using ObmeLia.DesktopSessions;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services
{
    public class SessionLogoutStorageService : ISessionLogoutStorageService
    {
        private readonly IConfigurationService ConfigurationService;

        public SessionLogoutStorageService(IConfigurationService configurationService)
        {
            this.ConfigurationService = configurationService;
        }
        public void StoreLogoutParameters(SessionLogoutData data)
        {
            CommandParser.AssertCommandValid(data);
            this.ConfigurationService.SetSessionLogoutHostname(data);
        }

        public SessionLogoutData RetrieveLogoutParameters(string akey, string ukey)
        {
            var encoded = ConfigurationService.GetSessionLogoutHostname(akey, ukey);
            if (string.IsNullOrEmpty(encoded))
            {
                // No stored host means nothing is registered for that pair, which is reported as
                // null.
                return null;
            }
            var serviceUri = new UriBuilder
            {
                Scheme = "https",
                Host = encoded
            };
            var data = new SessionLogoutData(akey, ukey, serviceUri.Uri);
            CommandParser.AssertCommandValid(data);
            return data;
        }

        public List<SessionLogoutData> RetrieveAllLogoutParameters()
        {
            var result = new List<SessionLogoutData>();
            foreach (var keyPair in EnumerateLogoutKeys())
            {
                var data = RetrieveLogoutParameters(keyPair.Akey, keyPair.Ukey);
                // Pairs without a stored host are left out of the list.
                if (data != null) result.Add(data);
            }
            return result;
        }

        public void ClearAllLogoutParameters()
        {
            foreach (var keyPair in EnumerateLogoutKeys())
            {
                ConfigurationService.DeleteSessionLogoutHostname(keyPair.Akey, keyPair.Ukey);
            }
        }

        internal struct LogoutAkeyUkey { public string Akey; public string Ukey; }
        /// <summary>
        /// Keys are gathered two levels deep: each subkey of Customers is an akey, and each subkey
        /// of that akey's Users key is a ukey.
        /// </summary>
        internal List<LogoutAkeyUkey> EnumerateLogoutKeys()
        {
            var keys = new List<LogoutAkeyUkey>();
            try
            {
                var customersKey = @"SOFTWARE\LanteLor\Customers";
                foreach (var akey in ConfigurationService.GetSubkeyNamesOfSessionLogoutKeys(customersKey))
                {
                    var userskey = $@"SOFTWARE\LanteLor\Customers\{akey}\Users";
                    foreach (var ukey in ConfigurationService.GetSubkeyNamesOfSessionLogoutKeys(userskey))
                    {
                        var aukey = new LogoutAkeyUkey { Akey = akey, Ukey = ukey };
                        keys.Add(aukey);
                    }
                }
            }
            catch (ArgumentException)
            {
                //no user or app keys have been registered
            }
            // An ArgumentException from either lookup stops the walk, and the pairs found before
            // it are still returned. With nothing registered, the list is empty.
            return keys;
        }
    }
}
