using System;

namespace ObmeLia.Communication.NamedPipes
{
    /// <summary>
    /// The level of trust a client requires of the process at the other end of its named pipe.
    /// </summary>
    public abstract class PipeServerRequirement
    {
        /// <summary>
        /// Adds no check of its own on the server.
        /// </summary>
        public static readonly PipeServerRequirement SignatureOnly = new SignatureOnlyRequirement();

        /// <summary>
        /// Refuses every connection, for endpoints that are listen-only.
        /// </summary>
        public static readonly PipeServerRequirement ListenOnly = new ListenOnlyRequirement();

        /// <summary>
        /// The server must be the privileged service (see <see cref="PipeServerIdentityValidator" />).
        /// </summary>
        public static PipeServerRequirement PrivilegedService(IPipeServerIdentityValidator validator)
            => new PrivilegedServiceRequirement(validator);

        /// <summary>
        /// Validates the server at the other end of <paramref name="pipeHandle" />.
        /// </summary>
        /// <exception cref="UnauthorizedAccessException">The server isn't what this requirement demands.</exception>
        public abstract void Validate(IntPtr pipeHandle, int serverProcessId, string pipeDisplayName);

        /// <summary>
        /// The private constructor means only the nested classes can derive. The set of
        /// requirements is closed to the three static choices.
        /// </summary>
        private PipeServerRequirement()
        {
        }

        private sealed class PrivilegedServiceRequirement : PipeServerRequirement
        {
            private readonly IPipeServerIdentityValidator _validator;

            public PrivilegedServiceRequirement(IPipeServerIdentityValidator validator)
            {
                _validator = validator ?? throw new ArgumentNullException(nameof(validator));
            }

            /// <summary>
            /// Any UnauthorizedAccessException from the validator propagates unchanged to the
            /// caller.
            /// </summary>
            public override void Validate(IntPtr pipeHandle, int serverProcessId, string pipeDisplayName)
                => _validator.ValidatePrivilegedServer(pipeHandle, serverProcessId, pipeDisplayName);

            public override string ToString() => "privileged service";
        }

        private sealed class SignatureOnlyRequirement : PipeServerRequirement
        {
            /// <summary>
            /// Intentionally empty: any server process is accepted at this level.
            /// </summary>
            public override void Validate(IntPtr pipeHandle, int serverProcessId, string pipeDisplayName)
            {
            }

            public override string ToString() => "signature only";
        }

        private sealed class ListenOnlyRequirement : PipeServerRequirement
        {
            /// <summary>
            /// Throws whatever the server's identity is, so no connection through this requirement
            /// can succeed.
            /// </summary>
            public override void Validate(IntPtr pipeHandle, int serverProcessId, string pipeDisplayName)
                => throw new UnauthorizedAccessException($"Connecting to {pipeDisplayName} not allowed: endpoint is listen-only");

            public override string ToString() => "listen only";
        }
    }
}
