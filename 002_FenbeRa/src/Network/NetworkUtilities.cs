using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace FenbeRa.Network
{
    public static class NetworkUtilities
    {
        /// <summary>
        /// The IPv4 addresses of this machine's network interfaces that are up, loopback left out:
        /// the addresses a socket may bind to for talking to remote devices.
        /// </summary>
        public static List<IPAddress> GetHostAddresses()
        {
            var addresses = new List<IPAddress>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation unicast in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                        addresses.Add(unicast.Address);
                }
            }
            return addresses;
        }
    }
}
