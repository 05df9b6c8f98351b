using System;
using System.Runtime.InteropServices;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Forwards each IMarshalWrapper member to Marshal.
    /// </summary>
    public class MarshalWrapper : IMarshalWrapper
    {
        /// <summary>
        /// The memory is not zeroed and must be released with FreeHGlobal.
        /// </summary>
        public IntPtr AllocHGlobal(int cb) => Marshal.AllocHGlobal(cb);

        public void FreeHGlobal(IntPtr ptr) => Marshal.FreeHGlobal(ptr);

        /// <summary>
        /// Meaningful only right after a P/Invoke call declared with SetLastError = true.
        /// </summary>
        public int GetLastWin32Error() => Marshal.GetLastWin32Error();

        public string PtrToStringAuto(IntPtr ptr) => Marshal.PtrToStringAuto(ptr);

        public void PtrToStructure(IntPtr ptr, object structure) => Marshal.PtrToStructure(ptr, structure);

        public int SizeOf(Type t) => Marshal.SizeOf(t);

        public int ReadInt32(IntPtr ptr) => Marshal.ReadInt32(ptr);
    }
}
