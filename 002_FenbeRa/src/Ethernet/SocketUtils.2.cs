/*
 * Finds a UDP port with no active listener by probing upward from seed.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net.NetworkInformation;

namespace FenbeRa.Ethernet;

public static class SocketUtils
{
    public static int GetFreeUDPPort(int seed)
    {
        var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
        
        // If seed is 5000 and ports 5000 and 5001 are busy, this returns 5002.
        while (ipGlobalProperties.GetActiveUdpListeners().Where(ipEndPoint => ipEndPoint.Port == seed).Count() >= 1)
        {
            seed++;
        }

        return seed;
    }
}
