using System.Security.Principal;

namespace ObmeLia.Utilities
{
    public class WindowsIdentityFactory : IWindowsIdentityFactory
    {
        public IWindowsIdentity GetCurrent()
        {
            return new WindowsIdentityAdapter(WindowsIdentity.GetCurrent());
        }

        /// <summary>
        /// WindowsIdentity duplicates the token, so the caller still owns userToken and must close
        /// it. An invalid token throws.
        /// </summary>
        public IWindowsIdentity FromUserToken(nint userToken)
        {
            return new WindowsIdentityAdapter(new WindowsIdentity(userToken));
        }

        private class WindowsIdentityAdapter : IWindowsIdentity
        {
            private readonly WindowsIdentity _identity;

            public WindowsIdentityAdapter(WindowsIdentity identity)
            {
                _identity = identity;
            }

            /// <summary>
            /// Null when the identity carries no user SID.
            /// </summary>
            public string UserSid => _identity.User?.Value;

            /// <summary>
            /// Null when there is no user SID, or when that SID is not in an account domain.
            /// </summary>
            public string AccountDomainSid => _identity.User?.AccountDomainSid?.Value;

            public bool IsInRole(WindowsBuiltInRole role) => new WindowsPrincipal(_identity).IsInRole(role);
        }
    }
}
