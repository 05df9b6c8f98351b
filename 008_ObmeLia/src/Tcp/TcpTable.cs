/*
 * Builds the IPv4 TCP socket table by reading /proc/net/tcp through a filesystem service, using a
 * default one if none is given. It skips the header line and parses every remaining line into a
 * TcpEntry, so any row that TcpEntry rejects makes this constructor throw.
 */
using ObmeLia.Utilities.Services;

namespace ObmeLia.Tcp
{
    public class TcpTable
    {
        private const string TCP_IP4_FILE = "/proc/net/tcp";

        public TcpTable(IFilesystemService filesystemService = null)
        {
            filesystemService ??= new FilesystemService();
            var tcpFileLines = filesystemService.ReadAllLines(TCP_IP4_FILE).Skip(1).ToArray();

            Entries = new List<TcpEntry>(tcpFileLines.Length);
            foreach (var line in tcpFileLines)
            {
                Entries.Add(new TcpEntry(line));
            }
        }

        public List<TcpEntry> Entries { get; }
    }
}
