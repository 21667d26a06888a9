/*
 * Keeps one static list of Ethernet devices shared by the whole process. Callers add devices with
 * Register or Create and remove them by instance or by IP address, and each removed device is
 * closed. DisposeAll closes every device but keeps it listed, while DisposeAndClear closes all
 * devices and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using FenbeRa.Ethernet;
using FenbeRa.SystemUtils;

internal sealed class NodeRegistry {
	static List<EthernetDevice> devices = new List<EthernetDevice>();

	public static void Register(EthernetDevice device) {
		devices.Add(device);
	}

	public static EthernetDevice Create(IPAddress ip) {
		EthernetDevice device = new EthernetDevice(ip);
		devices.Add(device);
		return device;
	}

	public static void Unregister(EthernetDevice device) {
		if (devices.Contains(device)) {
			device.Close();
			devices.Remove(device);
		}
	}

	public static void UnregisterByAddress(IPAddress ip) {
		// Every device whose address matches is removed and closed, not just the first one found.
		List<EthernetDevice> found = devices.FindAll(d => IPExtension.CompareTo(d.GetAddress(), ip));
		found.ForEach(d => {
			devices.Remove(d);
			d.Close();
		});
	}

	public static List<EthernetDevice> GetAll() {
		return devices;
	}

	public static EthernetDevice GetAt(int index) {
		if (!Arrays.IsInArrayRange(index, devices))
			return null;
		return devices[index];
	}

	public static void DisposeAll() {
		devices.ForEach(d => d.Close());
	}

	public static void DisposeAndClear() {
		foreach (EthernetDevice device in devices) {
			device.Close();
		}
		devices.Clear();
	}
}
