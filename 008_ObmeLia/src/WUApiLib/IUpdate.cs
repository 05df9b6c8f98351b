namespace WUApiLib;

using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 108
/// <summary>
///  Interface representing an Update (software update).
/// </summary>
[Guid("6A92B07A-D821-4682-B423-5C805022CC4D")]
[ComImport]
[TypeIdentifier]
[DefaultMember("Title")]
public interface IUpdate {
    /// <summary>
    /// Name of the update.
    /// </summary>
    [DispId(0)]
    string Title { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
}
#pragma warning restore 108
