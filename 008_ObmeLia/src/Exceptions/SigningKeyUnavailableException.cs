/*
 * Exception with a fixed message saying the Windows Hello signing key is no longer available.
 */
using System;

namespace ObmeLia.Exceptions
{
    public class SigningKeyUnavailableException : Exception
    {
        public SigningKeyUnavailableException() : base("Windows Hello signing key is no longer available.")
        {
        }
    }
}
