/*
 * Declares a COM firewall policy interface with two members: the active profile types, and an
 * indexer that gets or sets whether the firewall is on for one profile. DispId attributes bind
 * each member to its dispatch ID.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_PROFILE_TYPE2_")]
    public enum NET_FW_PROFILE_TYPE2_
    {
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4,
        /// <summary>
        /// int.MaxValue sets every non-sign bit, so ALL covers the domain, private and public bits
        /// together.
        /// </summary>
        NET_FW_PROFILE2_ALL = int.MaxValue,
    }

    [ComImport()]
    [TypeIdentifier]
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    public interface INetFwPolicy2
    {
        [DispId(1)]
        int CurrentProfileTypes { [MethodImpl(MethodImplOptions.InternalCall), DispId(1), SpecialName] get; }

        [DispId(2)]
        [IndexerName("FirewallEnabled")]
        [SpecialName]
        bool this[[In] NET_FW_PROFILE_TYPE2_ profileType] { [MethodImpl(MethodImplOptions.InternalCall), DispId(2), SpecialName] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(2), SpecialName] [param: In] set; }
    }
}
