/*
 * Reports the network as available when any adapter other than loopback or tunnel is up and its IP
 * statistics show both bytes sent and bytes received above zero; interfaces are checked in order
 * and the scan stops at the first match.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace ObmeLia.Utilities
{
    public class NetworkInterfaceAdapter : INetworkAvailabilityInterface
    {
        public bool GetIsNetworkAvailable()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(i =>
            {
                switch (i.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Loopback:
                    case NetworkInterfaceType.Tunnel:
                        {
                            return false;
                        }
                }

                if (i.OperationalStatus != OperationalStatus.Up)
                {
                    return false;
                }

                return this.NetworkIsActive(i);
            });
        }

        private bool NetworkIsActive(NetworkInterface networkInterface)
        {
            IPInterfaceStatistics networkStatistics = networkInterface.GetIPStatistics();

            // An interface that has sent nothing counts as inactive even if it has received data.
            if (networkStatistics.BytesSent > 0)
            {
                return networkStatistics.BytesReceived > 0;
            }

            return false;

        }

    }
}
