/*
 * Exception with a fixed message saying Windows Hello is unsupported on this device.
 */
using System;

namespace ObmeLia.Exceptions
{
    public class WindowsHelloUnsupportedException : Exception
    {
        public WindowsHelloUnsupportedException() : base("Windows Hello is not supported on this device.")
        {
        }
    }
}
