/*
 * Splits a packed 64-bit Windows version into four 16-bit fields and formats them as a dotted
 * string or, when a release ID is given, as a display form. ToString and the implicit string
 * conversion both return the dotted form.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Health
{
    [DataContract]
    [KnownType(typeof(string))]
    public class WindowsVersion : IWindowsVersion
    {
        readonly ulong Version_Major;
        readonly ulong Version_Minor;
        readonly ulong Version_Build;
        readonly ulong Version_Revision;
        readonly string Version_ReleaseID;

        public ulong Major { get => Version_Major; }
        public ulong Minor { get => Version_Minor; }
        public ulong Build { get => Version_Build; }
        public ulong Revision { get => Version_Revision; }
        public string ReleaseId { get => Version_ReleaseID; }

        /// <summary>
        /// Each field takes one 16-bit word, with major in the top word. For example,
        /// 0x000A00004A610001 yields Major 10, Minor 0, Build 19041 (0x4A61) and Revision 1.
        /// </summary>
        public WindowsVersion(ulong version, string releaseId)
        {
            Version_Major = (version & 0xFFFF000000000000) >> 48;
            Version_Minor = (version & 0xFFFF00000000) >> 32;
            Version_Build = (version & 0xFFFF0000) >> 16;
            Version_Revision = (version & 0xFFFF);
            Version_ReleaseID = releaseId;
        }

        public string API()
        {
            return string.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision);
        }

        public string HumanReadable()
        {
            // With release ID 2004, that example reads 10.0 2004 (19041.1). With a null or empty
            // release ID, it falls back to 10.0.19041.1.
            if (string.IsNullOrEmpty(ReleaseId))
                return API();
            else
                return string.Format("{0}.{1} {2} ({3}.{4})", Major, Minor, ReleaseId, Build, Revision);
        }

        public override string ToString()
        {
            return API();
        }

        public static implicit operator string(WindowsVersion v) => v.API();
    }
}
