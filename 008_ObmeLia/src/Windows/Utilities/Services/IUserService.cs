namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// The Windows account queries. SIDs are given in their string form.
    /// </summary>
    public partial interface IUserService
    {
        /// <summary>
        /// True when the current user's account belongs to a domain rather than to this computer.
        /// </summary>
        bool IsDomainUser();

        string GetDomainSid(string domainName);

        /// <summary>
        /// The SID of the named computer's own account domain.
        /// </summary>
        string GetAccountSid(string host);

        string GetCurrentUserSid();

        int GetAccountMinPasswordLength();

        /// <summary>
        /// Tries to log the current user on with an empty password. True when the account takes
        /// it, that is, when it has no password set.
        /// </summary>
        bool LogonUserWithNoPassword();

        /// <summary>
        /// The profile folder of the account, or null if it has none on this computer.
        /// </summary>
        string GetProfilePathForUserSid(string userSid);
    }
}
