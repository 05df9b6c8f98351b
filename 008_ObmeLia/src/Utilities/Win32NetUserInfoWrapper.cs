using System;
using System.ComponentModel;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Reads a user's USER_INFO_1 through NetUserGetInfo and frees the native buffer on Dispose.
    /// </summary>
    public sealed class Win32NetUserInfoWrapper : IDisposable
    {
        private const int UserInfoLevel = 1;

        private readonly IWin32Wrapper _win32Wrapper;
        private readonly IMarshalWrapper _marshalWrapper;
        private IntPtr _buffer = IntPtr.Zero;

        public Win32NetUserInfoWrapper(IWin32Wrapper win32Wrapper, IMarshalWrapper marshalWrapper)
        {
            _win32Wrapper = win32Wrapper;
            _marshalWrapper = marshalWrapper;
        }

        /// <summary>
        /// A null server means the local computer. Throws Win32Exception with the NetAPI status on
        /// failure.
        /// </summary>
        public USER_INFO_1 NetUserGetInfo(string server, string userName)
        {
            FreeBuffer();
            var status = _win32Wrapper.NetUserGetInfo(server, userName, UserInfoLevel, out _buffer);
            if (status != 0)
            {
                throw new Win32Exception((int)status);
            }

            object userInfo = new USER_INFO_1();
            _marshalWrapper.PtrToStructure(_buffer, userInfo);
            return (USER_INFO_1)userInfo;
        }

        public void Dispose()
        {
            FreeBuffer();
        }

        private void FreeBuffer()
        {
            if (_buffer != IntPtr.Zero)
            {
                _win32Wrapper.NetApiBufferFree(_buffer);
                _buffer = IntPtr.Zero;
            }
        }
    }
}
