/*
 * Native constants and records for querying and starting processes: the limited query access
 * right, the basic information query class, and records for a created process and its startup
 * options.
 */
namespace ObmeLia.Utilities
{
    public static class ProcessAccessRights
    {
        /// <summary>
        /// Same value as ProcessAccessFlags.QueryLimitedInformation, held as a plain constant.
        /// </summary>
        public const uint
            PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
    }

    public static class ProcessInformationClass
    {
        public const int ProcessBasicInformation = 0;
    }

    public struct PROCESS_INFORMATION
    {
        public nint hProcess;
        public nint hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }

    public struct STARTUPINFO
    {
        /// <summary>
        /// Must hold the record's size in bytes before the record is passed to a process creation
        /// call.
        /// </summary>
        public int cb;
        public string lpReserved;
        public string lpDesktop;
        public string lpTitle;
        public uint dwX;
        public uint dwY;
        public uint dwXSize;
        public uint dwYSize;
        public uint dwXCountChars;
        public uint dwYCountChars;
        public uint dwFillAttribute;
        public uint dwFlags;
        public short wShowWindow;
        public short cbReserved2;
        public nint lpReserved2;
        public nint hStdInput;
        public nint hStdOutput;
        public nint hStdError;
    }
}
