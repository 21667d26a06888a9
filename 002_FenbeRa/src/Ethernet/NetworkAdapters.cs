/*
 * Lists the machine's Ethernet and Wi-Fi adapters that have IPv4 addresses, and reads or changes
 * an adapter's IPv4 address. It changes addresses through a generated script, an elevated external
 * executable, or WMI adapter configuration objects. ChangeIPAddressOfAdapter reads the current
 * addresses with GetIP and does nothing when the first three octets already match. Otherwise it
 * clears any address it added earlier, tries SetDynamicAddress, falls back to SetStaticAddress,
 * and confirms the result with CheckAdapterIP. Two static fields remember the one address
 * SetStaticAddress added, so ClearAddedNetworkAddress can remove it later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace FenbeRa.Ethernet
{
    /// <summary>
    /// All members are static, so the added-address record below is shared by every caller in the
    /// process, not kept per adapter.
    /// </summary>
    public class NetworkAdapters
    {
        /// <summary>
        /// Written together with _currentNetworkAdapterName by SetStaticAddress and emptied
        /// together by ClearAddedNetworkAddress; only one added address is tracked at a time, so a
        /// second static add replaces the record of the first.
        /// </summary>
        private static string _addedNetworkIP = string.Empty;
        private static string _currentNetworkAdapterName = string.Empty;

        /// <summary>
        /// Gets all available networks
        /// </summary>
        /// <returns>Nullable List{NetworkAdapter} object</returns>
        public static List<NetworkAdapter>? GetAvailableNetworks()
        {
            List<NetworkAdapter> adapters = new List<NetworkAdapter>();
            List<IPAddress> ipAddresses = new List<IPAddress>();
            string? name = null;
            string? desc = null;
            // These accumulators are reset only after an adapter is added to the result below, not
            // at the start of each loop iteration.
            Connection status = Connection.disconnected;

            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only these four interface types are considered; loopback, tunnel and all other
                // types are skipped.
                if (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                    n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                    || n.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet ||
                    n.NetworkInterfaceType == NetworkInterfaceType.Ethernet3Megabit
                    )
                {
                    name = n.Name;
                    desc = n.Description;

                    // status starts as disconnected and only changes here, when the interface
                    // reports Up.
                    if (n.OperationalStatus == OperationalStatus.Up)
                    {
                        status = Connection.connected;
                    }

                    IPInterfaceProperties adapterProperties = n.GetIPProperties();

                    foreach (IPAddressInformation addressInfo in adapterProperties.UnicastAddresses)
                    {
                        // Only IPv4 unicast addresses are collected; IPv6 addresses on the same
                        // adapter are ignored.
                        if (addressInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipAddresses.Add(addressInfo.Address);
                        }
                    }
                }

                // An adapter is emitted only when at least one IPv4 address was gathered;
                // ipAddresses is then cleared so the next adapter starts with an empty list.
                if (ipAddresses.Count != 0 && name != null)
                {
                    adapters.Add(new NetworkAdapter(ipAddresses, name, desc, status));
                    ipAddresses.Clear();
                    name = null;
                    desc = null;
                    status = Connection.disconnected;
                }
            }
            // Callers get null rather than an empty list when no adapter qualifies.
            if (adapters.Count != 0)
                return adapters;
            else return null;
        }

        public static List<NetworkAdapter>? GetAvailableValidNetworks()
        {
            // Copies every entry from GetAvailableNetworks into a new list without filtering.
            List<NetworkAdapter> netAdapters = GetAvailableNetworks();
            List<NetworkAdapter> adapters = new List<NetworkAdapter>();
            foreach (NetworkAdapter entry in netAdapters)
            {
                adapters.Add(entry);
            }
            return adapters;
        }

        /// <summary>
        ///     Change ip address of network adapter
        /// </summary>
        /// <param name="nicDescription">Active description of network adapter</param>
        /// <param name="ipAddress">New ip address</param>
        /// <param name="subnetMask">New subnet mask</param>
        /// <returns>True if change ip successfully, false if ip not changed</returns>
        public static bool ChangeIPAddressOfAdapter(string nicDescription, string ipAddress, string subnetMask = "255.255.255.0")
        {
            // GetIP fails when no IP-enabled WMI adapter has exactly this description, and the
            // method then returns false before changing anything.
            if (!GetIP(nicDescription, out var allIpAddresses, out var allSubnets, out var allGateways,
                out var allDnses)) return false;

            bool alreadySet = false;
            if (ipAddress != null)
            {
                string[] contents = ipAddress.Split('.');
                for (int i = 0; i < allIpAddresses.Length; i++)
                {
                    string[] ipContents = allIpAddresses[i].Split('.');

                    if (ipContents.Length == 4 && contents.Length >= 3 && contents[0] == ipContents[0] &&
                        contents[1] == ipContents[1] && contents[2] == ipContents[2])
                    {
                        alreadySet = true;
                        break;
                    }
                }
            }

            if (alreadySet) return true;

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            NetworkInterface? networkInterface = null;

            // Finds the live NetworkInterface whose Description equals nicDescription, the same
            // key that GetIP matched in WMI.
            foreach (NetworkInterface iface in networkInterfaces)
            {
                if (iface.Description != nicDescription) continue;
                {
                    networkInterface = iface;
                    break;
                }
            }
            if (networkInterface == null) return false;

            // Both address and mask must parse as IPv4; a null ipAddress also stops here, because
            // TryParse returns false for null.
            if (!IPAddress.TryParse(ipAddress, out IPAddress? parsedAddress) ||
                parsedAddress.AddressFamily != AddressFamily.InterNetwork ||
                !IPAddress.TryParse(subnetMask, out IPAddress? parsedMask) ||
                parsedMask.AddressFamily != AddressFamily.InterNetwork)
                return false;

            // Remove previously added ip address if any
            ClearAddedNetworkAddress();

            // SetDynamicAddress returns false only when the adapter lists no DHCP server, and only
            // then is SetStaticAddress used. The static path is the only one that records the
            // address for later clearing.
            if (!SetDynamicAddress(ipAddress, subnetMask, networkInterface))
                SetStaticAddress(ipAddress, subnetMask, networkInterface);

            // Success is judged by re-reading the adapter through WMI and matching the first three
            // octets of ipAddress, not the full address.
            return CheckAdapterIP(nicDescription, ipAddress, out var _);
        }

        // http://stackoverflow.com/questions/1174210/c-sharp-ethernet-ip-address-change

        #region iptool

        /// <summary>
        /// Check that given OS is newer than Windows XP
        /// </summary>
        /// <returns>True if OS is newer than Windows XP otherwise false</returns>
        private static bool IsWin7OrOlder()
        {
            // Returns true on NT-family systems whose major version is 6 or higher; any other
            // platform or an earlier version gives false.
            var os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
        }

        /// <summary>
        /// Set dynamic address
        /// </summary>
        /// <param name="ipAddress">Ip address in xxx.xxx.xxx format</param>
        /// <param name="subnetMask">Subnet mask in xxx.xxx.xxx format</param>
        /// <param name="networkInterface">Current network interface</param>
        /// <returns>True if success, false if fails</returns>
        private static bool SetDynamicAddress(string ipAddress, string subnetMask,
            NetworkInterface networkInterface)
        {
            IPInterfaceProperties ipProp = networkInterface.GetIPProperties();

            // Adapters without a DHCP server address are left to the static path; this is the only
            // false this method returns.
            if (ipProp.DhcpServerAddresses.Count == 0) return false;
            // The first IPv4 unicast entry supplies the current address and mask. First() throws
            // when the adapter has no gateway, and fewer than two DNS servers makes the
            // dnsAddresses[1] index below throw.
            UnicastIPAddressInformation? unicastIpAddressInformation =
                ipProp.UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
                    .FirstOrDefault();
            IPAddress? currentAddress = unicastIpAddressInformation.Address;
            IPAddress? currentSubnetMask = unicastIpAddressInformation.IPv4Mask;
            IPAddress defaultGateway = ipProp.GatewayAddresses.First().Address;
            List<IPAddress> dnsAddresses = new List<IPAddress>();

            foreach (IPAddress dns in ipProp.DnsAddresses)
                dnsAddresses.Add(dns);

            // The script text embeds, in this order, the interface name with the current address
            // and mask, the gateway, two DNS servers, then the requested address and mask. These
            // are joined by fragment constants from Strings that differ between the two branches
            // chosen by IsWin7OrOlder.
            string? nicReset = string.Empty;
            if (!IsWin7OrOlder())
                nicReset = Strings.scrAdapterName + networkInterface.Name + Strings.scrSTaticArgs + currentAddress + Strings.scrAdapterSubnetArgs +
                           currentSubnetMask + Strings.scrGatewayArgs + networkInterface.Name + Strings.scrGatewayStaticArgs + defaultGateway +
                           Strings.scrGatewayFirstDnsArgs + networkInterface.Name + Strings.scrSTaticArgs + dnsAddresses[0] +
                           Strings.scrGatewaySecondDnsArgs + networkInterface.Name + Strings.scrSTaticArgs + dnsAddresses[1] +
                           Strings.scrSetAddressArgs + networkInterface.Name + Strings.scrSTaticArgs + ipAddress + Strings.scrAdapterSubnetArgs +
                           subnetMask;
            else
                nicReset = Strings.scrAdapterNewName + networkInterface.Name + Strings.scrSTaticArgs + currentAddress + Strings.scrAdapterSubnetArgs +
                           currentSubnetMask + Strings.scrAdapterSubnetArgs + defaultGateway +
                           Strings.scrGatewaySecondDnsNewStaticArgs + networkInterface.Name + Strings.scrSTaticArgs + dnsAddresses[0] +
                           Strings.scrGatewaySecondDnsNewStaticArgs + networkInterface.Name + Strings.scrSTaticArgs + dnsAddresses[1] +
                           Strings.scrAddressFamilyArgs + networkInterface.Name + Strings.scrSTaticArgs + ipAddress + Strings.scrAdapterSubnetArgs +
                           subnetMask;

            // Checks if default address folder exists
            if (!Directory.Exists(Strings.netshFile)) Directory.CreateDirectory(Strings.netshFile);

            // Checks if script exists, deletes all contents and creates new one or new one.
            if (File.Exists(Strings.fileName)) File.Delete(Strings.fileName);
            using (FileStream fileStream = File.Create(Strings.fileName, 1024))
            {
                // The true argument only affects GetPreamble; GetBytes emits no byte-order mark,
                // so the file holds just the encoded script text.
                byte[] nicCmd = new UTF8Encoding(true).GetBytes(nicReset);

                fileStream.Write(nicCmd, 0, nicCmd.Length);
            }

            // When IsWin7OrOlder is false, the script is passed to the command executable and left
            // on disk. Otherwise it is started directly with the elevation verb in a hidden window
            // and deleted after it exits. Both branches return true whatever the exit code.
            if (!IsWin7OrOlder())
            {
                Process.Start(Strings.cmdExecutable, Strings.cmdScriptArg + Strings.fileName).WaitForExit();
                return true;
            }

            Process processInfo = new Process { StartInfo = { Verb = Strings.AdminMode, WindowStyle = ProcessWindowStyle.Hidden, FileName = Strings.fileName } };

            processInfo.Start();
            processInfo.WaitForExit();
            File.Delete(Strings.fileName);
            return true;
        }

        /// <summary>
        /// Set the static IP address
        /// </summary>
        /// <param name="address">Ip address in xxx.xxx.xxx format</param>
        /// <param name="subnetMask">Subnet mask in xxx.xxx.xxx format</param>
        /// <param name="networkInterface">Network interface</param>
        private static void SetStaticAddress(string address, string subnetMask, NetworkInterface networkInterface)
        {
            // UseShellExecute must be true for Verb to take effect, so the external executable is
            // launched through the shell with the elevation verb.
            ProcessStartInfo processStartInfo = new ProcessStartInfo();

            processStartInfo.UseShellExecute = true;
            processStartInfo.Verb = Strings.AdminMode;
            processStartInfo.FileName = Strings.netshExecutable;
            processStartInfo.Arguments = Strings.scrSetStatic + networkInterface.Name + Strings.scrSTaticArgs + address +
                                         Strings.scrAdapterSubnetArgs + subnetMask;
            processStartInfo.CreateNoWindow = true;
            // The address and interface name are recorded after the process exits, regardless of
            // its exit code, so ClearAddedNetworkAddress will later try to remove them.
            Process.Start(processStartInfo).WaitForExit();
            _addedNetworkIP = address;
            _currentNetworkAdapterName = networkInterface.Name;
        }

        /// <summary>
        /// Removes added ip address from the network interface
        /// </summary>
        public static void ClearAddedNetworkAddress()
        {
            // The two fields are set and cleared together, so they are normally both empty
            // (nothing to remove) or both set.
            if (string.IsNullOrEmpty(_currentNetworkAdapterName) && string.IsNullOrEmpty(_addedNetworkIP))
                return;

            Process.Start(new ProcessStartInfo
            {
                UseShellExecute = true,
                Verb = Strings.AdminMode,
                FileName = Strings.netshExecutable,
                Arguments = Strings.scrClearAdapter + _currentNetworkAdapterName + Strings.scrSTaticArgs + 
                            _addedNetworkIP,
                CreateNoWindow = true
            }).WaitForExit();

            // Reset after the process exits, whatever its outcome, so a removal that did not take
            // effect is not retried.
            _currentNetworkAdapterName = string.Empty;
            _addedNetworkIP = string.Empty;
        }

        /// <summary>
        /// Check if the adapter with specific IP exists, if they match
        /// it means that the adapter has correct IP or it has got new ip (after changing it)
        /// </summary>
        /// <param name="nicDescription">Nic description</param>
        /// <param name="requiredIPNet">Required ip net (the first three blocks)</param>
        /// <param name="foundIP">Set to found ip</param>
        /// <returns>True if adapter has specific net part, otherwise false</returns>
        public static bool CheckAdapterIP(string nicDescription, string requiredIPNet, out string foundIP)
        {
            // foundIP stays null, and false is returned, when GetIP fails, requiredIPNet is null,
            // or no address matches.
            foundIP = null;

            if (!GetIP(nicDescription, out var allIpAddresses, out var allSubnets, out var allGateways,
                out var allDnses)) return false;

            if (requiredIPNet == null)
                return false;

            string[] contents = requiredIPNet.Split('.');
            for (int i = 0; i < allIpAddresses.Length; i++)
            {
                string[] ipContents = allIpAddresses[i].Split('.');

                if (ipContents.Length >= 3 && contents[0] == ipContents[0] &&
                    contents[1] == ipContents[1] && contents[2] == ipContents[2])
                {
                    foundIP = allIpAddresses[i];
                    break;
                }
            }

            return foundIP != null;
        }

        /// <summary>
        /// Get IP address of network interface
        /// </summary>
        /// <param name="nicDescription">Current network description</param>
        /// <param name="ipAdresses">All ip addresses of network interface</param>
        /// <param name="subnets">Subnets</param>
        /// <param name="gateways">Gateways</param>
        /// <param name="dnses">DNS addresses</param>
        /// <returns>True if success, false if failed</returns>
        public static bool GetIP(string nicDescription, out string[] ipAdresses, out string[] subnets,
            out string[] gateways, out string[] dnses)
        {
            ipAdresses = null;
            subnets = null;
            gateways = null;
            dnses = null;
            // Enumerates WMI instances of the class named by Strings.scrNetworkAdapters.
            ManagementClass managementObjectCollection = new ManagementClass(Strings.scrNetworkAdapters);
            ManagementObjectCollection objects = managementObjectCollection.GetInstances();

            foreach (ManagementObject o in objects)
            {
                // The first instance that is IP-enabled and whose description equals
                // nicDescription exactly wins; later matches are never read.
                if (!(bool)o[Strings.scrIPEnabled] ||
                    !o[Strings.scrDescription].Equals(nicDescription)) continue;

                // Property values are cast straight to string[]; a property holding null gives a
                // null array.
                ipAdresses = (string[])o[Strings.scrIPAddress];
                subnets = (string[])o[Strings.scrSubnet];
                gateways = (string[])o[Strings.scrDefaultGatewayIds];
                dnses = (string[])o[Strings.scrDNSServers];
                return true;
            }

            // All four out arrays stay null when no instance matches.
            return false;
        }

        /// <summary>
        /// Set IP (THIS IS NOT SAFE METHOD, USING ChangeIPAddressOfAdapter IS RECOMMENDED)
        /// </summary>
        public static bool SetIP(string description, string ipAddress, string subnetMask)
        {
            // Unlike ChangeIPAddressOfAdapter, this sets the address through a WMI method with
            // exactly one address and mask. It does no prior octet check and keeps no record for
            // ClearAddedNetworkAddress.
            ManagementClass managementObjectCollection = new ManagementClass(Strings.scrNetworkAdapters);
            ManagementObjectCollection moc = managementObjectCollection.GetInstances();

            foreach (ManagementObject manageObject in moc)
            {
                if (!(bool)manageObject[Strings.scrIPEnabled] ||
                    !manageObject[Strings.scrDescription].Equals(description))
                {
                    continue;
                }

                try
                {
                    ManagementBaseObject setIp = manageObject.GetMethodParameters(Strings.scrSetAddress);

                    setIp[Strings.scrIPAddress] = new[] { ipAddress };
                    setIp[Strings.scrSubnetMask] = new[] { subnetMask };

                    ManagementBaseObject newIp = manageObject.InvokeMethod(Strings.scrSetAddress, setIp, null);
                    // An empty result breaks out of the loop and falls through to return false.
                    if (newIp.Properties.Count == 0)
                        break;

                    foreach (PropertyData p in newIp.Properties)
                    {
                        // Only a non-zero uint return value counts as failure; a missing or
                        // non-uint return value is treated as success.
                        if (p.Name == Strings.scrReturnVal && p.Value is uint &&
                            (uint)p.Value != 0)
                            return false;
                    }
                }
                catch (Exception)
                {
                    // Any exception from building or invoking the WMI method call becomes false.
                    return false;
                }

                // Only the first matching adapter is ever tried, because every path inside the
                // loop returns or breaks.
                return true;
            }

            return false;
        }

        #endregion iptool
    }
}
