using System.Diagnostics;
using System.IO;
using System.Linq;

namespace FenbeRa.Ethernet
{
    public static class IPMacMapper
    {
        static StreamReader ExecuteCommandLineProcess(string command, string arguments)
        {
            var startInfo = new ProcessStartInfo(command, arguments)
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };

            var process = Process.Start(startInfo);

            if (process != null)
            {
                return process.StandardOutput;
            }
            else
            {
                return null;
            }
        }

        class ARPGetTable
        {
            public string IP;
            public string MAC;
        }

        static System.Collections.Generic.List<ARPGetTable> _arpGetTable;

        /// <summary>
        /// Runs "arp -a" once and caches the result for the lifetime of the process, so entries
        /// added later are never seen.
        /// </summary>
        static void FillArpGetTable()
        {
            if (_arpGetTable != null)
            {
                return;
            }

            var streamReader = ExecuteCommandLineProcess("arp", "-a");

            var lines = new System.Collections.Generic.List<string>();
            while (!streamReader.EndOfStream)
            {
                string line = streamReader.ReadLine().Trim();
                lines.Add(line);
            }

            // Only lines containing the broadcast hardware address ff-ff-ff-ff-ff-ff in either
            // case are kept. The first token becomes IP and the second becomes MAC.
            _arpGetTable = lines
            .Where(line => !string.IsNullOrEmpty(line) && (line.Contains("ff-ff-ff-ff-ff-ff") || line.Contains("FF-FF-FF-FF-FF-FF")))
            .Select(line =>
            {
                var split = line.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                ARPGetTable arpIPMac = new ARPGetTable();
                arpIPMac.IP = split[0].Trim();
                arpIPMac.MAC = split[1].Trim();
                return arpIPMac;
            }).ToList();
        }

        /// <summary>
        /// Finds the asscociated IPv4 address for the specified MAC address using the ARP table
        /// </summary>
        /// <param name="macAddress"></param>
        /// <returns>Associated IPv4 address as string. If no MAC is found, null is returned</returns>
        public static string FindIPFromMacAddress(string macAddress)
        {
            FillArpGetTable();
            // MAC is matched by exact string, including dash format and case. SingleOrDefault
            // throws if more than one entry has that MAC.
            var arpGetEntry = _arpGetTable.SingleOrDefault(n => n.MAC == macAddress);

            if (arpGetEntry == null)
            {
                return null;
            }

            return arpGetEntry.IP;
        }

        /// <summary>
        /// Finds the asscociated MAC address for the specified IPv4 address using the ARP table
        /// </summary>
        /// <param name="ip"></param>
        /// <returns>Associated MAC address as string. If no IPv4 is found, null is returned</returns>  
        public static string FindMacFromIPAddress(string ip)
        {
            FillArpGetTable();
            // SingleOrDefault throws if the same IP appears more than once, for example when it is
            // listed under several interfaces.
            var arpGetEntry = _arpGetTable.SingleOrDefault(n => n.IP == ip);

            if (arpGetEntry == null)
            {
                return null;
            }

            return arpGetEntry.MAC;
        }
    }
}
