using System;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Service for checking given credentials
    /// </summary>
    public class PasswordService : IPasswordService
    {

        // Register as the source for the activity log.
        static readonly ILog _logger = LogManager
            .GetLogger<PasswordService>();

        private readonly IUserService _userService;
        private readonly IWin32Wrapper _win32Wrapper;
        private readonly IMarshalWrapper _marshalWrapper;

        public PasswordService(IUserService userService, IWin32Wrapper win32Wrapper, IMarshalWrapper marshalWrapper)
        {
            _userService = userService;
            _win32Wrapper = win32Wrapper;
            _marshalWrapper = marshalWrapper;
        }

        /// <summary>
        /// Cache of the last real-time check, keyed by the password age reported at that time; null
        /// until a local-account check has run.
        /// </summary>
        private int? _lastPasswordAge;
        private bool _lastPasswordCheckResult;
        /// <inheritdoc />
        public bool IsPasswordSet(out bool usedRealTimeCheck)
        {
            usedRealTimeCheck = false;
            if (_userService.IsDomainUser() && _userService.GetAccountMinPasswordLength() > 0)
            {
                // A domain account with a minimum password length always has a password
                return true;
            }

            var currentPasswordAge = GetLocalAccountPasswordAge();

            // Age keeps growing while the password is unchanged, for example 3600 seconds then
            // 3700; a smaller or equal age means it was reset, so the check runs again. A null
            // current age compares false and forces a real-time check.
            if (_lastPasswordAge.HasValue && currentPasswordAge > _lastPasswordAge)
            {
                // the password has not been changed since the last check. use the cached result
                return _lastPasswordCheckResult;
            }

            _lastPasswordAge = currentPasswordAge;
            _logger.Debug("Using real-time password check"); 
            usedRealTimeCheck = true;
            // Logging on with no password failing is stored as the result; this is the
            // expensive path the cache avoids.
            _lastPasswordCheckResult = !_userService.LogonUserWithNoPassword();
            return _lastPasswordCheckResult;
        }

        /// <inheritdoc />
        public bool IsPasswordSet()
        {
            return this.IsPasswordSet(out var _);
        }

        private int? GetLocalAccountPasswordAge()
        {
            // Domain accounts are not queried through NetUserGetInfo, so a domain user without a
            // minimum length always takes the real-time path.
            if (_userService.IsDomainUser())
            {
                return null;
            }

            int? lastPasswordAge;

            try
            {
                using (var userInfoWrapper = new Win32NetUserInfoWrapper(_win32Wrapper, _marshalWrapper))
                {
                    var userInfo = userInfoWrapper.NetUserGetInfo(null, System.Environment.UserName);
                    lastPasswordAge = userInfo.password_age;
                }
            }
            catch (Exception ex)
            {
                // Any failure yields a null age, which disables use of the cache for this call.
                _logger.Error($"Exception thrown when determining password age", ex);
                lastPasswordAge = null;
            }

            return lastPasswordAge;
        }
    }
}
