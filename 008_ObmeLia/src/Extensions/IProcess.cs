/*
 * Disposable process contract exposing name, id, owner, native handle and main module file name.
 */
using System;

namespace ObmeLia.Extensions
{
    public interface IProcess : IDisposable
    {
        string ProcessName { get; }

        int Id { get; }

        string ProcessOwner { get; }

        IntPtr Handle { get; }

        string GetMainModuleFileName();
    }
}
