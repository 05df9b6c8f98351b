/*
 * An exception type that carries only a message and adds no other data.
 */
using System;

namespace LanteLor.Exceptions
{
    public class PortUnavailableException : Exception
    {
        public PortUnavailableException(string message) : base(message)
        {
            
        }
    }
}
