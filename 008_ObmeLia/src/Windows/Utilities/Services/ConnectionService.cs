using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using ObmeLia.Extensions;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// The Windows connection service: reads the IPv4 TCP table with the owning process of each
    /// connection.
    /// </summary>
    public class ConnectionService : IConnectionService
    {
        private static readonly ILog logger = LogManager.GetLogger<ConnectionService>();

        private const int AfInet = 2;
        private const int TcpTableOwnerPidAll = 5;
        private const uint MibTcpStateListen = 2;
        private const uint MibTcpStateEstablished = 5;

        public IProcess GetProcessWithOpenConnection(int sourcePort, int destPort)
        {
            return FindProcess(row => row.State == MibTcpStateEstablished && row.LocalPort == sourcePort && row.RemotePort == destPort);
        }

        public IProcess GetProcessFromListeningPort(int listeningPort)
        {
            return FindProcess(row => row.State == MibTcpStateListen && row.LocalPort == listeningPort);
        }

        /// <summary>
        /// The owner of the first matching row, or null when none matches, the table cannot be
        /// read, or the process has exited since.
        /// </summary>
        private IProcess FindProcess(Func<TcpRow, bool> matches)
        {
            try
            {
                foreach (var row in ReadTcpTable())
                {
                    if (matches(row))
                    {
                        return new ProcessAdapter(Process.GetProcessById((int)row.OwningPid));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Got exception while obtaining connection information", ex);
            }

            return null;
        }

        private static List<TcpRow> ReadTcpTable()
        {
            // The first call, without a buffer, gives the size; the table can grow in between, so
            // the size is asked again until it fits.
            var size = 0;
            var result = GetExtendedTcpTable(IntPtr.Zero, ref size, false, AfInet, TcpTableOwnerPidAll, 0);
            while (true)
            {
                var buffer = Marshal.AllocHGlobal(size);
                try
                {
                    result = GetExtendedTcpTable(buffer, ref size, false, AfInet, TcpTableOwnerPidAll, 0);
                    if (result == Win32Errors.ERROR_INSUFFICIENT_BUFFER)
                    {
                        continue;
                    }

                    if (result != 0)
                    {
                        throw new System.ComponentModel.Win32Exception((int)result);
                    }

                    // MIB_TCPTABLE_OWNER_PID: a DWORD count, then the rows.
                    var count = Marshal.ReadInt32(buffer);
                    var rowSize = Marshal.SizeOf<MibTcpRowOwnerPid>();
                    var rows = new List<TcpRow>(count);
                    for (var i = 0; i < count; i++)
                    {
                        var row = Marshal.PtrToStructure<MibTcpRowOwnerPid>(buffer + sizeof(int) + i * rowSize);
                        rows.Add(new TcpRow(row.State, ToPort(row.LocalPort), ToPort(row.RemotePort), row.OwningPid));
                    }

                    return rows;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        /// <summary>
        /// Ports are kept in network byte order in the low 16 bits.
        /// </summary>
        private static int ToPort(uint port) => (ushort)IPAddress.NetworkToHostOrder((short)port);

        private readonly record struct TcpRow(uint State, int LocalPort, int RemotePort, uint OwningPid);

        [StructLayout(LayoutKind.Sequential)]
        private struct MibTcpRowOwnerPid
        {
            public uint State;
            public uint LocalAddr;
            public uint LocalPort;
            public uint RemoteAddr;
            public uint RemotePort;
            public uint OwningPid;
        }

        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int pdwSize, bool bOrder, int ulAf, int tableClass, uint reserved);
    }
}
