using ObmeLia.DesktopSessions;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Defines the contract for storing and retrieving logout parameters for desktop sessions.
    /// </summary>
    public interface ISessionLogoutStorageService
    {
        /// <summary>
        /// Stores the logout parameters for a desktop session to the session logout file
        /// </summary>
        void StoreLogoutParameters(SessionLogoutData data);

        /// <summary>
        /// Retrieves the logout parameters for a desktop session from the session logout file which
        /// matches the provided akey and ukey.
        ///
        /// Triggers session logout if a session logout will be forced after the default session total valid timeout time has
        /// been reached for this desktop session.
        /// </summary>
        SessionLogoutData RetrieveLogoutParameters(string akey, string ukey);

        /// <summary>
        /// Retrieves all logout parameters for all desktop sessions and triggers session logout if
        /// needed.
        /// </summary>
        List<SessionLogoutData> RetrieveAllLogoutParameters();

        /// <summary>
        /// Clears all logout parameters from the session logout file.
        /// </summary>
        void ClearAllLogoutParameters();
    }
}
