/*
 * Wraps a PipeStream so callers can read UTF-8 text, write raw bytes, wait for the pipe to drain
 * and get the OS handle. It also carries a connecting user SID that callers set themselves. After
 * Dispose, Pipe is null, so every other method throws NullReferenceException.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

namespace ObmeLia.Communication.NamedPipes;

public class NamedPipeConnection : INamedPipeConnection, IDisposable
{
    private PipeStream _pipe;
    private bool disposedValue;
    private string _connectingUserSid = "";

    public NamedPipeConnection(PipeStream pipe)
    {
        Pipe = pipe;
    }

    public async Task<string> ReadAsync(int numBytes)
    {
        var buffer = new byte[numBytes];
        // One read may return fewer than numBytes. Only that many bytes are decoded, and a read of
        // zero yields an empty string.
        var bytes = await Pipe.ReadAsync(buffer, 0, numBytes);
        return Encoding.UTF8.GetString(buffer, 0, bytes);
    }

    public async Task WriteAsync(byte[] buffer)
    {
        await Pipe.WriteAsync(buffer, 0, buffer.Length);
    }

    public void WaitForPipeDrain()
    {
        Pipe.WaitForPipeDrain();
    }

    public IntPtr GetRawHandle()
    {
        // The SafePipeHandle still owns this handle, which is valid only until Dispose.
        return Pipe.SafePipeHandle.DangerousGetHandle();
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                Pipe.Dispose();
            }

            // Runs on both dispose paths, and disposedValue makes repeat calls do nothing.
            Pipe = null;
            disposedValue = true;
        }
    }

    public PipeStream Pipe { get => _pipe; private set => _pipe = value; }

    public string ConnectingUserSid { get => _connectingUserSid; set => _connectingUserSid = value; }
}
