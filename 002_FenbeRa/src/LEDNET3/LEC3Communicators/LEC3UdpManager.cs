/*
 * Gives each device serial one UDP port for the life of the process. Ports are handed out upward
 * from 9765, skipping any that already have an active listener on this machine; if 9765 is busy,
 * the first serial gets 9766. The shared static map is read and written under a lock.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace FenbeRa.LEDNET3.LEC3Communicators;

public class LEC3UdpManager
{
	public static Dictionary<int, int> ExistingUDPPorts = new Dictionary<int, int>();

	public static int nextUDPPortToUse = 9765;

	public static int GetPortForDevice(int serial)
	{
		lock (ExistingUDPPorts)
		{
			if (ExistingUDPPorts.ContainsKey(serial))
			{
				return ExistingUDPPorts[serial];
			}
			while (IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().Where((IPEndPoint endpoint) => endpoint.Port == nextUDPPortToUse)
				.Count() > 0)
			{
				nextUDPPortToUse++;
			}
			ExistingUDPPorts.Add(serial, nextUDPPortToUse);
			nextUDPPortToUse++;
			return ExistingUDPPorts[serial];
		}
	}
}
