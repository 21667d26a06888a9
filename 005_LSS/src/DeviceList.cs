/*
 * Holds the ordered list of controller devices and addresses them by a pair of device index and
 * strip index. FindByPath turns such a path into the device or strip it points at. PathOfDevice
 * and PathOfStrip build paths from objects by their list positions, and the alias methods at the
 * end forward to these.
 */
global using ArtNetMapping = DeviceList;
using System.Collections.Generic;
using FenbeRa.Xml;
using LSS.GUI.Mapping;
using FenbeRa.SystemUtils;
using NP.Utilities;
using ReactiveUI;

public sealed class DeviceList : ReactiveObject
{
    [XmlSoltetixSerialized(SaveName = "Device")] private List<ControllerSettings> _devices = new List<ControllerSettings>();

    public DeviceList()
    {
    }

    public List<ControllerSettings> ADevices
    {
        get { return _devices; }
        set { _devices = value; }
    }

    /// <summary>
    /// Builds a new list and fills it with each device's Clone result, so adding to or removing
    /// from the copy's list leaves this list untouched.
    /// </summary>
    public DeviceList CloneDeviceList()
    {
        var copy = new DeviceList();
        _devices.DoForEach(device => copy._devices.Add(device.Clone()));
        return copy;
    }

    // The ArtNetMapping callers' names for CloneDeviceList.
    public DeviceList Clone() => CloneDeviceList();
    public DeviceList DeepClone() => CloneDeviceList();

    /// <summary>
    /// Returns null for an unset path or for a device index outside the list. A negative strip
    /// index selects the device itself; for example devIndex 1 with stripIndex -1 returns the
    /// second device.
    /// </summary>
    public object? FindByPath(ArtNetDevStripPath path)
    {
        if (!path.IsSet)
        {
            return null;
        }

        if (!Arrays.IsInArrayRange(path.devIndex, _devices))
        {
            return null;
        }

        var device = _devices[path.devIndex];
        if (path.stripIndex < 0)
        {
            return device;
        }

        if (!Arrays.IsInArrayRange(path.stripIndex, device.GetStrips()))
        {
            return null;
        }

        return device.GetStrips()[path.stripIndex];
    }

    /// <summary>
    /// IndexOf yields -1 when the device is not in the list; the strip index keeps whatever value a
    /// new path starts with.
    /// </summary>
    public ArtNetDevStripPath PathOfDevice(ControllerSettings device)
    {
        var path = new ArtNetDevStripPath();
        path.devIndex = ADevices.IndexOf(device);
        return path;
    }

    /// <summary>
    /// Searches the devices in order and returns the path of the first one holding the strip; if
    /// none holds it, a new default path comes back.
    /// </summary>
    public ArtNetDevStripPath PathOfStrip(ArtNetStrip strip)
    {
        foreach (var device in ADevices)
        {
            var stripIndex = device.GetStrips().IndexOf(strip);

            if (stripIndex >= 0)
            {
                return new ArtNetDevStripPath { devIndex = ADevices.IndexOf(device), stripIndex = stripIndex };
            }
        }

        return new ArtNetDevStripPath();
    }

    // The ArtNetMapping callers' names for PathOfStrip.
    public ArtNetDevStripPath GetArtNetDevStripPathOf(ArtNetStrip strip) => PathOfStrip(strip);
    public ArtNetDevStripPath FindStripPath(ArtNetStrip strip) => PathOfStrip(strip);
    // McpCommands.10's name for PathOfDevice.
    public ArtNetDevStripPath GetPathToArtNetDevice(ControllerSettings device) => PathOfDevice(device);
}
