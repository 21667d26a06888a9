/*
 * Configures and runs an Art-Net input: one universe address, ten fixed control-change slots each
 * bound to a command, and a user-edited list of special commands. ProcessPacket and
 * ParseChangedChannels both check a packet, compare its DMX bytes with the stored previous frame
 * and then overwrite that frame. Calling both on the same packet therefore leaves the second one
 * seeing no changes. For each changed channel, ProcessPacket matches enabled slots and special
 * commands and appends RenderItems holding cloned commands. The rest copies, clears, saves and
 * loads this state as XML.
 */
using Avalonia.Collections;
using LSS.Commands.Controls;
using LSS.Data.Controls;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

[ByteTag(1)]
public sealed class ArtnetControl : ControlCommandSet
{
    /// <summary>
    /// Compared byte for byte with the start of every incoming packet; shorter or different packets
    /// are dropped.
    /// </summary>
    private static byte[] packetHeader;
    /// <summary>
    /// Last DMX frame seen for this universe, one byte per channel, starting at zero. A first
    /// packet therefore reports only its nonzero channels.
    /// </summary>
    private byte[] lastReceivedData = new byte[512];
    private ArtnetAddress address = new ArtnetAddress(0, 0);
    /// <summary>
    /// The slots are built once and later reused: ClearAll, CopyFrom, SetControlChange and LoadXml
    /// change them in place, and the count stays ten.
    /// </summary>
    private AvaloniaList<SceneCopy> controlChanges = new AvaloniaList<SceneCopy>()
    {
        new SceneCopy(1, false, new BrightnessAction()),
        new SceneCopy(2, false, new SceneSelector()),
        new SceneCopy(3, false, new SpeedCommand()),
        new SceneCopy(4, false, new SetRedAction()),
        new SceneCopy(5, false, new SetGreenAction()),
        new SceneCopy(6, false, new SetBlueAction()),
        new SceneCopy(7, false, new WhiteCommand()),
        new SceneCopy(8, false, new SelectBank()),
        new SceneCopy(9, false, new FadeCommand()),
        new SceneCopy(10, false, new ShowOverlayScene())
    };

    private AvaloniaList<SpecialCommand> specialCommands = new AvaloniaList<SpecialCommand>();

    public ArtnetControl()
    {
    }

    public override string TypeName
    {
        get
        {
            return "Artnet";
        }
    }

    public string DefaultName
    {
        get
        {
            return "Artnet";
        }
    }

    public ArtnetAddress Address
    {
        get
        {
            return address;
        }
    }

    public AvaloniaList<SceneCopy> ControlChanges
    {
        get
        {
            return controlChanges;
        }
    }

    public AvaloniaList<SpecialCommand> SpecialCommands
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

    public override void ClearAll()
    {
        // Slots are reset rather than removed, but special commands are discarded entirely.
        address = new ArtnetAddress(0, 0);

        foreach (SceneCopy controlChange in controlChanges)
        {
            controlChange.Reset();
        }

        specialCommands.Clear();
    }

    public override ControlCommandSet Clone()
    {
        ArtnetControl copy = new ArtnetControl();
        copy.CopyFrom(this);

        return copy;
    }

    public override void CopyFrom(ControlCommandSet source)
    {
        // The cast below throws InvalidCastException if source is not an ArtnetControl. Slots are
        // copied by index, so source must not have more slots than this one.
        ClearAll();

        ArtnetControl other = (ArtnetControl)source;

        address = other.Address;

        for (int i0 = 0; i0 < other.controlChanges.Count; i0++)
        {
            controlChanges[i0].CopyFrom(other.controlChanges[i0]);
        }

        // Special commands are cloned so the two sets do not share items. The stored DMX frame is
        // not copied here; CopyLastReceivedData does that.
        foreach (SpecialCommand specialCommand in other.specialCommands)
        {
            specialCommands.Add(specialCommand.Clone());
        }
    }

    public void CopyLastReceivedData(ArtnetControl source)
    {
        Array.Copy(source.lastReceivedData, 0, lastReceivedData, 0, 512);
    }

    /// <summary>
    /// Matches the exact runtime type, so a subclass of commandType is not found. Returns the first
    /// matching slot or null.
    /// </summary>
    public SceneCopy FindControlChangeByCommandType(Type commandType)
    {
        foreach (SceneCopy controlChange in controlChanges)
        {
            if (controlChange.Command.GetType() != commandType)
                continue;
            
            SceneCopy found = controlChange;

            return found;
        }

        return null;
    }

    /// <summary>
    /// Indexes only the special commands, not the control-change slots; an index past the end gives
    /// null.
    /// </summary>
    public override IEditCommand GetCommand(int index)
    {
        if (index < specialCommands.Count)
        {
            IEditCommand command = specialCommands[index].Command;

            return command;
        }
        else
            return null;
    }

    /// <summary>
    /// IEditCommand is an interface, so == is reference identity: only the same instance is found,
    /// otherwise -1.
    /// </summary>
    public override int IndexOfCommand(IEditCommand command)
    {
        SpecialCommand specialCommand = null;

        int i = 0;
        foreach (SpecialCommand item in specialCommands)
        {
            specialCommand = (SpecialCommand)item;

            if (specialCommand.Command == command)
            {
                return i;
            }

            i++;
        }

        return -1;
    }

    /// <summary>
    /// Same validation as ProcessPacket, but it only lists the changed 1-based channel numbers.
    /// </summary>
    public List<int> ParseChangedChannels(byte[] packet)
    {
        List<int> list = new List<int>();

        if (packet.Length < packetHeader.Length + 2)
        {
            return list;
        }

        byte[] header = packet.Take(packetHeader.Length).ToArray();

        if (!header.SequenceEqual(packetHeader))
        {
            return list;
        }

        // Eighteen bytes cover the 12-byte prefix plus the six payload bytes read below, up to the
        // length field.
        if (packet.Length < 18)
        {
            return list;
        }

        // The opcode is little-endian. 20480 is 0x5000, the Art-Net DMX opcode, with bytes 0x00
        // and 0x50 at offsets 8 and 9.
        int opCode = packet[8] + packet[9] * 256;

        if (opCode != 20480)
        {
            return list;
        }

        // The version is sent high byte first but read low byte first here. Bytes 0 and 14 give 0
        // + 14 * 256 = 3584, meaning version 14.
        int protocolVersion = packet[10] + packet[11] * 256;

        if (protocolVersion != 3584)
        {
            return list;
        }

        byte[] payload = packet.Skip(12).Take(packet.Length - 12).ToArray();
        // Universe bytes sit at packet offsets 15 and 14. A packet for any other address is
        // ignored and the stored frame stays as it was.
        ArtnetAddress packetAddress = new ArtnetAddress(payload[3], payload[2]);

        if (packetAddress != Address)
        {
            return list;
        }

        // The length is big-endian: bytes 0x02 and 0x00 give 512. It is capped at 512, and Take
        // may return fewer bytes if the packet is short.
        int dataLength = Math.Min(payload[5] + payload[4] * 256, lastReceivedData.Length);
        byte[] dmxData = payload.Skip(6).Take(dataLength).ToArray();
        dataLength = dmxData.Length;
        for (int i = 0; i < dataLength; i++)
        {
            byte newValue = dmxData[i];
            byte oldValue = lastReceivedData[i];

            if (newValue != oldValue)
            {
                // Channels are 1-based, so array index 0 is reported as channel 1.
                list.Add(i + 1);
            }
        }

        // Only the received bytes are overwritten. Channels past a short frame keep their earlier
        // values for the next comparison.
        Array.Copy(dmxData, 0, lastReceivedData, 0, Math.Min(dataLength, 512));

        return list;
    }

    public void ProcessPacket(ref List<RenderItem> items, byte[] packet)
    {
        if (packet.Length < packetHeader.Length + 2)
        {
            return;
        }

        byte[] header = packet.Take(packetHeader.Length).ToArray();

        if (!header.SequenceEqual(packetHeader))
        {
            return;
        }

        if (packet.Length < 18)
        {
            return;
        }

        int opCode = packet[8] + packet[9] * 256;

        if (opCode != 20480)
        {
            return;
        }

        int protocolVersion = packet[10] + packet[11] * 256;

        if (protocolVersion != 3584)
        {
            return;
        }

        byte[] payload = packet.Skip(12).Take(packet.Length - 12).ToArray();
        ArtnetAddress packetAddress = new ArtnetAddress(payload[3], payload[2]);

        if (packetAddress != Address)
        {
            return;
        }

        int dataLength = Math.Min(payload[5] + payload[4] * 256, lastReceivedData.Length);
        byte[] dmxData = payload.Skip(6).Take(dataLength).ToArray();
        dataLength = dmxData.Length;

        for (int i = 0; i < dataLength; i++)
        {
            byte newValue = dmxData[i];
            byte oldValue = lastReceivedData[i];

            if (newValue != oldValue)
            {
                // Both matchers run for every changed channel, so one channel can fire several
                // slots and special commands at once.
                ProcessControlChanges(ref items, i + 1, newValue);
                ProcessSpecialCommands(ref items, i + 1, newValue);
            }
        }

        Array.Copy(dmxData, 0, lastReceivedData, 0, Math.Min(dataLength, 512));
    }

    /// <summary>
    /// Each enabled slot on this channel gets its own command clone, which is tested and then
    /// handed to the RenderItem.
    /// </summary>
    public void ProcessControlChanges(ref List<RenderItem> items, int channel, int value)
    {
        SceneCopy controlChange = null;

        foreach (SceneCopy item in controlChanges)
        {
            controlChange = (SceneCopy)item;

            if (!controlChange.IsEnabled)
            {
                continue;
            }

            if (controlChange.DMXAddress == channel)
            {
                IEditCommand command = controlChange.Command.Clone();

                // The raw 0–255 value is tried first, then the value scaled to 0–1. For example,
                // 128 becomes about 0.502. Either acceptance adds the item.
                if (command.TestOption(0, value))
                {
                    items.Add(new RenderItem(controlChange, command));
                }
                else if (command.TestOption(0, (double)value / 255.0))
                {
                    items.Add(new RenderItem(controlChange, command));
                }
            }
        }
    }

    /// <summary>
    /// With Parameter 100, value 99 fires Less, 100 fires Equal and 101 fires Greatear. Any other
    /// condition adds nothing.
    /// </summary>
    public void ProcessSpecialCommands(ref List<RenderItem> items, int channel, int value)
    {
        SpecialCommand specialCommand = null;

        foreach (SpecialCommand item in specialCommands)
        {
            specialCommand = (SpecialCommand)item;

            if (!specialCommand.IsEnabled || specialCommand.DMXAddress != channel)
                continue;
            
            if (specialCommand.Condition == ControlCondition.Less)
            {
                if (value < specialCommand.Parameter)
                {
                    items.Add(new RenderItem(specialCommand, specialCommand.Command.Clone()));
                }
            }
            else if (specialCommand.Condition == ControlCondition.Equal)
            {
                if (value == specialCommand.Parameter)
                {
                    items.Add(new RenderItem(specialCommand, specialCommand.Command.Clone()));
                }
            }
            else if (specialCommand.Condition == ControlCondition.Greatear && value > specialCommand.Parameter)
            {
                items.Add(new RenderItem(specialCommand, specialCommand.Command.Clone()));
            }
        }
    }

    /// <summary>
    /// The existing slot object is overwritten, so references held elsewhere stay valid.
    /// </summary>
    public void SetControlChange(int index, SceneCopy controlChange)
    {
        controlChanges[index].CopyFrom(controlChange);
    }

    /// <summary>
    /// Both notifications are raised because adding can turn ContainsSpecialCommands from false to
    /// true; Insert and Remove do the same.
    /// </summary>
    public void AddSpecialCommand(SpecialCommand command)
    {
        specialCommands.Add(command);
        this.RaisePropertyChanged("SpecialCommands");
        this.RaisePropertyChanged("ContainsSpecialCommands");
    }

    public void InsertSpecialCommand(int index, SpecialCommand command)
    {
        specialCommands.Insert(index, command);
        this.RaisePropertyChanged("SpecialCommands");
        this.RaisePropertyChanged("ContainsSpecialCommands");
    }

    public void RemoveSpecialCommand(int index)
    {
        specialCommands.RemoveAt(index);
        this.RaisePropertyChanged("SpecialCommands");
        this.RaisePropertyChanged("ContainsSpecialCommands");
    }

    /// <summary>
    /// Copies into the existing item without raising notifications, since the list and its count do
    /// not change.
    /// </summary>
    public void ReplaceSpecialCommand(int index, SpecialCommand command)
    {
        specialCommands[index].CopyFrom(command);
    }

    public override void ProcessBinding(ref List<RenderItem> items, RenderState state)
    {
    }

    /// <summary>
    /// Writes three child sections in the order ArtnetAddress, ControlChanges (one element per
    /// slot) and SpecialCommands, which LoadXml reads back.
    /// </summary>
    public override void SaveXml(XmlSaveFile file, XmlElement element)
    {
        XmlElement addressElement = file.XmlDoc.CreateElement("ArtnetAddress");

        address.SaveXml(file, addressElement);
        element.AppendChild(addressElement);

        XmlElement controlChangesElement = file.XmlDoc.CreateElement("ControlChanges");

        foreach (SceneCopy item in controlChanges)
        {
            XmlElement controlChangeElement = file.XmlDoc.CreateElement("ControlChange");

            item.SaveXml(file, controlChangeElement);
            controlChangesElement.AppendChild(controlChangeElement);
        }

        element.AppendChild(controlChangesElement);

        XmlElement specialCommandsElement = file.XmlDoc.CreateElement("SpecialCommands");

        foreach (SpecialCommand item2 in specialCommands)
        {
            XmlElement specialCommandElement = file.XmlDoc.CreateElement("SpecialCommand");
            item2.SaveXml(file, specialCommandElement);
            specialCommandsElement.AppendChild(specialCommandElement);
        }

        element.AppendChild(specialCommandsElement);
    }

    public override void LoadXml(XmlLoadFile file, XmlNode node)
    {
        int index = 0;

        // Clearing first means any section missing from the file leaves defaults rather than older
        // values.
        ClearAll();

        foreach (XmlNode childNode in node.ChildNodes)
        {
            XmlNode sectionNode = childNode;

            if (sectionNode.Name == "ArtnetAddress")
                address.LoadXml(file, sectionNode);

            if (sectionNode.Name == "ControlChanges")
            {
                index = 0;
                foreach (XmlNode childNode2 in sectionNode.ChildNodes)
                {
                    XmlNode controlChangeNode = childNode2;
                    // ControlChange nodes fill slots in file order. Reading stops at the first
                    // node with another name or after ten slots, and unfilled slots keep their
                    // reset state.
                    if (controlChangeNode.Name != "ControlChange" || index == controlChanges.Count)
                        break;

                    SceneCopy controlChange = controlChanges[index++];
                    controlChange.LoadXml(file, controlChangeNode);
                }
            }

            if (sectionNode.Name != "SpecialCommands")
                continue;
            
            foreach (XmlNode childNode3 in sectionNode.ChildNodes)
            {
                XmlNode specialCommandNode = childNode3;

                // Any node with another name, comments included, ends the read of this section.
                if (specialCommandNode.Name != "SpecialCommand")
                    break;
                
                SpecialCommand specialCommand = new SpecialCommand();
                // Only commands whose LoadXml returns true are kept; others are silently skipped.
                if (specialCommand.LoadXml(file, specialCommandNode))
                {
                    specialCommands.Add(specialCommand);
                }
            }
        }
    }
}
