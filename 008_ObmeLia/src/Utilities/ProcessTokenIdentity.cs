namespace ObmeLia.Utilities
{
    using System.Security.Principal;

    /// <summary>
    /// The process token identity.
    /// </summary>
    public class ProcessTokenIdentity : IWindowsIdentity
    {
        /// <summary>
        /// The _user sid.
        /// </summary>
        private readonly string _userSid;

        /// <summary>
        /// The _is administrators enabled.
        /// </summary>
        private readonly bool _isAdministratorsEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessTokenIdentity"/> class.
        /// </summary>
        /// <param name="userSid">
        /// The user sid.
        /// </param>
        /// <param name="isAdministratorsEnabled">
        /// The is administrators enabled.
        /// </param>
        public ProcessTokenIdentity(string userSid, bool isAdministratorsEnabled)
        {
            // The values are fixed at construction and are never refreshed, so they reflect the
            // token state at the time this object was built.
            this._userSid = userSid;
            this._isAdministratorsEnabled = isAdministratorsEnabled;
        }

        /// <summary>
        /// Gets the user sid.
        /// </summary>
        public string UserSid
        {
            get
            {
                return this._userSid;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is administrators enabled.
        /// </summary>
        public bool IsAdministratorsEnabled
        {
            get
            {
                return this._isAdministratorsEnabled;
            }
        }

        /// <summary>
        /// Gets the account domain sid.
        /// </summary>
        public string AccountDomainSid
        {
            get
            {
                // No domain SID is tracked here; this property always returns null.
                return null;
            }
        }

        /// <summary>
        /// The is in role.
        /// </summary>
        /// <param name="role">
        /// The role.
        /// </param>
        /// <returns>
        /// A <see cref="bool"/>.
        /// </returns>
        public bool IsInRole(WindowsBuiltInRole role)
        {
            // Only the Administrator role is answered, from the stored flag; every other role,
            // including User, returns false.
            if (role == WindowsBuiltInRole.Administrator)
            {
                // This reports the stored administrators-enabled flag, not a live token membership
                // check.
                return this._isAdministratorsEnabled;
            }

            return false;
        }
    }

}
