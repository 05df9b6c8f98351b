using System;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// A wrapper for interop calls into the Marshal object
    /// </summary>
    public interface IMarshalWrapper
    {
        /// <summary>
        /// Every AllocHGlobal needs a matching FreeHGlobal. GetLastWin32Error is only meaningful
        /// right after the failing call.
        /// </summary>
        IntPtr AllocHGlobal(int cb);
        void FreeHGlobal(IntPtr ptr);
        int GetLastWin32Error();
        string PtrToStringAuto(IntPtr ptr);
        void PtrToStructure(IntPtr ptr, object structure);
        int SizeOf(Type t);
        int ReadInt32(IntPtr ptr);
    }
}
