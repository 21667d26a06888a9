/*
 * Turns ArtDMX packets into command entries for one configured address. ParseDmxPacket checks the
 * header, keeps only packets whose address equals Address, and compares each channel with the
 * previous frame in _channels. For each channel that changed, it asks AddMatchingControlChanges
 * and AddMatchingSpecialCommands for cloned commands and adds them to the caller's list. The first
 * packet after construction or ResetInitialized only primes the channel buffer. The ten fixed
 * control-change slots are copied, saved and loaded by position, so their layout must match
 * between instances and XML.
 */
global using ArtnetControl = ArtNetController2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Avalonia.Collections;
using ReactiveUI;
using LSS.Commands;
using LSS.Commands.Controls;
using FenbeRa.Xml;
using LSS.Data;
using LSS.Data.Controls;

public sealed class ArtNetController2 : CommandBase
{
    /// <summary>
    /// Expected first eight bytes of an accepted packet; both parsers compare the packet's leading
    /// bytes to it with SequenceEqual.
    /// </summary>
    static byte[] protocolID = new byte[8]
    {
        0x41, 0x72, 0x74, 0x2d, 0x4e, 0x65, 0x74, 0x00
    };

    /// <summary>
    /// False until ParseDmxPacket has stored a first frame. While false, no commands are produced
    /// because there is no earlier frame to compare with. Cleared by ResetInitialized and copied by
    /// CopyStateFrom.
    /// </summary>
    bool _isReceivedData = false;
    /// <summary>
    /// Last received value of each DMX channel; index 0 holds channel 1. A shorter packet updates
    /// only its leading bytes, so later channels keep their earlier values.
    /// </summary>
    byte[] _channels = new byte[512];


    /// <summary>
    /// Compared with the address carried by each packet; packets for any other address are ignored.
    /// </summary>
    ArtNetAddress _address = new ArtNetAddress(0, 0);

    /// <summary>
    /// Ten fixed slots, one per command type, numbered 1 to 10 and disabled by default. This class
    /// never adds or removes slots: CopyFrom, SetControlChange and LoadFromXml all write into
    /// existing slots by index.
    /// </summary>
    AvaloniaList<CopyableItem> _controlChanges = new()
    {
        new CopyableItem(1, false, new BrightnessCommand()),
        new CopyableItem(2, false, new SelectSceneAction3()),
        new CopyableItem(3, false, new SetSpeedAction()),
        new CopyableItem(4, false, new SetRedAction()),
        new CopyableItem(5, false, new GreenCommand()),
        new CopyableItem(6, false, new SetBlueCommand()),
        new CopyableItem(7, false, new SetWhiteAction()),
        new CopyableItem(8, false, new SelectBank()),
        new CopyableItem(9, false, new FadeDurationAction()),
        new CopyableItem(10, false, new ShowOverlayScene()),
    };
    /// <summary>
    /// User-defined channel conditions. Unlike the control changes, this list grows and shrinks,
    /// and CopyFrom clones it item by item.
    /// </summary>
    AvaloniaList<ControlConditionAction> _specialCommands = new();

    public ArtNetController2() { }

    public override string TypeName => "Artnet";
    public string DefaultName => "Artnet";

    public ArtNetAddress Address => _address;

    public AvaloniaList<CopyableItem> ControlChanges => _controlChanges;
    public AvaloniaList<ControlConditionAction> SpecialCommands => _specialCommands;

    /// <summary>
    /// Computed from the count, so every method that adds or removes a special command also raises
    /// a change notice for this property.
    /// </summary>
    public bool ContainsSpecialCommands => _specialCommands.Count > 0;

    /// <summary>
    /// Resets configuration only: the address, each control-change slot's state and the special
    /// commands. The channel buffer and _isReceivedData keep their values.
    /// </summary>
    public override void Clear2()
    {
        _address = new ArtNetAddress(0, 0);

        foreach (var control in _controlChanges)
            control.ResetState();

        _specialCommands.Clear();
    }

    public override CommandBase Clone()
    {
        var newController = new ArtNetController2();
        newController.CopyFrom(this);
        return newController;
    }

    public override void CopyFrom(CommandBase value)
    {
        // Clearing first keeps earlier special commands from piling up next to the copied ones.
        Clear2();

        // The cast throws InvalidCastException if value is any other CommandBase type.
        ArtNetController2 from = (ArtNetController2)value;

        _address = from.Address;

        // Copies slot by slot using the source's count; both lists hold the same ten slots from
        // the field initializer.
        for (int i = 0; i < from._controlChanges.Count; i++)
            _controlChanges[i].CopyFrom(from._controlChanges[i]);

        foreach (var comm in from._specialCommands)
            _specialCommands.Add(comm.Clone());
    }

    /// <summary>
    /// Transfers the runtime frame, not the configuration. A replacement controller then keeps
    /// comparing against the last frame instead of treating the next packet as its first.
    /// </summary>
    public void CopyStateFrom(ArtNetController2 other)
    {
        Array.Copy(other._channels, 0, _channels, 0, 512);
        _isReceivedData = other._isReceivedData;
    }

    public void ResetInitialized()
    {
        _isReceivedData = false;
    }

    /// <summary>
    /// Matches the exact type through GetType, so a subclass of commandType does not match. Returns
    /// the first matching slot, or null.
    /// </summary>
    public CopyableItem FindControlChangeByType(Type commandType)
    {
        CopyableItem findControl = null;
        foreach (var control in _controlChanges)
        {
            if (control.Command.GetType() != commandType)
                continue;

            findControl = control;
            break;
        }

        if (findControl != null)
            return findControl;

        return null;
    }

    /// <summary>
    /// Only special commands are reachable by index here; the control-change slots are not. An
    /// index at or past the count returns null.
    /// </summary>
    public override CommandBase2 GetCommandAt(int index)
    {
        if (index < _specialCommands.Count)
            return _specialCommands[index].Command;

        return null;
    }

    /// <summary>
    /// Position of the special command whose Command is == value, or -1. Uses the same indexing as
    /// GetCommandAt.
    /// </summary>
    public override int IndexOfCommand(CommandBase2 value)
    {
        int i = 0;
        foreach (var special in _specialCommands)
        {
            if (special.Command == value)
                return i;

            i++;
        }

        return -1;
    }

    /// <summary>
    /// Runs the same checks as ParseDmxPacket but produces no commands. It returns the 1-based
    /// numbers of channels that differ from the buffer, then updates the buffer, and it ignores
    /// _isReceivedData. If any check fails, it returns an empty list and leaves the buffer alone.
    /// </summary>
    public List<int> ParseChangedChannels(byte[] artNetPacket)
    {
        var editedChannel = new List<Int32>();

        // Offsets up to 17 are read at fixed positions below, so shorter arrays are rejected
        // before any indexing.
        if (artNetPacket.Length < 18)
            return editedChannel;

        var protocolPacket = artNetPacket.Take(protocolID.Length).ToArray();
        if (!protocolPacket.SequenceEqual(protocolID))
            return editedChannel;

        // Read low byte first: bytes 0x00, 0x50 give 0 + 0x50 * 256 = 0x5000.
        var opCode = artNetPacket[8] + artNetPacket[9] * 256;
        if (opCode != 0x5000) // ArtDMX data packet
            return editedChannel;
        
        // Also read low byte first: byte 10 = 0x00 and byte 11 = 0x0E give 0x0E00.
        var protocolVersion = artNetPacket[10] + artNetPacket[11] * 256;
        if (protocolVersion != 0x0E00) // version 14
            return editedChannel;

        var dmxPacket = artNetPacket.Skip(12).Take(artNetPacket.Length - 12).ToArray();
        // dmxPacket starts at packet offset 12, so indices 2 and 3 are packet bytes 14 and 15,
        // passed in reverse order.
        var address = new ArtNetAddress(dmxPacket[3], dmxPacket[2]);
        if (address != _address)
            return editedChannel;

        // Read high byte first from packet bytes 16 and 17, then clamped to 512. For example,
        // 0x02, 0x00 gives 512 and 0x01, 0x00 gives 256.
        var dataLegth = Math.Min(dmxPacket[5] + dmxPacket[4] * 256, _channels.Length);
        var dmxData = dmxPacket.Skip(6).Take(dataLegth).ToArray();
        // Take stops at the end of the array. If a packet claims more data than it carries, the
        // length is reset to what was actually read.
        dataLegth = dmxData.Length;

        for (int i = 0; i < dataLegth; i++)
        {
            byte newValue = dmxData[i];
            byte oldValue = _channels[i];
            // Channel numbers are 1-based to match the slots' DMXAddress: buffer index 0 is
            // reported as channel 1.
            if (newValue != oldValue)
                editedChannel.Add(i + 1);
        }

        // The buffer is stored only after the comparison; storing it earlier would make every
        // channel look unchanged.
        Array.Copy(dmxData, 0, _channels, 0, Math.Min(dataLegth, 512));

        return editedChannel;
    }

    /// <summary>
    /// Appends to commands and never clears the list.
    /// </summary>
    public void ParseDmxPacket(ref List<CommandEntry2> commands, byte[] artNetPacket)
    {
        if (artNetPacket.Length < 18)
            return;

        var protocolPacket = artNetPacket.Take(protocolID.Length).ToArray();
        if (!protocolPacket.SequenceEqual(protocolID))
            return;

        var opCode = artNetPacket[8] + artNetPacket[9] * 256;
        if (opCode != 0x5000) // ArtDMX data 0x5000 -> 5000  packet
            return;

        var protocolVersion = artNetPacket[10] + artNetPacket[11] * 256;
        if (protocolVersion != 0x0E00) // version 14  0x0E00 -> 0014
            return;

        var dmxPacket = artNetPacket.Skip(12).Take(artNetPacket.Length - 12).ToArray();
        var address = new ArtNetAddress(dmxPacket[3], dmxPacket[2]);
        if (address != _address)
            return;

        var dataLegth = Math.Min(dmxPacket[5] + dmxPacket[4] * 256, _channels.Length);
        var dmxData = dmxPacket.Skip(6).Take(dataLegth).ToArray();
        dataLegth = dmxData.Length;

        // The first frame is stored without producing commands, so its initial values do not count
        // as changes on every channel.
        if (!_isReceivedData)
        {
            Array.Copy(dmxData, 0, _channels, 0, Math.Min(dataLegth, 512));
            _isReceivedData = true;
            return;
        }

        // For each changed channel, control-change entries are appended before special-command
        // entries, in ascending channel order.
        for (int i = 0; i < dataLegth; i++)
        {
            var newValue = dmxData[i];
            var oldValue = _channels[i];
            if (newValue == oldValue)
                continue;
                
            AddMatchingControlChanges(ref commands, i + 1, newValue);
            AddMatchingSpecialCommands(ref commands, i + 1, newValue);
        }

        Array.Copy(dmxData, 0, _channels, 0, Math.Min(dataLegth, 512));
    }

    /// <summary>
    /// For each enabled slot assigned to dmxAddress, clones its command and adds it if it accepts
    /// the raw value (0..255). Otherwise it offers the value scaled to 0..1; for example, 128
    /// becomes 128 / 255 ≈ 0.502. Each slot adds at most one entry, and the entry carries whatever
    /// MatchesParameter stored in the clone.
    /// </summary>
    public void AddMatchingControlChanges(ref List<CommandEntry2> commands, int dmxAddress, int dmxValue)
    {
        CommandBase2 command = null;
        foreach (var controlChange in _controlChanges)
        {
            if (controlChange.IsEnabled == false)
                continue;

            if (controlChange.DMXAddress == dmxAddress)//DMX 어드레스 값이 지정된 값과 같은지를 비교
            {
                // Cloning keeps MatchesParameter from changing the command configured in the slot.
                var newCommand = controlChange.Command.Clone();
                command = newCommand;
                if(newCommand.MatchesParameter(0, dmxValue) == true)
                {
                    commands.Add(new CommandEntry2(controlChange, command));
                    continue;
                }

                if(newCommand.MatchesParameter(0, dmxValue / 255d) == true)
                {
                    commands.Add(new CommandEntry2(controlChange, command));
                }  
            }
        }
    }

    /// <summary>
    /// Tests each enabled special command on dmxAddress against its Parameter. None fires when the
    /// value is below Parameter, Equal when it matches, and Greatear when it is above; any other
    /// condition adds nothing. With Parameter 100, a value of 150 fires only Greatear, 100 only
    /// Equal, and 50 only None.
    /// </summary>
    public void AddMatchingSpecialCommands(ref List<CommandEntry2> commands,int dmxAddress, int dmxValue)
    {
        foreach (var comm in _specialCommands)
        {
            if (comm.IsEnabled == false)
                continue;

            if(comm.DMXAddress == dmxAddress)
            {
                if(comm.Condition == ControlCondition.None)
                {
                    if (dmxValue < comm.Parameter)
                        commands.Add(new CommandEntry2(comm, comm.Command.Clone()));
                }
                else if(comm.Condition == ControlCondition.Equal)
                {
                    if(dmxValue == comm.Parameter)
                        commands.Add(new CommandEntry2(comm, comm.Command.Clone()));
                }
                else if(comm.Condition == ControlCondition.Greatear)
                {
                    if (dmxValue > comm.Parameter)
                        commands.Add(new CommandEntry2(comm, comm.Command.Clone()));
                }
            }
        }
    }

    /// <summary>
    /// Copies into the existing slot rather than replacing it, so index must be 0 to 9.
    /// </summary>
    public void SetControlChange(int index, CopyableItem control)
    {
        _controlChanges[index].CopyFrom(control);
    }

    /// <summary>
    /// ContainsSpecialCommands depends on the count, so both notices are raised.
    /// </summary>
    public void AddSpecialCommand(ControlConditionAction special)
    {
        _specialCommands.Add(special);

        this.RaisePropertyChanged(nameof(SpecialCommands));
        this.RaisePropertyChanged(nameof(ContainsSpecialCommands));
    }

    public void InsertSpecialCommand(int index, ControlConditionAction special)
    {
        _specialCommands.Insert(index, special);

        this.RaisePropertyChanged(nameof(SpecialCommands));
        this.RaisePropertyChanged(nameof(ContainsSpecialCommands));
    }

    public void RemoveSpecialCommandAt(int index)
    {
        _specialCommands.RemoveAt(index);

        this.RaisePropertyChanged(nameof(SpecialCommands));
        this.RaisePropertyChanged(nameof(ContainsSpecialCommands));
    }

    /// <summary>
    /// Copies into the existing item, so the count stays the same and no property notice is raised.
    /// </summary>
    public void SetSpecialCommand(int index, ControlConditionAction special)
    {
        _specialCommands[index].CopyFrom(special);
    }

    public override void ReadPayload(ref List<CommandEntry2> commands, XmlPersistableObject source)
    {
    }

    #region Load/Save

    /// <summary>
    /// Writes three children under parentElement: the address, one ControlChange per slot in slot
    /// order, and one SpecialCommand per entry. LoadFromXml maps ControlChange children back to
    /// slots by this order.
    /// </summary>
    public override void SaveToXml(XmlSaveFile xmlFile, XmlElement parentElement)
    {
        XmlElement channelNode = xmlFile.XmlDoc.CreateElement("ArtnetAddress");
        _address.SaveXml(xmlFile, channelNode);
        parentElement.AppendChild(channelNode);

        XmlElement controlChangeNode = xmlFile.XmlDoc.CreateElement("ControlChanges");
        foreach(var control in _controlChanges)
        {
            var childNode = xmlFile.XmlDoc.CreateElement("ControlChange");
            control.SaveXmlState(xmlFile, childNode);
            controlChangeNode.AppendChild(childNode);
        }
        parentElement.AppendChild(controlChangeNode);

        var specialCommandsNode = xmlFile.XmlDoc.CreateElement("SpecialCommands");
        foreach(var command in _specialCommands)
        {
            var childNode = xmlFile.XmlDoc.CreateElement("SpecialCommand");
            command.SaveXmlState(xmlFile, childNode);
            specialCommandsNode.AppendChild(childNode);
        }
        parentElement.AppendChild(specialCommandsNode);
    }

    public override void LoadFromXml(XmlLoadFile xmlFile, XmlNode parentNode)
    {
        // Clearing first means earlier special commands are dropped, and any section missing from
        // the XML leaves the reset values.
        Clear2();

        XmlNode node;
        foreach (XmlNode childNode in parentNode.ChildNodes)
        {
            node = childNode;
            if (node.Name == "ArtnetAddress")
                _address.LoadXml(xmlFile, node);
            
            if (node.Name == "ControlChanges")
            {
                int count = 0;
                foreach (XmlNode CCNode in node.ChildNodes)
                {
                    // Children fill slots by position. Reading stops at the first element with
                    // another name or once all slots are filled, so extra entries are ignored.
                    if (CCNode.Name != "ControlChange")
                        break;

                    if (count == _controlChanges.Count)
                        break;

                    var control = _controlChanges[count++];                           
                    control.Load(xmlFile, CCNode);
                }
            }

            if (node.Name == "SpecialCommands")
            {
                foreach (XmlNode tempNode in node.ChildNodes)
                {
                    if (tempNode.Name != "SpecialCommand")
                        break;

                    ControlConditionAction command = new ControlConditionAction();
                    // An entry whose Load returns false is skipped, so each later entry moves up
                    // one index.
                    if (command.Load(xmlFile, tempNode))
                        _specialCommands.Add(command);
                }
            }
        }
    }

    #endregion//Load/Save

    // Names the ArtnetControl callers use (joined from src/ArtnetControl.cs).
    public CopyableItem FindControlChangeByCommandType(Type commandType) => FindControlChangeByType(commandType);
    // The name the workspace importer finds a channel's control change by.
    public CopyableItem AllowChGerator(Type commandType) => FindControlChangeByType(commandType);
    public void ProcessPacket(ref List<RenderItem> items, byte[] packet) => ParseDmxPacket(ref items, packet);
    public void RemoveSpecialCommand(int index) => RemoveSpecialCommandAt(index);
    public void ReplaceSpecialCommand(int index, ControlConditionAction command) => SetSpecialCommand(index, command);
}
