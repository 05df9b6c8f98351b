/*
 * Defines approve and deny answers, each carrying its lowercase text in a Description attribute.
 */
#region

using System.ComponentModel;
using JetBrains.Annotations;

#endregion

namespace ObmeLia.DesktopAuthenticator.Models
{
    [PublicAPI]
    public enum MfaResponse
    {
        [Description("approve")]
        Approve,
        [Description("deny")]
        Deny
    }
}
