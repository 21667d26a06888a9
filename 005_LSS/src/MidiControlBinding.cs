/*
 * Binds a MIDI control-change address to a command and persists the binding as XML. SaveXmlState
 * writes the value, enabled flag, address and command plugin; LoadXmlState resets first and then
 * reads them back. ResetDefaults keeps the existing command object but clears it. MIDIDevice finds
 * the owning device by searching the application's MIDI device list.
 */
global using MidiControlChange = MidiControlBinding;
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Runtime.CompilerServices;
using Avalonia.Collections;
using LSS;
using FenbeRa.Xml;
using FenbeRa.SystemUtils.Plugins;

public sealed class MidiControlBinding : BindableSetting
{
    public MidiControlBinding()
    {
    }

    public MidiControlBinding(ChannelNumber address, bool isEnabled, CommandBase2 command) : base(address, isEnabled, command)
    {
    }

    /// <summary>
    /// Linear search over every device; returns null when no device's ControlChanges contains this
    /// binding.
    /// </summary>
    public MidiDeviceMapping MIDIDevice
    {
        get
        {
            MidiDeviceMapping ret = null;

            MidiDeviceSet c = ApplicationHost.GetInstance().Context.WEControls.MIDI;

            foreach (MidiDeviceMapping dev in c.MidiDevices)
            {
                ret = dev;

                if (ret.ControlChanges.Contains(this))
                {
                    return ret;
                }
            }

            return null;
        }
    }


    /// <summary>
    /// Puts the same command instance back, cleared, after the base reset, so a binding loaded
    /// without a Command element still holds its previous command type.
    /// </summary>
    public override void ResetDefaults()
    {
        var w = command;

        base.ResetDefaults();

        if (w != null)
        {
            w.Clear();
            command = w;
        }
    }

    public override void SaveXmlState(XmlSaveFile save, XmlElement e)
    {
        XmlUtils.AppendElement(save.XmlDoc, e, "Value", value_.ToString());
        XmlUtils.AppendElement(save.XmlDoc, e, "IsEnabled", isEnabled.ToString());

        XmlElement addrEl = save.XmlDoc.CreateElement("Address");
        address.Save(save, addrEl);
        e.AppendChild(addrEl);

        PluginUtils.SavePlugin("Command", command, save, e);
    }

    public override bool LoadXmlState(XmlLoadFile load, XmlNode node)
    {
        XmlNode child = null;

        ResetDefaults();

        foreach (XmlNode n in node.ChildNodes)
        {
            child = n;

            // Value is accepted only in the range 0 to int.MaxValue; an element matching either
            // name is consumed here.
            if (XmlUtils.TryToLoadInt(child, "Value", 0, int.MaxValue, ref value_) ||
                XmlUtils.TryToLoadBool(child, "IsEnabled", ref isEnabled))
            {
                continue;
            }
            else if (child.Name == "Address")
            {
                address.Load(load, child);
                continue;
            }

            IPlugin newPlugin;

            // Any other child is tried as a Command plugin resolved against CommandBase2 types in
            // this assembly; a later Command element replaces an earlier one.
            if (PluginUtils.TryToLoadPlugin(
                    "Command", 
                    load, 
                    child, 
                    typeof(CommandBase2),
                    Assembly.GetExecutingAssembly(),
                    out newPlugin))
            {
                command = (CommandBase2)newPlugin;
            }
        }

        // Succeeds whenever a command is present, including one kept by ResetDefaults.
        return command != null;
    }

    public MidiControlBinding Clone()
    {
        MidiControlBinding address = new MidiControlBinding();
        address.CopyFrom(this);
        return address;
    }
}
