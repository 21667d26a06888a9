/*
 * Undoable edit that changes the IP address of one Art-Net device in the mapping. Execute applies
 * NewIP and InvExecute restores OldIP to the device at Path.devIndex. Each validates its inputs by
 * throwing into a local catch that logs the message and returns, then marks the mapping as changed
 * and refreshes the mapping views. CompareProperty treats two such commands with equal paths as
 * the same edit, and CopyOrigValue then takes over the other command's OldIP.
 */
global using ChangeIpCommand = ChangeDeviceIpCommand;
using System;
using System.Linq;
using System.Net;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using LSS.GUI.Mapping;
using FenbeRa.SystemUtils;

internal sealed class ChangeDeviceIpCommand : ArtNetActionBase
{
    /// <summary>
    /// Execute and InvExecute use only devIndex; stripIndex is copied and takes part in Equals
    /// through the path object.
    /// </summary>
    private ArtNetDevStripPath _srgPath;
    private IPAddress _srgNewIP;
    private IPAddress _srgOldIP;

    public override string TypeName => "ChangeArtNetDeviceIP";

    public override ActionKind ActionType => ActionKind.Edit;

    public ArtNetDevStripPath Path
    {
        get { return _srgPath; }
        set { _srgPath = value; }
    }

    public IPAddress NewIP
    {
        get { return _srgNewIP; }
        set { _srgNewIP = value; }
    }

    public IPAddress OldIP
    {
        get { return _srgOldIP; }
        set { _srgOldIP = value; }
    }


    public override void Copy(CommandBase2 value)
    {
        Clear();

        var from = (ChangeDeviceIpCommand)value;

        // A null path stays null. Otherwise a new path is built from devIndex and stripIndex, so
        // the copy does not share the source's instance.
        if (from.Path == null) 
            Path = from.Path;
        else
            Path = new ArtNetDevStripPath()
            {
                devIndex = from.Path.devIndex,
                stripIndex = from.Path.stripIndex
            };

        // Rebuilt from the address bytes so each copy owns its own IPAddress; a null address stays
        // null.
        NewIP = from.NewIP is null ? null : new IPAddress(from.NewIP.GetAddressBytes());
        OldIP = from.OldIP is null ? null : new IPAddress(from.OldIP.GetAddressBytes());
    }

    public override CommandBase2 Clone()
    {
        var newControl = new ChangeDeviceIpCommand();
        newControl.Copy(this);

        return newControl;
    }

    public override void Execute(MainViewModel control)
    {
        ArtNetMapping artNetDevs = control.WEArtNet.Mapping;

        try
        {
            if (Path == null)
                throw new Exception("Path is null.");

            if (NewIP == null)
                throw new Exception("NewIP is null.");

            // Checked before indexing ADevices. An out-of-range index becomes a logged error and
            // leaves every device unchanged.
            if (!Arrays.IsInArrayRange(Path.devIndex, artNetDevs.ADevices))
                throw new Exception($"ArtNet DeviceIndex {Path.devIndex} out of range.");

            ControllerConfig artNetDev = artNetDevs.ADevices[Path.devIndex];
            artNetDev.SetIpAddress(NewIP);

            // Reached only if SetIpAddress returned without throwing, so a failed change does not
            // mark the mapping as changed.
            control.WEArtNet.MappingChanged = true;

            RefreshMappingViews(control, null);
        }
        catch (Exception e)
        {
            EZLogger.Error("ArtNetStripChanged error: " + e.Message);
            return;
        }
    }

    public override void InvExecute(MainViewModel control)
    {
        ArtNetMapping artNetDevs = control.WEArtNet.Mapping;

        try
        {
            if (Path == null)
                throw new Exception("Path is null.");

            if (OldIP == null)
                throw new Exception("NewIP is null.");

            if (!Arrays.IsInArrayRange(Path.devIndex, artNetDevs.ADevices))
                throw new Exception($"ArtNet DeviceIndex {Path.devIndex} out of range.");

            ControllerConfig artNetDev = artNetDevs.ADevices[Path.devIndex];
            artNetDev.SetIpAddress(OldIP);

            control.WEArtNet.MappingChanged = true;

            RefreshMappingViews(control, null);
        }
        catch (Exception e)
        {
            EZLogger.Error("ArtNetStripChanged error: " + e.Message);
            return;
        }
    }

    public override bool CompareProperty(CommandBase2 value)
    {
        // TypeName is checked before the cast, so another command type returns false instead of
        // throwing.
        if (value.TypeName != TypeName)
            return false;

        var from = (ChangeDeviceIpCommand)value;

        // A null path on either side is never treated as the same edit, even when both are null.
        if (from.Path == null || Path == null)
            return false;

        if (from.Path.Equals(Path) == false)
            return false;
        
        return true;
    }

    public override bool CopyOrigValue(CommandBase2 value)
    {
        if (!CompareProperty(value))
            return false;
        
        var from = (ChangeDeviceIpCommand)value;

        // Only OldIP is taken; NewIP and Path stay unchanged. Undoing this command afterwards
        // restores the address the other command started from.
        OldIP = from.OldIP is null ? null : new IPAddress(from.OldIP.GetAddressBytes());

        return true;
    }
}
