/*
 * Lists the result codes an installation result reports; members take implicit values from zero in
 * declared order.
 */
namespace WUApiLib;

using System.Runtime.InteropServices;

/// <summary>
/// Possible operational result codes.
/// </summary>
[TypeIdentifier("b596cc9f-56e5-419e-a622-e01bb457431e", "WUApiLib.OperationResultCode")]
public enum OperationResultCode {
    /// <summary>
    /// Value 0, also the enum's default.
    /// </summary>
    orcNotStarted,
    orcInProgress,
    orcSucceeded,
    orcSucceededWithErrors,
    orcFailed,
    orcAborted,
}
