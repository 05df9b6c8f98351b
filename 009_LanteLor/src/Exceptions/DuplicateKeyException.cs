/*
 * Exception with no message, for signalling a duplicate key.
 */
using System;

namespace LanteLor.Exceptions
{
    public class DuplicateKeyException : Exception
    {
        public DuplicateKeyException() : base()
        {
        }
    }
}
