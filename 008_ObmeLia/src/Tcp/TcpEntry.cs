/*
 * Parses one whitespace-separated row of the Linux /proc/net/tcp table into a row number, IPv4
 * local and remote endpoints, a connection state and a socket inode. Fields are picked by fixed
 * positions. Address and port pairs are decoded from hex. The hex state number is translated to
 * .NET's TcpState through a lookup table. Rows with too few fields, an endpoint without exactly
 * one colon, or an unknown state raise ArgumentException. Unparsable numbers fail inside the Parse
 * calls.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace ObmeLia.Tcp
{
    public class TcpEntry
    {
        /// <summary>
        /// Zero-based positions after splitting on spaces and dropping empty entries; Max is the
        /// highest index read.
        /// </summary>
        private static class RowIndices
        {
            public const int RowId = 0;
            public const int LocalAddressAndPort = 1;
            public const int RemoteAddressAndPort = 2;
            public const int State = 3;
            public const int Inode = 9;
            public const int Max = Inode;
        }
        /// <summary>
        /// Linux kernel TCP state numbers as they appear, in hex, in the row's state column.
        /// </summary>
        private enum TcpStateLibc : int
        {
            TCP_ESTABLISHED = 1,
            TCP_SYN_SENT = 2,
            TCP_SYN_RECV = 3,
            TCP_FIN_WAIT1 = 4,
            TCP_FIN_WAIT2 = 5,
            TCP_TIME_WAIT = 6,
            TCP_CLOSE = 7,
            TCP_CLOSE_WAIT = 8,
            TCP_LAST_ACK = 9,
            TCP_LISTEN = 10,
            TCP_CLOSING = 11,
            TCP_NEW_SYN_RECV = 12
        }

        /// <summary>
        /// TCP_NEW_SYN_RECV is reported as TcpState.Unknown.
        /// </summary>
        private readonly Dictionary<int, TcpState> TcpStateMapping = new()
        {
                [(int)TcpStateLibc.TCP_ESTABLISHED] = TcpState.Established,
                [(int)TcpStateLibc.TCP_SYN_SENT] = TcpState.SynSent,
                [(int)TcpStateLibc.TCP_SYN_RECV] = TcpState.SynReceived,
                [(int)TcpStateLibc.TCP_FIN_WAIT1] = TcpState.FinWait1,
                [(int)TcpStateLibc.TCP_FIN_WAIT2] = TcpState.FinWait2,
                [(int)TcpStateLibc.TCP_TIME_WAIT] = TcpState.TimeWait,
                [(int)TcpStateLibc.TCP_CLOSE] = TcpState.Closed,
                [(int)TcpStateLibc.TCP_CLOSE_WAIT] = TcpState.CloseWait,
                [(int)TcpStateLibc.TCP_LAST_ACK] = TcpState.LastAck,
                [(int)TcpStateLibc.TCP_LISTEN] = TcpState.Listen,
                [(int)TcpStateLibc.TCP_CLOSING] = TcpState.Closing,
                [(int)TcpStateLibc.TCP_NEW_SYN_RECV] = TcpState.Unknown
            };

            public TcpEntry(string tcpRow)
            {
                var fields = tcpRow.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Rows with fewer than nine fields are rejected.
                if (fields.Length < RowIndices.Max)
                {
                    throw new ArgumentException($"Invalid TCP row: {tcpRow}");
                }

                // The first field looks like "0:", so the colon is trimmed before parsing it as
                // decimal.
                RowId = int.Parse(fields[RowIndices.RowId].Trim(':'));

                var localEndpointFields = fields[RowIndices.LocalAddressAndPort].Split(':');
                if (localEndpointFields.Length != 2)
                {
                    throw new ArgumentException($"Unable to read TCP local address: {tcpRow}");
                }

                var localAddress = new IPAddress(long.Parse(localEndpointFields[0], System.Globalization.NumberStyles.HexNumber));
                var localPort = int.Parse(localEndpointFields[1], System.Globalization.NumberStyles.HexNumber);

                LocalEndpoint = new IPEndPoint(localAddress, localPort);

                var remoteEndpointFields = fields[RowIndices.RemoteAddressAndPort].Split(':');
                if (remoteEndpointFields.Length != 2)
                {
                    throw new ArgumentException($"Unable to read TCP remote address: {tcpRow}");
                }

                var remoteAddress = new IPAddress(long.Parse(remoteEndpointFields[0], System.Globalization.NumberStyles.HexNumber));
                var remotePort = int.Parse(remoteEndpointFields[1], System.Globalization.NumberStyles.HexNumber);

                RemoteEndpoint = new IPEndPoint(remoteAddress, remotePort);


                // The state is hex, so "0A" is 10, which maps to Listen.
                var state = int.Parse(fields[RowIndices.State], System.Globalization.NumberStyles.HexNumber);
                if (TcpStateMapping.TryGetValue(state, out TcpState tcpState))
                {
                    State = tcpState;
                }
                else
                {
                    throw new ArgumentException($"Unable to read TCP state: state out of range: {tcpRow}");
                }
                // Unlike the other numeric fields, the inode is parsed as decimal.
                Inode = ulong.Parse(fields[RowIndices.Inode]);
            }

            public int RowId { get; }
            public IPEndPoint LocalEndpoint { get; }
            public IPEndPoint RemoteEndpoint { get; }
            public TcpState State { get; }
            public ulong Inode { get; }
        }
} 
