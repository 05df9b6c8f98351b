using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ObmeLia.Logging;
using ObmeLia.SingleInstance;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one copy of the application per user. The first copy holds the instance mutex and
    /// listens on a named pipe; a later start sends its command line there and exits, and the first
    /// copy hands those arguments to <see cref="ISingleInstanceApp.SignalExternalCommandLineArgs"/>
    /// on its UI thread.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static readonly ILog logger = LogManager.GetLogger("SingleInstance");

        /// <summary>
        /// The second copy waits at most 3 seconds for the first copy's pipe. On timeout, Connect
        /// throws, the error is logged, and the arguments are lost.
        /// </summary>
        private const int ConnectTimeoutMilliseconds = 3000;

        private static SingleInstanceApplication _instance;
        private static CancellationTokenSource _listening;

        /// <summary>
        /// Returns true in the copy that owns the mutex and now listens. Returns false after this
        /// process has sent its command line to that copy.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            _instance = new SingleInstanceApplication(uniqueName);
            // One pipe per user, like the mutex.
            string pipeName = uniqueName + Environment.UserName;

            if (_instance.IsFirstInstance)
            {
                _listening = new CancellationTokenSource();
                // The listener is not awaited. It runs until Cleanup cancels the token, and its
                // own loop catches every other error.
                _ = ListenForArgumentsAsync(pipeName, _listening.Token);
                return true;
            }

            // GetCommandLineArgs puts the program's own path first, so the receiver gets it as its
            // first argument.
            SendArgumentsToFirstInstance(pipeName, Environment.GetCommandLineArgs());
            return false;
        }

        public static void Cleanup()
        {
            // Cancelling makes the pending WaitForConnectionAsync throw
            // OperationCanceledException, which ends the listener.
            _listening?.Cancel();
            _instance?.Dispose();
        }

        private static async Task ListenForArgumentsAsync(string pipeName, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var arguments = new List<string>();
                    // Only one server instance is allowed, so one sender is read at a time. A new
                    // server is created for the next connection after this one is disposed.
                    using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        await server.WaitForConnectionAsync(token);
                        using (var reader = new StreamReader(server))
                        {
                            string line;
                            // Each line is one argument, read until the sender closes the pipe. An
                            // argument that contains a newline arrives split into several.
                            while ((line = await reader.ReadLineAsync(token)) != null)
                            {
                                arguments.Add(line);
                            }
                        }
                    }

                    // The arguments are handed over on the UI thread. If there is no current
                    // Application, they are dropped.
                    Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                        ((TApplication)Application.Current).SignalExternalCommandLineArgs(arguments)));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged, and the loop listens again.
                    logger.Error("Failed to receive the arguments of another instance", ex);
                }
            }
        }

        private static void SendArgumentsToFirstInstance(string pipeName, IList<string> arguments)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(ConnectTimeoutMilliseconds);
                    // Disposing the writer flushes it and closes the pipe. That close ends the
                    // reader loop on the receiving side.
                    using (var writer = new StreamWriter(client))
                    {
                        foreach (var argument in arguments)
                        {
                            writer.WriteLine(argument);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Failed to send the arguments to the running instance", ex);
            }
        }
    }
}
