using Avalonia.Collections;
using FenbeRa.LEDNET3;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

/// <summary>
/// Reactivo settings.
/// </summary>
public sealed class ReactivoDevice : CommandBase
{
    /// <summary>
    /// A device serial number.
    /// </summary>
    private uint deviceSerial;

    /// <summary>
    /// A device title.
    /// </summary>
    private string deviceTitle = "";

    /// <summary>
    /// A state: is active
    /// </summary>
    private bool IsActiveState;

    /// <summary>
    /// A Reactivo-commands list.
    /// </summary>
    private AvaloniaList<ReactivoTrigger> Commands = new AvaloniaList<ReactivoTrigger>();

    /// <summary>
    /// A TypeName.
    /// </summary>
    public override string TypeName => "Reactivo";

    /// <summary>
    /// A DefaultName.
    /// </summary>
    public string DefaultName => "Reactivo";

    /// <summary>
    /// Gets/sets the device serial number.
    /// </summary>
    public uint DeviceSerial
    {
        get => deviceSerial;
        set
        {
            // Serial 0 means that no device is selected.
            if(deviceSerial == value)
            {
                return;
            }

            deviceSerial = value;

            this.RaisePropertyChanged(nameof(DeviceSerial));

            // Every property below derives from the serial, so each is raised again when the
            // serial changes.
            this.RaisePropertyChanged(nameof(DeviceIndex));
            this.RaisePropertyChanged(nameof(DeviceTitle));
            this.RaisePropertyChanged(nameof(DisplayDeviceIndex));
            this.RaisePropertyChanged(nameof(ReactivoDeviceTitles));
            this.RaisePropertyChanged(nameof(IsSomeReactivoDeviceSelected));
        }
    }

    /// <summary>
    /// Gets/sets the device index.
    /// </summary>
    public int DeviceIndex
    {
        get
        {
            // Search the particular the Reactivo device
            AvaloniaList<NetworkDevice> relExps = GetReactivoDevices();
            // The index counts only Reactivo devices, not all net mappings. A match also caches
            // the title, so the name survives if the device disappears later. The result is -1
            // when the device is absent.
            for (int i = 0; i < relExps.Count; i++)
            {
                if (GetReactivoSerialNumber(relExps[i]) == deviceSerial)
                {
                    deviceTitle = relExps[i].DeviceTitle;
                    return i;
                }
            }

            // Not found
            return -1;
        }
        set
        {
            
            AvaloniaList<NetworkDevice> relExps = GetReactivoDevices();

            // Check the passed argument
            if ((0 <= value) && (value < relExps.Count))
            {
                // DeviceSerial raises its notifications before deviceTitle is assigned, but the
                // title getters refresh the title themselves.
                DeviceSerial = GetReactivoSerialNumber(relExps[value]);
                deviceTitle = relExps[value].DeviceTitle;
            }
            else
            {
                // Select no device
                DeviceSerial = 0;
            }
        }
    }

    /// <summary>
    /// Gets a flag indicating whether some of Reactivo device is selected or not.
    /// </summary>
    public bool IsSomeReactivoDeviceSelected => (deviceSerial != 0);

    /// <summary>
    /// Gets a device title.
    /// </summary>
    public string DeviceTitle
    {
        get
        {
            AvaloniaList<NetworkDevice> relExps = GetReactivoDevices();

            // In the general case
            int devIdx = this.DeviceIndex;
            // DeviceIndex has already refreshed deviceTitle at this point.
            if ((0 <= devIdx) && (devIdx < relExps.Count))
            {
                deviceTitle = relExps[devIdx].DeviceTitle;
                return deviceTitle;
            }

            // If there is no device with the specified serial number
            return ((deviceTitle == "") ? "sn" + deviceSerial.ToString() : deviceTitle);
        }
    }

    /// <summary>
    /// Gets a index to display.
    /// </summary>
    public int DisplayDeviceIndex
    {
        get
        {
            AvaloniaList<NetworkDevice> relExps = GetReactivoDevices();

            // In the general case
            int devIdx = this.DeviceIndex;
            if (0 <= devIdx)
            {
                return devIdx;
            }

            // Place a non-existent device after the available ones
            return ((deviceSerial != 0) ? relExps.Count : -1);
        }
    }

    /// <summary>
    /// Gets a collection of Reactivo-device titles.
    /// </summary>
    public AvaloniaList<string> ReactivoDeviceTitles
    {
        get
        {
            AvaloniaList<string> list = new AvaloniaList<string>();

            // Add all available Reactivo-devices
            AvaloniaList<NetworkDevice> relExps = GetReactivoDevices();
            // The titles follow the order of GetReactivoDevices, so list positions match
            // DeviceIndex.
            foreach (NetworkDevice relExp in relExps)
            {
                list.Add(relExp.DeviceTitle);
            }

            // Update the device title
            bool found = false;
            foreach (NetworkDevice relExp in relExps)
            {
                if (GetReactivoSerialNumber(relExp) == deviceSerial)
                {
                    // Correct
                    found = true;

                    // Save the device title
                    deviceTitle = relExp.DeviceTitle;

                    // No more processing
                    break;
                }
            }

            // Check
            if ((deviceSerial != 0) && !found)
            {
                // Add  non-existent Reactivo-device
                list.Add(this.DeviceTitle);
            }

            // Finish
            return list;
        }
    }

    /// <summary>
    /// Gets/sets the state: it is active.
    /// </summary>
    public bool IsActive
    {
        get => IsActiveState;
        set
        {
            if(IsActiveState == value)
            {
                return;
            }

            IsActiveState = value;
            this.RaisePropertyChanged(nameof(IsActive));
            this.RaisePropertyChanged(nameof(IsActiveReadonly));
        }
    }

    /// <summary>
    /// Gets the state: it is active.
    /// </summary>
    public bool IsActiveReadonly => IsActiveState;

    /// <summary>
    /// Checks the net-mapping whether is Reactivo device or not.
    /// </summary>
    /// <param name="mapping">Net-mapping to check</param>
    /// <returns>True if the net-mapping is a Reactivo device</returns>
    public static bool IsReactivoDevice(NetworkDevice mapping)
    {
        // Argument check(s)
        if (mapping is null)
        {
            return false;
        }
        if (mapping.OutputDevice == null)
        {
            return false;
        }

        // Try to get the related device
        LedDeviceConnection? relOutExp = mapping.OutputDevice.GetRelatedDevice() as LedDeviceConnection;
        if ((relOutExp is not null) && (relOutExp.GetDevice() is not null))
        {
            // Check the device
            if (relOutExp.GetDevice().Config is not null)
            {
                // Only a device whose config reports product type 3 counts as Reactivo.
                return (relOutExp.GetDevice().Config.Value.blConfig.productType == 3);
            }
        }

        // Not Reactivo-device
        return false;
    }

    /// <summary>
    /// Gets the net-mapping related Reactivo serial number.
    /// </summary>
    /// <param name="mapping">Net-mapping</param>
    /// <returns>Serial number; 0 if there is none</returns>
    private static uint GetReactivoSerialNumber(NetworkDevice? mapping)
    {
        // Argument check(s)
        if (mapping is null)
        {
            return 0;
        }
        if (mapping.OutputDevice == null)
        {
            return 0;
        }

        // Try to get the Reactivo-device
        LedDeviceConnection? relOutExp = mapping.OutputDevice.GetRelatedDevice() as LedDeviceConnection;
        if ((relOutExp is not null) && (relOutExp.GetDevice() is not null))
        {
            // Get the device config
            if (relOutExp.GetDevice().Config is not null)
            {
                LEC3Structs.LEC3Config devCfg = relOutExp.GetDevice().Config.Value;
                return ((uint)devCfg.blConfig.SerialNumber);
            }
        }

        // Not Reactivo-device
        return 0;
    }

    // The name the Reactivo view reads.
    public AvaloniaList<NetworkDevice> SupportedReactivoDevices => GetReactivoDevices();

    /// <summary>
    /// Gets all the net-mapping which are Reactivo-devices.
    /// </summary>
    public static AvaloniaList<NetworkDevice> GetReactivoDevices()
    {
        AvaloniaList<NetworkDevice> relExps = new AvaloniaList<NetworkDevice>();
        // The device list is rebuilt from the current net mappings on every call, so each getter
        // above reflects the mappings at the moment it is read.
        AvaloniaList<NetworkDevice> netMaps = ApplicationHost.GetInstance().Context.WEMapping.NetMappings;
        foreach (NetworkDevice relNetMap in netMaps)
        {
            if (IsReactivoDevice(relNetMap))
            {
                relExps.Add(relNetMap);
            }
        }

        // Finish
        return relExps;
    }

    /// <summary>
    /// A /Reactivo/ commands list.
    /// </summary>
    public AvaloniaList<ReactivoTrigger> ReactivoCommands => Commands;

    /// <summary>
    /// Gets a flag indicating whether the /reactivo/ settings contains some commands or not.
    /// </summary>
    public bool ContainsSomeReactivoCommands => Commands.Count != 0;

    /// <summary>
    /// Resets the settings.
    /// </summary>
    public override void Clear2()
    {
        // Clear the settings properties
        deviceSerial = 0;
        // The fields are written directly, so no change notifications are raised.
        IsActiveState = false;
        Commands.Clear();
    }
    /// <summary>
    /// Returns a clone of the current settings.
    /// </summary>
    /// <returns>A clone of the current settings</returns>
    public override CommandBase Clone()
    {
        ReactivoDevice copy = new ReactivoDevice();
        copy.CopyFrom(this);
        return copy;
    }

    /// <summary>
    /// Copies settings from the particular ones.
    /// </summary>
    /// <param name="settings">Settings</param>
    public override void CopyFrom(CommandBase settings)
    {
        // Reset all
        Clear2();

        // Do copy
        ReactivoDevice copyFrom = (ReactivoDevice)settings;
        deviceSerial = copyFrom.deviceSerial;
        IsActiveState = copyFrom.IsActiveState;
        // Clear2 ran first, so the command list holds only the entries from the source.
        foreach(ReactivoTrigger command in copyFrom.Commands)
        {
            Commands.Add(command.Duplicate());
        }
    }

    /// <summary>
    /// Returns a command, related to the Reactivo-device, by the specified index.
    /// </summary>
    /// <param name="index">Command index</param>
    /// <returns>Command</returns>
    public override CommandBase2? GetCommandAt(int index)
    {
        if (index < this.Commands.Count)
        {
            return this.Commands[index].Command;
        }

        // Command not found
        return null;
    }

    /// <summary>
    /// Returns a command index, related to the Reactivo-device, by the specified command.
    /// </summary>
    /// <param name="command">Command</param>
    /// <returns>Command index; -1 is not found</returns>
    public override int IndexOfCommand(CommandBase2? command)
    {
        // Find command index
        int index = 0;
        ReactivoTrigger cmd;
        foreach (ReactivoTrigger relCmd in Commands)
        {
            cmd = relCmd;
            if (cmd.Command == command)
            {
                return index;
            }
            index++;
        }

        // Command not found
        return -1;
    }

    /// <summary>
    /// Collects related commands.
    /// </summary>
    /// <param name="commands">A list of commands</param>
    /// <param name="settings">Settings</param>
    public override void ReadPayload(ref List<CommandEntry2> commands, XmlPersistableObject? settings)
    {
        // Check inputs.
        if (settings is ReactivoTrigger)
        {
            // Find commands, enabled and with the same trigger index
            ReactivoTrigger trigSettings = (ReactivoTrigger)settings;
            // Only enabled triggers with the same TriggerIndex are collected. Other settings types
            // add nothing.
            foreach (ReactivoTrigger relCmd in Commands)
            {
                ReactivoTrigger cmd = relCmd;
                if (!cmd.IsEnabled)
                {
                    continue;
                }
                if (trigSettings.TriggerIndex == cmd.TriggerIndex)
                {
                    // Add the command
                    commands.Add(new CommandEntry2(cmd, cmd.Command.Clone()));
                }
            }
            // Finish
            return;
        }
    }

    /// <summary>
    /// Adds the specified command to the existing set of it.
    /// </summary>
    /// <param name="command">Command</param>
    public void AddCommand(ReactivoTrigger command)
    {
        Commands.Add(command);
        this.RaisePropertyChanged(nameof(ReactivoCommands));
    }

    /// <summary>
    /// Removes the command by the specified index.
    /// </summary>
    /// <param name="index">Command index</param>
    public void RemoveCommandAt(int index)
    {
        Commands.RemoveAt(index);
        this.RaisePropertyChanged(nameof(ReactivoCommands));
    }

    /// <summary>
    /// Updates the command specified by the index.
    /// </summary>
    /// <param name="index">Command index</param>
    /// <param name="command">Command</param>
    public void AssignCommandAt(int index, ReactivoTrigger command)
    {
        // The data is copied into the existing trigger, which keeps its place and identity in the
        // list. No change notification is raised here.
        Commands[index].CopyFrom(command);
    }

    /// <summary>
    /// Saves settings to the specified file.
    /// </summary>
    /// <param name="file">File wrapper</param>
    /// <param name="subRoot">Subroot XML node</param>
    public override void SaveToXml(XmlSaveFile file, XmlElement subRoot)
    {
        // Save the device serial number
        XmlUtils.AppendElement(file.XmlDoc, subRoot, "DeviceSerial", deviceSerial.ToString());

        // Save the device title
        XmlUtils.AppendElement(file.XmlDoc, subRoot, "DeviceTitle", deviceTitle.ToString());

        // Save the properties
        XmlUtils.AppendElement(file.XmlDoc, subRoot, "IsActive", IsActiveState.ToString());

        // Save Reactivo-commands
        foreach (ReactivoTrigger command in Commands)
        {
            XmlElement xmlCommand = file.XmlDoc.CreateElement("ReactivoCommand");
            command.SaveXmlState(file, xmlCommand);
            subRoot.AppendChild(xmlCommand);
        }
    }

    /// <summary>
    /// Loads settings from the specified file and its root XML.
    /// </summary>
    /// <param name="file">File wrapper</param>
    /// <param name="root">Root. XML node</param>
    public override void LoadFromXml(XmlLoadFile file, XmlNode root)
    {
        // Reinit the collection of commands
        Clear2();

        // Try to load commands
        foreach (XmlNode eRoot in root.ChildNodes)
        {
            // Load the device serial number
            uint serialNum = 0;
            // Each child element is tested against the known names in turn, and the first match
            // consumes it.
            if (XmlUtils.TryToLoadUInt32(eRoot, "DeviceSerial", 0, uint.MaxValue, ref serialNum))
            {
                // Save the loaded device serial number
                deviceSerial = serialNum;
                continue;
            }

            // Check which is properties
            string devTitle = "";
            if (XmlUtils.TryToLoadString(eRoot, "DeviceTitle", ref devTitle))
            {
                // Save the loaded device title
                deviceTitle = devTitle;
            }
            else
            {
                // Try to load legacy format where we had devices index
                int outIdx = -1;
                // The index form is resolved against the devices present at load time. An
                // out-of-range index leaves the serial as it is. If several serial or index
                // elements appear, the last one in the document wins.
                if (XmlUtils.TryToLoadInt(eRoot, "DeviceIndex", -1, int.MaxValue, ref outIdx))
                {
                    // Get available Reactivo devices
                    AvaloniaList<NetworkDevice> relExps = GetReactivoDevices();
                    if ((0 <= outIdx) && (outIdx < relExps.Count))
                    {
                        deviceSerial = GetReactivoSerialNumber(relExps[outIdx]);
                        deviceTitle = relExps[outIdx].DeviceTitle;
                    }
                }
                else
                {
                    // Property
                    if (!XmlUtils.TryToLoadBool(eRoot, "IsActive", ref IsActiveState))
                    {
                        // Load Reactivo-commands
                        if (eRoot.Name == "ReactivoCommand")
                        {
                            ReactivoTrigger cmd = new ReactivoTrigger();
                            // Triggers that fail to load are dropped.
                            if (cmd.Load(file, eRoot))
                            {
                                Commands.Add(cmd);
                            }
                        }
                    }
                }
            }
        }
    }
}
