/*
 * Keeps one static list of EthernetDevice connections shared by all callers. Register and
 * CreateDevice append without checking for duplicates. RemoveDevice, RemoveDevicesByAddress and
 * ClearDevices each call Disconnect on the devices they drop. DisposeAllDevices disconnects every
 * device but leaves the list intact.
 */
global using NodeRegistry = DeviceRegistry;
using System;
using System.Collections.Generic;
using System.Linq;
using FenbeRa.Xml;
using LSS.Commands;
using System.Net;
using FenbeRa.Ethernet;
using System.Net.NetworkInformation;
using FenbeRa.SystemUtils;
using System.Security.Cryptography;

internal sealed class DeviceRegistry
{
    private static List<EthernetDevice> _srgDisplayControllers = new List<EthernetDevice>();

    public static void Register(EthernetDevice selDisplayController)
    {
        _srgDisplayControllers.Add(selDisplayController);
    }

    public static EthernetDevice CreateDevice(IPAddress ip)
    {
        var newDisplayController = new EthernetDevice(ip);

        _srgDisplayControllers.Add(newDisplayController);
        
        return newDisplayController;
    }

    public static void RemoveDevice(EthernetDevice displayController)
    {
        // A device that is not in the list is ignored and not disconnected.
        if (!_srgDisplayControllers.Contains(displayController))
            return;

        displayController.Disconnect();
        _srgDisplayControllers.Remove(displayController);
    }

    public static void RemoveDevicesByAddress(IPAddress ip)
    {
        // Matches go into a separate list first, so the loop below removes from the registry
        // without iterating it. Each device whose address CompareTo reports true is removed and
        // then disconnected.
        var findedAll = _srgDisplayControllers.FindAll(a => a.GetAddress().CompareTo(ip));
        findedAll.ForEach(a =>
        {
            _srgDisplayControllers.Remove(a);
            a.Disconnect();
        });
    }

    public static List<EthernetDevice> GetDevices()
    {
        // Returns the live list, not a copy, so changes made by the caller change the registry.
        return _srgDisplayControllers;
    }

    public static EthernetDevice GetDeviceAt(int index)
    {
        // Returns null outside the range instead of throwing.
        if (!Arrays.IsInArrayRange(index, _srgDisplayControllers))
            return null;

        return _srgDisplayControllers[index];
    }

    public static void DisposeAllDevices()
    {
        _srgDisplayControllers.ForEach(a => a.Disconnect());
    }

    public static void ClearDevices()
    {
        EthernetDevice temp;

        foreach (var displayController in _srgDisplayControllers)
        {
            temp = displayController;
            temp.Disconnect();
        }

        _srgDisplayControllers.Clear();
    }

    // Names the NodeRegistry callers use (joined from src/NodeRegistry.cs).
    public static EthernetDevice Create(IPAddress ip) => CreateDevice(ip);
    public static void Unregister(EthernetDevice device) => RemoveDevice(device);
    public static List<EthernetDevice> GetAll() => GetDevices();
}
