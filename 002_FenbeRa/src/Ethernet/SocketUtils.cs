/*
 * Returns the first port at or above the seed that no active local UDP listener currently uses.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace FenbeRa.Ethernet;

public static class SocketUtils
{
    public static int GetFreeUDPPort(int seed)
    {
        // For example, with 5000 and 5001 in use, seed 5000 returns 5002.
        while (IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners()
                   .Where((IPEndPoint cp) => cp.Port == seed).Count() >= 1)
        {
            seed++;
        }

        return seed;
    }
}
