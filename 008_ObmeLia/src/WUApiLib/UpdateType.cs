namespace WUApiLib;

using System.Runtime.InteropServices;

/// <summary>
/// Possible update types.
/// </summary>
[TypeIdentifier("b596cc9f-56e5-419e-a622-e01bb457431e", "WUApiLib.UpdateType")]
public enum UpdateType {
    /// <summary>
    /// Starts at one, so a default zero value matches no named member.
    /// </summary>
    utSoftware = 1,
    utDriver = 2,
}
