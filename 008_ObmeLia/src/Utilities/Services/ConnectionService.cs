/*
 * Finds the local process that owns a TCP socket. Each lookup builds a fresh TcpTable through the
 * filesystem service and scans its entries for a port and state match. It maps the socket inode of
 * the first match to a process id with the process service, then wraps that process in a
 * ProcessAdapter. Any failure along the way is logged or swallowed, and the caller gets null
 * instead of an exception.
 */
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Tcp;
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.ConstrainedExecution;

namespace ObmeLia.Utilities.Services
{
    public class ConnectionService : IConnectionService
    {
        private static readonly ILog logger = ObmeLia.Logging.LogManager.GetLogger<ConnectionService>();
        private readonly IProcessService processService;
        private readonly IFilesystemService filesystemService;

        /// <summary>
        /// When no filesystem service is given, a new FilesystemService is created.
        /// </summary>
        public ConnectionService(IProcessService processService, IFilesystemService filesystemService = null)
        {
            this.processService = processService;
            this.filesystemService = filesystemService ?? new FilesystemService();
        }

        public IProcess GetProcessWithOpenConnection(int sourcePort, int destPort)
        {
            try
            {
                // The table is rebuilt on every call, so results reflect connections at the moment
                // of the query.
                TcpTable tcpTable = new TcpTable(filesystemService);
                foreach (var entry in tcpTable.Entries)
                {
                    // An entry matches only if both the local and remote ports agree and the
                    // connection is Established. For example, a call with (5000, 443) skips a
                    // listening socket on 5000.
                    if (entry.LocalEndpoint.Port != sourcePort
                        || entry.RemoteEndpoint.Port != destPort
                        || entry.State != TcpState.Established)
                        continue; // not the connection we're looking for

                    int? processId = processService.GetProcessIdFromSocketInode(entry.Inode);

                    // The method returns at the first matching entry even if its inode yields no
                    // process id. In that case the result is null, and later entries are not
                    // examined.
                    return GetProcessById(processId);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Got exception while obtaining established connection information", ex);
            }

            return null;
        }

        public IProcess GetProcessFromListeningPort(int listeningPort)
        {
            try
            {
                TcpTable tcpTable = new TcpTable(filesystemService);

                foreach (var entry in tcpTable.Entries)
                {
                    // Only the local port is compared, and only sockets in the Listen state are
                    // accepted.
                    if (entry.LocalEndpoint.Port != listeningPort || entry.State != TcpState.Listen)
                        continue; // not the connection we're looking for

                    int? processId = processService.GetProcessIdFromSocketInode(entry.Inode);

                    return GetProcessById(processId);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Got exception while obtaining listener connection information", ex);
            }

            return null;
        }

        /// <summary>
        /// Returns null for a null id, and also when Process.GetProcessById throws, for example
        /// because the process has exited since the inode lookup.
        /// </summary>
        private IProcess GetProcessById(int? processId)
        {
            if (processId is not null)
            {
                try
                {
                    return new ProcessAdapter(Process.GetProcessById((int)processId));
                }
                catch
                {
                }
            }

            return null;
        }
    }
}
