/*
 * Holds an ordered list of MIDI device mappings and exposes all their commands as one flat ID
 * sequence. Each device owns a contiguous block of IDs that follows the blocks of the devices
 * before it. GetCommandAt and IndexOfCommand convert between these global IDs and each device's
 * own indices. CopyFrom fills the list with duplicates of the source's devices. SaveToXml writes
 * one MIDIDevice element per device, and LoadFromXml rebuilds the list from those elements in
 * document order.
 */
global using MidiControlSet = MidiDeviceSet;
using Avalonia.Collections;
using FenbeRa.Xml;
using ReactiveUI;
using System.Collections.Generic;
using System.Xml;

public sealed class MidiDeviceSet : CommandBase
{
    private IAvaloniaList<MidiDeviceMapping> midiDevices = new AvaloniaList<MidiDeviceMapping>();

    public MidiDeviceSet()
    {
    }

    public override string TypeName => "MIDI";
    public string DefaultName => "MIDI";
    public IAvaloniaList<MidiDeviceMapping> MidiDevices => midiDevices;

    public override void Clear2()
    {
        midiDevices.Clear();
    }

    public override CommandBase Clone()
    {
        MidiDeviceSet m = new MidiDeviceSet();
        m.CopyFrom(this);
        return m;
    }

    public override void CopyFrom(CommandBase source)
    {
        Clear2();

        // The cast throws InvalidCastException when source is not a MidiDeviceSet. Clear2 runs
        // before it, so in that case this set is left empty.
        MidiDeviceSet oscm = (MidiDeviceSet)source;

        foreach (MidiDeviceMapping d in oscm.MidiDevices)
        {
            // Each device is duplicated, so the copy does not hold the source's mapping objects.
            midiDevices.Add(d.Duplicate());
        }
    }

    public override CommandBase2 GetCommandAt(int commandID)
    {
        int startIdx = 0;
        foreach (MidiDeviceMapping dev in midiDevices)
        {
            // startIdx is the first global ID of the current device. Example: with devices holding
            // 3 and 5 commands, ID 4 misses the first range 0..2, startIdx becomes 3, and the
            // second device's command 1 is returned. Negative IDs, and IDs past the total count,
            // fall through to null.
            if (commandID >= startIdx && commandID < startIdx + dev.AllCommandsCount)
            {
                return dev.GetCommandAt(commandID - startIdx);
            }

            startIdx += dev.AllCommandsCount;
        }
        return null;
    }

    public override int IndexOfCommand(CommandBase2 c)
    {
        int startIdx = 0;
        foreach (MidiDeviceMapping d in midiDevices)
        {
            // The first device that recognises c wins. Its local index is shifted by the command
            // counts of all the devices before it.
            int idx = d.IndexOfCommand(c);
            if (idx != -1)
            {
                return startIdx + idx;
            }

            startIdx += d.AllCommandsCount;
        }
        return -1;
    }

    public void AddMidiDevice(MidiDeviceMapping d)
    {
        midiDevices.Add(d);
        // Raises a MidiDevices change notification after each add, insert or remove.
        this.RaisePropertyChanged("MidiDevices");
    }
    public void InsertMidiDevice(int index, MidiDeviceMapping d)
    {
        midiDevices.Insert(index, d);
        this.RaisePropertyChanged("MidiDevices");
    }
    public void RemoveMidiDeviceAt(int d)
    {
        midiDevices.RemoveAt(d);
        this.RaisePropertyChanged("MidiDevices");
    }

    public override void ReadPayload(ref List<CommandEntry2> blockList, XmlPersistableObject pubClass)
    {
        // Collects nothing when the application has no rendering context. Otherwise each device
        // appends its matching commands to blockList, in device order.
        if (ApplicationHost.GetInstance().Context.RenderingContext == null)
            return;

        foreach (MidiDeviceMapping device in midiDevices)
        {
            device.CollectMatchingCommands(ref blockList, pubClass);
        }
    }

    public override void SaveToXml(XmlSaveFile f, XmlElement el)
    {
        foreach (MidiDeviceMapping c in midiDevices)
        {
            XmlElement midiDevice = f.XmlDoc.CreateElement("MIDIDevice");
            c.SaveToXml(f, midiDevice);
            el.AppendChild(midiDevice);
        }
    }

    public override void LoadFromXml(XmlLoadFile f, XmlNode parent)
    {
        Clear2();

        foreach (XmlNode ch in parent.ChildNodes)
        {
            // Child nodes not named MIDIDevice are skipped. Clear2 at the start means loading
            // replaces the list instead of adding to it.
            if (ch.Name != "MIDIDevice")
                continue;

            MidiDeviceMapping d = new MidiDeviceMapping();
            d.LoadFromXml(f, ch);
            midiDevices.Add(d);
        }
    }
}
