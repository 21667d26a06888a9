/*
 * Turns frames of up to 512 DMX channel bytes into scheduled commands. It holds ten built-in
 * control actions plus a user-edited list of conditional special commands, all addressed by
 * channel numbers relative to a base DMX address. ReadCommands compares each frame with oldMap,
 * the last frame seen, and for every changed channel appends cloned commands whose address and
 * value match; it then stores the frame. GetChangedOutputChannels runs the same diff against the
 * selected network mapping's output device and writes the same oldMap, so calling one changes what
 * the other reports. CopyFrom, SaveXml and LoadXml carry the base settings and both lists.
 */
using System;
using System.Collections.Generic;
using Avalonia.Collections;
using LSS.Commands.Controls;
using LSS.Data.Controls;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class ControlChangeContainer : ControlCommandSet
{
    /// <summary>
    /// Previous frame, one byte per channel of a 512-channel universe; it starts zeroed, so every
    /// nonzero channel in the first frame counts as changed.
    /// </summary>
    byte[] oldMap = new byte[512];

    /// <summary>
    /// Index into WEMapping.NetMappings; see NetMappingDevice.
    /// </summary>
    int usedEthernet = 0;
    int dmxAddress = 0;

    /// <summary>
    /// Built-in actions numbered 1 to 10. CopyFrom, SetControlChange and LoadXml address them by
    /// position, so the order and count are relied on.
    /// </summary>
    AvaloniaList<ClearCommandAction> controlChanges = new AvaloniaList<ClearCommandAction>()
    {
        new ClearCommandAction(1, false, new BrightnessAction()),
        new ClearCommandAction(2, false, new SceneControl(0, 0, false, true, true)),
        new ClearCommandAction(3, false, new SpeedCommand()),
        new ClearCommandAction(4, false, new SetRedAction()),
        new ClearCommandAction(5, false, new SetGreenAction()),
        new ClearCommandAction(6, false, new SetBlueAction()),
        new ClearCommandAction(7, false, new WhiteCommand()),
        new ClearCommandAction(8, false, new SelectBank()),
        new ClearCommandAction(9, false, new FadeCommand()),
        new ClearCommandAction(10, false, new ShowOverlayScene()),
    };

    AvaloniaList<ControlConditionItem> specialCommands = new AvaloniaList<ControlConditionItem>();

    public ControlChangeContainer()
    {

    }


    public override string TypeName
    {
        get
        {
            return "DMXIn";
        }
    }

    public string DefaultName
    {
        get
        {
            return "DMXIn";
        }
    }

    public int UsedEthernet
    {
        get
        {
            return usedEthernet;
        }
        set
        {
            if (this.usedEthernet != value)
            {
                usedEthernet = value;
                this.RaisePropertyChanged("usedEthernet");
                // NetMappingDevice is computed from UsedEthernet, so it is notified too.
                this.RaisePropertyChanged("NetMappingDevice");
            }
        }
    }

    public int DMXAddress
    {
        get
        {
            return dmxAddress;
        }
        set
        {
            if (this.dmxAddress != value)
            {
                this.dmxAddress = value;
                this.RaisePropertyChanged("DMXAddress");
                this.RaisePropertyChanged("DMXAddressPlusOne");

                MappingContext weMapping = ApplicationController.GetInstance().Context.WEMapping;

                // Each item exposes DMXFinalAddress, which is told to refresh whenever the base
                // address changes.
                foreach (ClearCommandAction specialIOControl in this.controlChanges)
                {
                    specialIOControl.RaisePropertyChanged("DMXFinalAddress");
                }

                foreach (ControlConditionItem specialCommand in this.specialCommands)
                {
                    specialCommand.RaisePropertyChanged("DMXFinalAddress");
                }
            }
        }
    }

    public NetMapping NetMappingDevice
    {
        get
        {
            MappingContext weMapping = ApplicationController.GetInstance().Context.WEMapping;

            // Negative or too-large indices give null; with three mappings, UsedEthernet 3 returns
            // null.
            if (this.UsedEthernet >= 0 && this.UsedEthernet < weMapping.NetMappings.Count)
            {
                return weMapping.NetMappings[this.UsedEthernet];
            }
            else
            {
                return null;
            }
        }
    }

    public int DMXAddressPlusOne
    {
        get
        {
            // One-based form for display: base 0 shows as 1.
            return this.DMXAddress + 1;
        }
    }


    public AvaloniaList<ClearCommandAction> ControlChanges
    {
        get
        {
            return this.controlChanges;
        }
    }

    public AvaloniaList<ControlConditionItem> SpecialCommands
    {
        get
        {
            return this.specialCommands;
        }
    }

    public bool ContainsSpecialCommands
    {
        get
        {
            return this.specialCommands.Count > 0;
        }
    }

    public override void ClearAll()
    {
        // Fields are written directly, so no change notifications fire; oldMap is kept. Built-in
        // actions are cleared in place, so the list keeps its ten entries.
        this.usedEthernet = 0;
        this.dmxAddress = 0;

        foreach (ClearCommandAction control in controlChanges)
        {
            control.Clear();
        }

        specialCommands.Clear();
    }

    public override ControlCommandSet Clone()
    {
        ControlChangeContainer clone = new ControlChangeContainer();
        clone.CopyFrom(this);

        return clone;
    }

    public override void CopyFrom(ControlCommandSet multiLiner)
    {
        this.ClearAll();

        // Throws InvalidCastException if the source is another ControlCommandSet type.
        ControlChangeContainer org = (ControlChangeContainer)multiLiner;

        this.usedEthernet = org.usedEthernet;
        this.dmxAddress = org.dmxAddress;

        // Copying the previous frame makes the copy diff its next frame the same way the source
        // would.
        for (int i = 0; i < 512; i++)
        {
            this.oldMap[i] = org.oldMap[i];
        }

        // Copies by position into existing entries; both instances get the same ten from the field
        // initializer.
        for (int i = 0; i < org.controlChanges.Count; i++)
        {
            this.controlChanges[i].Copy(org.controlChanges[i]);
        }

        for (int i = 0; i < org.specialCommands.Count; i++)
        {
            // Special commands are cloned, and ClearAll above emptied this list, so the result
            // holds only the source's entries.
            this.specialCommands.Add(org.specialCommands[i].Clone());
        }
    }

    /// <summary>
    /// Returns the first built-in action whose command's runtime type is exactly type; a subclass
    /// does not match, and no match gives null.
    /// </summary>
    public ClearCommandAction FindControlByCommandType(Type type)
    {
        ClearCommandAction specialControlChange = default;
        foreach (ClearCommandAction cc in controlChanges)
        {
            ClearCommandAction control = cc;

            if (control.Command.GetType() != type) continue;

            specialControlChange = control;

            return specialControlChange;
        }

        return null;
    }

    /// <summary>
    /// Indices count special commands only; built-in actions are not reachable here, and an index
    /// at or past Count gives null.
    /// </summary>
    public override IEditCommand GetCommand(int indexLine)
    {
        if (indexLine < this.specialCommands.Count)
        {
            return this.specialCommands[indexLine].Command;
        }
        else
        {
            return null;
        }

    }

    public override int IndexOfCommand(IEditCommand absMethodCare)
    {
        int index = 0;

        ControlConditionItem sc;

        foreach (ControlConditionItem command in this.specialCommands)
        {
            sc = command;

            // Reference comparison: an equal but distinct clone is not found, and absence gives
            // -1.
            if ((object)sc.Command == (object)absMethodCare)
            {
                return index;
            }

            index++;
        }

        return -1;
    }

    public List<int> GetChangedOutputChannels()
    {
        NetMapping netMappingDevice = this.NetMappingDevice;

        // Missing mapping, device or map returns an empty list without touching oldMap.
        if (netMappingDevice == null || netMappingDevice.OutputDevice == null)
        {
            return new List<int>();
        }

        byte[] dmxMap = netMappingDevice.OutputDevice.GetDMXMapping();

        if (dmxMap == null)
        {
            return new List<int>();
        }

        int chan;
        int thisDmxAddress = this.DMXAddress;

        List<int> changeList = new List<int>();


        // Only channels at or above the base count, reported one-based relative to it: with base
        // 10, a change at index 12 gives 12 + 1 - 10 = 3.
        for (chan = 0; chan < dmxMap.Length && chan < 512; chan++)
        {
            if (chan >= thisDmxAddress)
            {
                int i = chan;

                if (dmxMap.Length > i)
                {

                    byte value = dmxMap[i];
                    byte oldValue = this.oldMap[i];

                    if (value != oldValue)
                    {
                        changeList.Add((chan + 1) - thisDmxAddress);
                    }
                }
            }
        }



        // The whole frame is stored, including channels below the base, so later diffs compare
        // against it.
        Array.Copy(dmxMap, 0, this.oldMap, 0, Math.Min(dmxMap.Length, 512));

        return changeList;
    }

    public override void ReadCommands(ref List<RenderItem> scheduleList, byte[] dmxMap)
    {
        int thisDmxAddress = this.DMXAddress;

        for (int chan = 0; chan < dmxMap.Length && chan < 512; chan++)
        {
            // Scans from the base address: with base 10, chan 2 reads index 12 and reports channel
            // 12 + 1 - 10 = 3, matching GetChangedOutputChannels.
            int i = chan + thisDmxAddress;

            if (dmxMap.Length > i)
            {
                byte value = dmxMap[i];
                byte oldValue = this.oldMap[i];

                if (value != oldValue)
                {
                    // Built-in matches are appended before special ones, so for one channel they
                    // come first in scheduleList.
                    this.CollectControlMatches(ref scheduleList, (i + 1) - thisDmxAddress, value);
                    this.CollectSpecialMatches(ref scheduleList, (i + 1) - thisDmxAddress, value);
                }
            }
        }

        // Stored only after the scan, so every comparison above used the prior frame.
        Array.Copy(dmxMap, 0, this.oldMap, 0, Math.Min(dmxMap.Length, 512));
    }

    /// <summary>
    /// For each enabled built-in action addressed at this relative channel, clones its command and
    /// asks TestOption first with the raw value, then with the value scaled to 0..1 (128 gives
    /// about 0.502). If either is accepted, that clone is scheduled.
    /// </summary>
    public void CollectControlMatches(ref List<RenderItem> scheduleList, int dmxChan, int channelValue)
    {
        ClearCommandAction control;
        foreach (ClearCommandAction cc in this.controlChanges)
        {
            control = cc;

            if (!control.IsEnabled) continue;

            if (control.DMXAddress != dmxChan) continue;

            IEditCommand change = control.Command.Clone();

            if (change.TestOption(0, channelValue))
            {
                scheduleList.Add(new RenderItem(control, change));
            }
            else if (change.TestOption(0, channelValue / 255d))
            {
                scheduleList.Add(new RenderItem(control, change));
            }

        }
    }

    public void CollectSpecialMatches(ref List<RenderItem> scheduleList, int dmxChan, int channelValue)
    {
        ControlConditionItem sc;
        foreach (ControlConditionItem command in this.specialCommands)
        {
            sc = command;

            if (!sc.IsEnabled || sc.DMXAddress != dmxChan) continue;

            // Comparisons are strict: with parameter 100 and value 100 only Equal matches. Any
            // condition other than Equal or Greatear is treated as less-than.
            if (sc.Condition == ControlCondition.Equal)
            {
                if (channelValue == sc.Parameter)
                {
                    scheduleList.Add(new RenderItem(sc, sc.Command.Clone()));
                }
            }
            else if (sc.Condition == ControlCondition.Greatear)
            {
                if (channelValue > sc.Parameter)
                {
                    scheduleList.Add(new RenderItem(sc, sc.Command.Clone()));
                }
            }
            else
            {
                if (channelValue < sc.Parameter)
                {
                    scheduleList.Add(new RenderItem(sc, sc.Command.Clone()));
                }
            }
        }
    }

    public void SetControlChange(int index, ClearCommandAction control)
    {

        // Copies into the existing slot, so index must be 0 to 9; no change notification is
        // raised.
        this.controlChanges[index].Copy(control);
    }

    public void AddSpecialCommand(ControlConditionItem command)
    {
        // Both notifications keep bindings on the list and on its emptiness in step; Insert and
        // RemoveAt below do the same.
        this.specialCommands.Add(command);

        this.RaisePropertyChanged("SpecialCommands");
        this.RaisePropertyChanged("ContainsSpecialCommands");
    }

    public void InsertSpecialCommand(int index, ControlConditionItem command)
    {
        this.specialCommands.Insert(index, command);

        this.RaisePropertyChanged("SpecialCommands");
        this.RaisePropertyChanged("ContainsSpecialCommands");
    }

    public void RemoveSpecialCommandAt(int index)
    {
        this.specialCommands.RemoveAt(index);

        this.RaisePropertyChanged("SpecialCommands");
        this.RaisePropertyChanged("ContainsSpecialCommands");
    }

    public void SetSpecialCommand(int index, ControlConditionItem command)
    {
        // Copies into the existing item in place, so no list notification is needed.
        this.specialCommands[index].CopyFrom(command);
    }

    public override void ReadCommands(ref List<RenderItem> scheduleList, RenderState renderState)
    {
    }

    public override void SaveXml(XmlSaveFile xmlSaveFile, System.Xml.XmlElement xmlElement)
    {
        // Layout read back by LoadXml: UsedEthernet, DMXAddress, ControlChanges with one
        // ControlChange per built-in action in list order, then SpecialCommands.
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlElement, "UsedEthernet", this.usedEthernet.ToString());
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlElement, "DMXAddress", this.dmxAddress.ToString());

        System.Xml.XmlElement controlChangesElement = xmlSaveFile.XmlDoc.CreateElement("ControlChanges");
        System.Xml.XmlElement controlChangeElement;

        foreach (ClearCommandAction sc in this.controlChanges)
        {
            ClearCommandAction specialIOControl = sc;
            controlChangeElement = xmlSaveFile.XmlDoc.CreateElement("ControlChange");
            specialIOControl.SaveXml(xmlSaveFile, controlChangeElement);

            controlChangesElement.AppendChild(controlChangeElement);
        }

        xmlElement.AppendChild(controlChangesElement);

        System.Xml.XmlElement specialCommandsListElement = xmlSaveFile.XmlDoc.CreateElement("SpecialCommands");
        System.Xml.XmlElement specialCommandElement;

        foreach (ControlConditionItem specialCommand in this.specialCommands)
        {
            specialCommandElement = xmlSaveFile.XmlDoc.CreateElement("SpecialCommand");
            specialCommand.SaveToXml(xmlSaveFile, specialCommandElement);

            specialCommandsListElement.AppendChild(specialCommandElement);
        }

        xmlElement.AppendChild(specialCommandsListElement);
    }

    public override void LoadXml(XmlLoadFile xmlLoadFile, System.Xml.XmlNode xmlNode)
    {
        System.Xml.XmlNode node;
        int specialCommandIndex;

        // Clearing first means elements absent from the file leave defaults rather than earlier
        // values.
        this.ClearAll();

        foreach (System.Xml.XmlNode element in xmlNode.ChildNodes)
        {
            node = element;

            if (XmlUtils.TryToLoadInt(node, "UsedEthernet", 0, int.MaxValue, ref this.usedEthernet))
            {
                continue;
            }

            // Bounds 0 and 511 are the zero-based channel range of one universe.
            if (XmlUtils.TryToLoadInt(node, "DMXAddress", 0, 511, ref this.dmxAddress))
            {
                continue;
            }

            if (node.Name == "ControlChanges")
            {
                specialCommandIndex = 0;

                foreach (System.Xml.XmlNode childNode2 in node.ChildNodes)
                {
                    // Reading stops at the first foreign child, and entries beyond the ten slots
                    // are ignored; missing ones stay cleared. Slots are filled by position.
                    if (childNode2.Name != "ControlChange")
                    {
                        break;
                    }

                    if (specialCommandIndex == this.controlChanges.Count)
                        break;

                    ClearCommandAction control = this.controlChanges[specialCommandIndex++];
                    control.LoadXml(xmlLoadFile, childNode2);
                }
            }

            if (node.Name == "SpecialCommands")
            {
                foreach (System.Xml.XmlNode childNode2 in node.ChildNodes)
                {
                    if (childNode2.Name != "SpecialCommand")
                    {
                        break;
                    }

                    ControlConditionItem sp = new ControlConditionItem();

                    // Entries that LoadFromXml rejects are skipped, and later entries are still
                    // read.
                    if (sp.LoadFromXml(xmlLoadFile, childNode2))
                    {
                        this.specialCommands.Add(sp);

                    }
                }
            }
        }
    }
}
