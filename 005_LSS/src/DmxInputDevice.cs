/*
 * Maps changes in a 512-channel DMX input frame to queued commands. The channels are counted from
 * a configurable start address. A device holds ten fixed control slots and a user-edited list of
 * conditional special commands. ReadPayload compares each incoming frame with the previous one
 * kept in lastDmxData. For every changed channel, AddMatchingControls and AddMatchingSpecials add
 * entries for the items on that relative channel. UsedEthernet selects which network mapping
 * supplies frames to GetChangedAddresses. The whole configuration is persisted with SaveToXml and
 * LoadFromXml.
 */
global using ControlChangeContainer = DmxInputDevice;
using LSS.Commands.Controls;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using System;
using System.Collections.Generic;
using System.Xml;
using ReactiveUI;
using LSS.Data.Controls;
using FenbeRa.Xml;

public sealed class DmxInputDevice : CommandBase
{
    /// <summary>
    /// Index into WEMapping.NetMappings; NetMappingDevice resolves it and yields null when it is
    /// out of range.
    /// </summary>
    private int usedEthernet = 0;
    /// <summary>
    /// Zero-based start channel within the universe; LoadFromXml reads it within 0–511, and
    /// DMXAddressPlusOne gives the one-based form.
    /// </summary>
    private int dmxAddress = 0;
    /// <summary>
    /// Previous frame, one byte per channel. ReadPayload and GetChangedAddresses both compare
    /// against it and then overwrite it, so a call to either one changes what the other sees as
    /// changed. It starts as all zeros, so on the first frame every nonzero channel counts as
    /// changed.
    /// </summary>
    private byte[] lastDmxData = new byte[512];
    private static byte[] staticBuffer;

    public DmxInputDevice()
    {
    }

    public override string TypeName
    {
        get
        {
            return "DMXIn";
        }
    }

    public string DefaultName { get => "DMXIn"; }

    public int UsedEthernet
    {
        get
        {
            return usedEthernet;
        }
        set
        {
            // Returning on an equal value keeps repeated writes from raising change notifications.
            if (usedEthernet == value)
            {
                return;
            }
            usedEthernet = value;

            this.RaisePropertyChanged("usedEthernet");
            // NetMappingDevice is computed from usedEthernet, so bindings to it are told to
            // re-read.
            this.RaisePropertyChanged("NetMappingDevice");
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
            if (dmxAddress == value)
            {
                return;
            }
            dmxAddress = value;

            this.RaisePropertyChanged("DMXAddress");
            // Each control slot and special command is told to refresh DMXFinalAddress whenever
            // the start address changes.
            this.RaisePropertyChanged("DMXAddressPlusOne");

            var mx = ApplicationHost.GetInstance().Context.WEMapping;
            foreach (CommandHolder cc in controlChanges)
            {
                cc.RaisePropertyChanged("DMXFinalAddress");
            }

            foreach(ControlConditionItem cc in specialCommands)
            {
                cc.RaisePropertyChanged("DMXFinalAddress");
            }
        }
    }

    public NetworkDevice NetMappingDevice
    {
        get
        {
            var mx = ApplicationHost.GetInstance().Context.WEMapping;
            if (0 <= usedEthernet && usedEthernet < mx.NetMappings.Count)
            {
                return mx.NetMappings[usedEthernet];
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// One-based view of the start address: a stored 0 reads as channel 1.
    /// </summary>
    public int DMXAddressPlusOne
    {
        get
        {
            return dmxAddress + 1;
        }
    }

    /// <summary>
    /// Ten fixed slots, each created with a default command. CopyFrom, SetControlChange and
    /// LoadFromXml all address slots by position, so they rely on this order.
    /// </summary>
    private AvaloniaList<CommandHolder> controlChanges = new AvaloniaList<CommandHolder>()
    {
        new CommandHolder(1, false, new BrightnessCommand()),
        new CommandHolder(2, false, new SceneControl(0, 0, false, true, true)),
        new CommandHolder(3, false, new SetSpeedAction()),
        new CommandHolder(4, false, new SetRedAction()),
        new CommandHolder(5, false, new GreenCommand()),
        new CommandHolder(6, false, new SetBlueCommand()),
        new CommandHolder(7, false, new SetWhiteAction()),
        new CommandHolder(8, false, new SelectBank()),
        new CommandHolder(9, false, new FadeDurationAction()),
        new CommandHolder(10, false, new ShowOverlayScene())
    };

    public AvaloniaList<CommandHolder> ControlChanges
    {
        get
        {
            return controlChanges;
        }
    }

    /// <summary>
    /// User-added conditional commands; for each changed channel they are checked after the fixed
    /// slots.
    /// </summary>
    private AvaloniaList<ControlConditionItem> specialCommands = new AvaloniaList<ControlConditionItem>();

    public AvaloniaList<ControlConditionItem> SpecialCommands
    {
        get
        {
            return specialCommands;
        }
    }

    public bool ContainsSpecialCommands
    {
        get
        {
            return specialCommands.Count > 0;
        }
    }

    /// <summary>
    /// Resets fields directly, without raising change notifications. CopyFrom and LoadFromXml call
    /// it first, so the incoming special commands replace the old list rather than being appended
    /// to it.
    /// </summary>
    public override void Clear2()
    {
        usedEthernet = 0;
        dmxAddress = 0;

        foreach (CommandHolder cc in controlChanges)
        {
            cc.ResetDefaults();
        }

        specialCommands.Clear();
    }

    public override CommandBase Clone()
    {
        DmxInputDevice copy = new DmxInputDevice();
        copy.CopyFrom(this);
        return copy;
    }

    /// <summary>
    /// The explicit cast throws InvalidCastException if a is a different CommandBase type. Slots
    /// are copied into the existing objects by index, and each special is added as a CreateCopy of
    /// the source item.
    /// </summary>
    public override void CopyFrom(CommandBase a)
    {
        Clear2();

        DmxInputDevice sc = (DmxInputDevice)a;

        usedEthernet = sc.usedEthernet;
        dmxAddress = sc.dmxAddress;

        // The last frame is copied too, so the copy detects changes against the same previous
        // frame as the source.
        for (int n = 0; n < 512; ++n)
        {
            lastDmxData[n] = sc.lastDmxData[n];
        }

        for (int n = 0; n < sc.controlChanges.Count; ++n)
        {
            controlChanges[n].CopyFrom(sc.controlChanges[n]);
        }

        for (int n = 0; n < sc.specialCommands.Count; ++n)
        {
            specialCommands.Add(sc.specialCommands[n].CreateCopy());
        }
    }

    /// <summary>
    /// Returns the first slot whose command's exact runtime type equals type, so subclasses do not
    /// match; returns null if no slot matches.
    /// </summary>
    public CommandHolder FindControlByType(Type type)
    {
        foreach (CommandHolder si in controlChanges)
        {
            if (si.Command.GetType() != type)
            {
                continue;
            }
            var closedSceneControl = si;
            return closedSceneControl;
        }

        return null;
    }

    // The name the workspace importer finds a channel's control by.
    public CommandHolder AllowChGerator(Type type) => FindControlByType(type);

    /// <summary>
    /// Only special commands are reachable here; the fixed slots are never returned.
    /// </summary>
    public override CommandBase2 GetCommandAt(int i)
    {
        if (i < specialCommands.Count)
        {
            return specialCommands[i].Command;
        }

        return null;
    }

    /// <summary>
    /// Position of scc among the special commands, or -1 when it is not found.
    /// </summary>
    public override int IndexOfCommand(CommandBase2 scc)
    {
        int index = 0;
        foreach (ControlConditionItem curr in specialCommands)
        {
            if (curr.Command != scc)
            {
                ++index;
                continue;
            }

            return index;
        }

        return -1;
    }

    /// <summary>
    /// Returns changed channels numbered from the start address, one-based. Example: DMXAddress 10
    /// and frame index 12 changed gives 3. Channels below the start are never reported. With no
    /// mapping, no output device or no data, an empty list is returned and lastDmxData is left
    /// untouched.
    /// </summary>
    public List<int> GetChangedAddresses()
    {
        var mapping = NetMappingDevice;
        if (mapping == null || mapping.OutputDevice == null)
        {
            return new List<int>();
        }

        var device = mapping.OutputDevice;
        var dmxData = device.GetDmxData();
        if (dmxData == null)
        {
            return new List<int>();
        }

        int dt = 0;
        var fin = DMXAddress;

        var res = new List<int>();

        // Never reads past 512 channels or past the end of the received data.
        for (int n = 0; (n < dmxData.Length) && (n < 512); ++n)
        {
            if (n >= fin)
            {
                dt = n;
                if (dmxData.Length > dt)
                {
                    if (dmxData[dt] != lastDmxData[dt])
                    {
                        res.Add(n + 1 - fin);
                    }
                }
            }
        }

        // The frame is stored only after comparing, so the next call treats it as the previous
        // frame.
        Array.Copy(dmxData, 0, lastDmxData, 0, Math.Min(dmxData.Length, 512));
        return res;
    }

    /// <summary>
    /// For each offset n it inspects channel n + DMXAddress and reports n + 1 as the relative
    /// channel. Example: DMXAddress 10, n 2 gives dt 12; if dmxData[12] changed, items on relative
    /// channel 3 are tested with dmxData[12]. The length check skips offsets whose channel lies
    /// past the end of the data.
    /// </summary>
    public override void ReadPayload(ref List<CommandEntry2> sccs, byte[] dmxData)
    {
        int fin = DMXAddress;

        for (int n = 0; (n < dmxData.Length) && (n < 512); ++n)
        {
            int dt = n + fin;
            if (dmxData.Length > dt)
            {
                if (dmxData[dt] != lastDmxData[dt])
                {
                    // Fixed slots and special commands are both tested for the same channel and
                    // level, so one change can queue entries from both.
                    AddMatchingControls(ref sccs, dt + 1 - fin, dmxData[dt]);
                    AddMatchingSpecials(ref sccs, dt + 1 - fin, dmxData[dt]);
                }
            }
        }
        // Remembers this frame for the next comparison.
        Array.Copy(dmxData, 0, lastDmxData, 0, Math.Min(dmxData.Length, 512));
    }

    /// <summary>
    /// value is the one-based relative channel and argument is the raw level, 0–255. For each
    /// enabled slot on that channel, a clone of its command is tested first with the raw level.
    /// Only if that fails is it tested with the level scaled to 0–1, so 128 becomes about 0.502. At
    /// most one entry per slot is added, pairing the slot with the clone.
    /// </summary>
    public void AddMatchingControls(ref List<CommandEntry2> sccs, int value, int argument)
    {
        CommandBase2 scc = null;

        foreach (CommandHolder sc in controlChanges)
        {
            if (!sc.IsEnabled)
            {
                continue;
            }

            if (sc.DMXAddress == value)
            {
                var c = sc.Command.Clone();
                scc = c;
                if (scc.MatchesParameter(0, argument))
                {
                    sccs.Add(new CommandEntry2(sc, scc));
                }
                else
                {
                    if (scc.MatchesParameter(0, argument / (double)byte.MaxValue))
                    {
                        sccs.Add(new CommandEntry2(sc, scc));
                    }
                }
            }
        }
    }

    /// <summary>
    /// The raw level is compared strictly with Parameter. For Parameter 100, Smaller fires for
    /// 0–99, Equal only for 100, and Greatear for 101–255. Any other condition adds nothing.
    /// Several specials on one channel may all fire, each queuing its own clone.
    /// </summary>
    public void AddMatchingSpecials(ref List<CommandEntry2> sccs, int value, int argument)
    {
        foreach (ControlConditionItem current in specialCommands)
        {
            if (!current.IsEnabled || current.DMXAddress != value)
            {
                continue;
            }

            if (current.Condition == ControlCondition.Smaller)
            {
                if (argument < current.Parameter)
                {
                    sccs.Add(new CommandEntry2(current, current.Command.Clone()));
                }
            }
            else if (current.Condition == ControlCondition.Equal)
            {
                if (argument == current.Parameter)
                {
                    sccs.Add(new CommandEntry2(current, current.Command.Clone()));
                }
            }
            else if (current.Condition == ControlCondition.Greatear)
            {
                if (argument > current.Parameter)
                {
                    sccs.Add(new CommandEntry2(current, current.Command.Clone()));
                }
            }
        }
    }

    /// <summary>
    /// The existing slot object stays in the list and takes sc's values.
    /// </summary>
    public void SetControlChange(int i, CommandHolder sc)
    {
        controlChanges[i].CopyFrom(sc);
    }

    /// <summary>
    /// ContainsSpecialCommands is derived from Count, so it is re-announced alongside the list on
    /// every add, insert or remove.
    /// </summary>
    public void AddSpecialCommand(ControlConditionItem smc)
    {
        specialCommands.Add(smc);
        this.RaisePropertyChanged("SpecialCommands");
        this.RaisePropertyChanged("ContainsSpecialCommands");
    }

    public void InsertSpecialCommand(int i, ControlConditionItem smc)
    {
        specialCommands.Insert(i, smc);
        this.RaisePropertyChanged("SpecialCommands");
        this.RaisePropertyChanged("ContainsSpecialCommands");
    }

    public void RemoveSpecialCommandAt(int i)
    {
        specialCommands.RemoveAt(i);
        this.RaisePropertyChanged("SpecialCommands");
        this.RaisePropertyChanged("ContainsSpecialCommands");
    }

    /// <summary>
    /// Copies into the existing item and, unlike add, insert and remove, raises no list
    /// notifications.
    /// </summary>
    public void ReplaceSpecialCommand(int i, ControlConditionItem smc)
    {
        specialCommands[i].CopyFrom(smc);
    }

    /// <summary>
    /// The XML-object payload overload adds nothing for this device.
    /// </summary>
    public override void ReadPayload(ref List<CommandEntry2> a, XmlPersistableObject b)
    {
    }

    /// <summary>
    /// Slots are written in list order, which LoadFromXml reads back by position.
    /// </summary>
    public override void SaveToXml(FenbeRa.Xml.XmlSaveFile saveFile, XmlElement scRootEl)
    {
        XmlUtils.AppendElement(saveFile.XmlDoc, scRootEl, "UsedEthernet", usedEthernet.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, scRootEl, "DMXAddress", dmxAddress.ToString());

        XmlElement el = saveFile.XmlDoc.CreateElement("ControlChanges");
        foreach (CommandHolder cc in controlChanges)
        {
            XmlElement scEl = saveFile.XmlDoc.CreateElement("ControlChange");
            cc.SaveXmlState(saveFile, scEl);
            el.AppendChild(scEl);
        }
        scRootEl.AppendChild(el);

        XmlElement epcEl = saveFile.XmlDoc.CreateElement("SpecialCommands");
        foreach (ControlConditionItem ccs in specialCommands)
        {
            XmlElement ccEl = saveFile.XmlDoc.CreateElement("SpecialCommand");
            ccs.SaveXmlState(saveFile, ccEl);
            epcEl.AppendChild(ccEl);
        }
        scRootEl.AppendChild(epcEl);
    }

    /// <summary>
    /// Child elements with other names are ignored. UsedEthernet is read within 0 to int.MaxValue
    /// and DMXAddress within 0–511.
    /// </summary>
    public override void LoadFromXml(FenbeRa.Xml.XmlLoadFile loadFile, XmlNode node)
    {
        Clear2();
        foreach (XmlNode curr in node.ChildNodes)
        {
            if (XmlUtils.TryToLoadInt(curr, "UsedEthernet", 0, int.MaxValue, ref usedEthernet))
            {
                continue;
            }

            if (XmlUtils.TryToLoadInt(curr, "DMXAddress", 0, 511, ref dmxAddress))
            {
                continue;
            }

            if (curr.Name == "ControlChanges")
            {
                int ccIdx = 0;
                foreach (XmlNode ccNode in curr.ChildNodes)
                {
                    // The first child not named ControlChange stops reading the rest of that
                    // group.
                    if (ccNode.Name != "ControlChange")
                    {
                        break;
                    }

                    // Entries beyond the tenth are ignored; if there are fewer, the remaining
                    // slots keep the defaults set by Clear2.
                    if (ccIdx == controlChanges.Count)
                    {
                        break;
                    }

                    var cc = controlChanges[ccIdx++];
                    cc.LoadXmlState(loadFile, ccNode);
                }
            }

            if (curr.Name == "SpecialCommands")
            {
                foreach (XmlNode ccNode in curr.ChildNodes)
                {
                    if (ccNode.Name != "SpecialCommand")
                    {
                        break;
                    }

                    var cc = new ControlConditionItem();
                    // A special command is kept only if its LoadXmlState reports success;
                    // otherwise it is dropped.
                    if (cc.LoadXmlState(loadFile, ccNode))
                    {
                        specialCommands.Add(cc);
                    }
                }
            }
        }
    }

    // Names the ControlChangeContainer callers use (joined from src/ControlChangeContainer.cs).
    public List<int> GetChangedOutputChannels() => GetChangedAddresses();
    /// <summary>
    /// Delegates to ReplaceSpecialCommand, copying into the existing item at index.
    /// </summary>
    public void SetSpecialCommand(int index, ControlConditionItem command) => ReplaceSpecialCommand(index, command);
}
