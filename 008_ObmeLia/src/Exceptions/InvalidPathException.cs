/*
 * Marker exception with no way to attach a message or inner exception.
 */
using System;

namespace ObmeLia.Exceptions;

public class InvalidPathException : Exception
{
    public InvalidPathException() { }
}
