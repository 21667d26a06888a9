/*
 * Holds one MIDI input device's settings: its name, an active flag, a list of control changes that
 * is filled by position, and growable lists of notes and special commands, each entry carrying an
 * IEditCommand. Property setters and the add, insert and remove methods raise ReactiveUI change
 * notifications for the bound UI, while ClearDevice, CopyFrom and LoadFromXml write fields
 * directly and raise none. CollectMatches receives incoming MIDI data and sends it to the note
 * matcher, or to both the control change and special command matchers, each of which appends a
 * RenderItem with a cloned command for every hit. Notes and special commands share one index
 * space, notes first, used by AllCommandsCount, GetCommandAt and IndexOfCommand. SaveToXml and
 * LoadFromXml use the same element names.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Avalonia.Collections;
using LSS.Data.Controls;
using FenbeRa.Xml;
using Melanchall.DryWetMidi.Multimedia;
using ReactiveUI;

/// <summary>
/// Describes MIDI device to control LSSLive
/// </summary>
public sealed class MidiDevice2 : ReactiveObject
{
    private string deviceName = "";
    private bool isActive = false;

    private AvaloniaList<MidiControlChange> controlChanges;
    private AvaloniaList<MidiNote> notes;
    private AvaloniaList<MidiSpecialCommand> specialCommands;

    /// <summary>
    /// The setter ignores the value, so Name can only change through DeviceName.
    /// </summary>
    public string Name
    {
        get => DeviceName == "" ? "no MIDI device" : DeviceName;
        set { }
    }

    public string GuiTitle => DeviceName == "" ? "Not set" : DeviceName;

    /// <summary>
    /// DeviceNameReadonly reads the same field, so both notifications are raised together; an
    /// unchanged value raises nothing.
    /// </summary>
    public string DeviceName
    {
        get => deviceName;
        set
        {
            if (value == deviceName)
                return;

            deviceName = value;
            this.RaisePropertyChanged(nameof(DeviceName));
            this.RaisePropertyChanged(nameof(DeviceNameReadonly));
        }
    }

    public string DeviceNameReadonly => deviceName;

    /// <summary>
    /// Same pattern as DeviceName: IsActiveReadonly mirrors the field and is notified with it.
    /// </summary>
    public bool IsActive
    {
        get => isActive;

        set
        {
            if (isActive == value)
                return;

            isActive = value;
            this.RaisePropertyChanged(nameof(IsActive));
            this.RaisePropertyChanged(nameof(IsActiveReadonly));
        }
    }

    public bool IsActiveReadonly => isActive;

    /// <summary>
    /// Control changes are not counted; this is the size of the combined
    /// notes-then-special-commands index space.
    /// </summary>
    public int AllCommandsCount => notes.Count + specialCommands.Count;

    /// <summary>
    /// Names of the available MIDI input devices
    /// </summary>
    public AvaloniaList<string> AvailableDevices
    {
        // A new list is built on every read: an empty entry first, then the trimmed name of each
        // input device currently reported by DryWetMidi. If the stored deviceName is not among
        // them, it is inserted at position 1 so the saved selection stays selectable. An empty
        // deviceName always matches the leading entry.
        get
        {
            var result = new AvaloniaList<string>();

            result.Add("");

            foreach (var device in InputDevice.GetAll())
            {
                result.Add(device.Name.Trim());
            }

            if (!result.Contains(deviceName))
                result.Insert(1, deviceName);

            return result;
        }
    }

    public AvaloniaList<MidiControlChange> ControlChanges => controlChanges;

    public AvaloniaList<MidiSpecialCommand> SpecialCommands => specialCommands;

    public AvaloniaList<MidiNote> Notes => notes;

    public MidiControlSet MIDI => ApplicationController.GetInstance().Context.WEControls.MIDI;

    public bool ContainsSomeNotes => notes.Count != 0;

    public bool ContainsSpecialCommands => specialCommands.Count != 0;

    /// <summary>
    /// take a control change for special type of command
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public MidiControlChange? FindControlChange(Type type)
    {
        // Matches the exact runtime type of the command, so subclasses of type do not match; the
        // first hit is returned.
        foreach (var cc in controlChanges)
        {
            if (cc.Command.GetType() == type)
               return cc;
        }

        return null;
    }

    // deactivate controller, clear notes and control changes
    public void ClearDevice()
    {
        // Fields are written directly, so no change notifications fire. Control change entries
        // stay in the list with their commands cleared in place, and special commands are left as
        // they are.
        isActive = false;
        this.deviceName = "";
        this.notes.Clear();
        foreach (var cc in ControlChanges)
        {
            cc.Command.Clear();
        }
    }

    public MidiDevice2 Duplicate()
    {
        var clone = new MidiDevice2();

        clone.CopyFrom(this);
        
        return clone;
    }

    /// <summary>
    /// Control changes are copied by position, replacing each of this device's entries with a clone
    /// of the source entry at the same index; notes and special commands from the source are
    /// appended as clones.
    /// </summary>
    public void CopyFrom(MidiDevice2 source)
    {
        // clear all commands in all currently existing notes and controla changes
        this.ClearDevice();
        
        // copy device name
        this.deviceName = source.deviceName;

        // copy  isEnabled
        this.isActive = source.isActive;

        //copy control changes
        for (int i = 0; i < controlChanges.Count; i++)
        {
            // The loop runs over this device's count, so the source must hold at least as many
            // control changes.
            var sourceCC = source.controlChanges[i];
            this.controlChanges[i] = sourceCC.Clone();                
        }

        // copy special commands
        foreach (var sourceSC in source.specialCommands)
            specialCommands.Add(sourceSC.Clone());

        //copy notes
        foreach (var sourceNote in source.notes)
            notes.Add(sourceNote.Clone());
    }

    /// <summary>
    /// find according command. Such as note or specialCommand by index
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public IEditCommand? GetCommandAt(int index)
    {
        // is it a note?
        if (index > -1 && index < notes.Count)
            return notes[index].Command;
        
        // is it a special command?
        if (index < notes.Count + specialCommands.Count)
            return specialCommands[index - notes.Count].Command;
        
        // we didn't find any command
        return null;
    }

    /// <summary>
    /// find index of command by command object
    /// </summary>
    /// <param name="command"></param>
    /// <returns></returns>
    public int IndexOfCommand(IEditCommand command)
    {
        // Indices follow the same layout as GetCommandAt: with three notes, the first special
        // command is index 3. The result is -1 when no entry holds the command.
        var index = 0;
        
        // is this control connected to any Note?
        foreach (var note in notes)
        {
            if (note.Command == command)
                return index;

            index++;
        }
            
        // is this control connected to any SpecialCommand?
        foreach (var sc in specialCommands)
        {
            if (sc.Command == command)
                return index;

            index++;
        }

        return -1;
    }

    /// <summary>
    /// Remove one trailing space from the text
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public string TrimTrailingSpace(string text)
    {
        // Only the last character is ever examined, so at most one space is removed: "Pad  "
        // becomes "Pad ". An empty string skips the loop and is returned unchanged.
        for (var i = 0; i < text.Length; i++)
        {
            if (text[text.Length - 1] == ' ')
            {
                return text[..^1];
            }
        }

        return text;
    }

    /// <summary>
    /// Just modify the command in the list of changes
    /// </summary>
    /// <param name="index"></param>
    /// <param name="cc"></param>
    public void ReplaceControlChange(int index, MidiControlChange cc)
    {
        // The existing entry is updated in place rather than replaced, and no change notification
        // is raised here.
        controlChanges[index].CopyFrom(cc);
    }

    public void AddNote(MidiNote note)
    {    
        notes.Add(note);

        // ContainsSomeNotes is derived from the list, so it has to be notified by hand after every
        // change to the list.
        this.RaisePropertyChanged(nameof(Notes));
        this.RaisePropertyChanged(nameof(ContainsSomeNotes));
    }

    public void InsertNote(int index, MidiNote note)
    {
        notes.Insert(index, note);
        
        this.RaisePropertyChanged(nameof(Notes));
        this.RaisePropertyChanged(nameof(ContainsSomeNotes));
    }

    public void RemoveNoteAt(int index)
    {
        notes.RemoveAt(index);
        
        this.RaisePropertyChanged(nameof(Notes));
        this.RaisePropertyChanged(nameof(ContainsSomeNotes));
    }

    public void ReplaceNote(int index, MidiNote note)
    {
        // Updated in place through ModifyThis, with no notifications.
        notes[index].ModifyThis(note);
    }

    public void AddSpecialCommand(MidiSpecialCommand command)
    {
        specialCommands.Add(command);

        this.RaisePropertyChanged(nameof(SpecialCommands));
        this.RaisePropertyChanged(nameof(ContainsSpecialCommands));
    }

    public void InsertSpecialCommand(int index, MidiSpecialCommand command)
    {
        specialCommands.Insert(index, command);
        
        this.RaisePropertyChanged(nameof(SpecialCommands));
        this.RaisePropertyChanged(nameof(ContainsSpecialCommands));
    }

    public void RemoveSpecialCommandAt(int index)
    {
        specialCommands.RemoveAt(index);

        this.RaisePropertyChanged(nameof(SpecialCommands));
        this.RaisePropertyChanged(nameof(ContainsSpecialCommands));
    }

    public void ReplaceSpecialCommand(int index, MidiSpecialCommand command)
    {
        specialCommands[index].ModifyThis(command);
    }

    public void CollectMatches(ref List<RenderItem> actionList, RenderState data)
    {
        // MidiNote is tested first; any other MidiSpecialCommandBase is checked against both
        // control changes and special commands, so one message can add several items.
        if (data is MidiNote note)
        {
            CollectNoteMatches(ref actionList, note);
        }
        else if (data is MidiSpecialCommandBase change)
        {
            CollectControlMatches(ref actionList, change);
            CollectSpecialMatches(ref actionList, change);
        }
    }

    public void CollectNoteMatches(ref List<RenderItem> actionList, MidiNote note)
    {
        foreach (var n in notes)
        {
            if (n.Address!=note.Address) 
                continue;

            // A note fires only when it is enabled and its on/off state equals the incoming one;
            // each hit gets its own clone of the command, leaving the stored command untouched.
            if (n.IsEnabled && (n.IsOn == note.IsOn))
                actionList.Add(new RenderItem(n, n.Command.Clone()));
        }
    }

    protected void CollectControlMatches(ref List<RenderItem> actionList, MidiSpecialCommandBase change)
    {
        foreach (var cc in controlChanges)
        {
            if (cc.Address!=change.Address) 
                continue;

            if (cc.IsEnabled)
            {
                // TestOption is called on the clone that goes into the RenderItem.
                var command = cc.Command.Clone();
            
                // The raw value is tried first, then the value scaled by the 7-bit MIDI maximum,
                // for example 64 becoming about 0.504; the else keeps it to at most one item per
                // control change.
                if (command.TestOption(0, change.Value))
                    actionList.Add(new RenderItem(cc, command));
                else if (command.TestOption(0, change.Value / 127.0))
                    actionList.Add(new RenderItem(cc, command));
            }
        }
    }

    protected void CollectSpecialMatches(ref List<RenderItem> actionList, MidiSpecialCommandBase change)
    {
        foreach (var sCommand in specialCommands)
        {
            if (sCommand.Address!=change.Address || !sCommand.IsEnabled)
                continue;

            // Each condition compares the incoming value with Parameter and ends with continue, so
            // only one test applies. With Parameter 100, a value of 120 fires only for Greatear,
            // and 100 fires only for Equal.
            if (sCommand.Condition == ControlCondition.Smaller)
            {
                if (change.Value < sCommand.Parameter)
                    actionList.Add(new RenderItem(sCommand, sCommand.Command.Clone()));
                    
                continue;
            }
            
            if (sCommand.Condition == ControlCondition.Equal)
            {
                if (change.Value == sCommand.Parameter)
                    actionList.Add(new RenderItem(sCommand, sCommand.Command.Clone()));
                
                continue;
            }

            if (sCommand.Condition == ControlCondition.Greatear && change.Value > sCommand.Parameter)
                actionList.Add(new RenderItem(sCommand, sCommand.Command.Clone()));
        }
    }
    
    /// <summary>
    /// Save this stuff to gwen XML file
    /// </summary>
    /// <param name="saveFile">our save file object</param>
    /// <param name="vendorNode">xml node to save this data</param>
    public void SaveToXml(XmlSaveFile saveFile, XmlElement vendorNode)
    {
        // Writes DeviceName and IsActive as text, followed by ControlChanges, Notes and
        // SpecialCommands containers with one child element per entry.
        XmlUtils.AppendElement(saveFile.XmlDoc, vendorNode, "DeviceName", deviceName);
        XmlUtils.AppendElement(saveFile.XmlDoc, vendorNode, "IsActive", isActive.ToString());

        var controlChangesNode = saveFile.XmlDoc.CreateElement("ControlChanges");
            
        foreach (var cc in controlChanges)
        {
            var ccNode = saveFile.XmlDoc.CreateElement("ControlChange");
            cc.SaveXml(saveFile, ccNode);
            controlChangesNode.AppendChild(ccNode);
        }
            
        vendorNode.AppendChild(controlChangesNode);

        var notesNode = saveFile.XmlDoc.CreateElement("Notes");

        foreach (var note in notes)
        {
            var noteNode = saveFile.XmlDoc.CreateElement("Note");
            note.SaveXml(saveFile, noteNode);
            notesNode.AppendChild(noteNode);
        }

        vendorNode.AppendChild(notesNode);

        var specialCommandsNode = saveFile.XmlDoc.CreateElement("SpecialCommands");

        foreach (var command in specialCommands)
        {
            var commandNode = saveFile.XmlDoc.CreateElement("SpecialCommand");
            command.SaveXml(saveFile, commandNode);
            specialCommandsNode.AppendChild(commandNode);
        }

        vendorNode.AppendChild(specialCommandsNode);
    }

    /// <summary>
    /// Load this stuff from XML node
    /// </summary>
    /// <param name="loadFile">our object to load file</param>
    /// <param name="vendorNode">xml node to load controller from</param>
    public void LoadFromXml(XmlLoadFile loadFile, XmlNode vendorNode)
    {
        // Clears first so notes loaded here are not appended to old ones; each TryToLoad helper
        // writes through ref straight into the field, and a true result means the node was
        // consumed.
        ClearDevice();

        foreach (XmlNode node in vendorNode.ChildNodes)
        {
            if (XmlUtils.TryToLoadString(node, "DeviceName", ref deviceName)) continue;

            if (XmlUtils.TryToLoadBool(node, "IsActive", ref isActive)) continue;

            if (node.Name == "ControlChanges")
            {
                var controlNum = 0;

                foreach (XmlNode childNode in node.ChildNodes)
                {
                    // Reading stops at the first child with a different name rather than skipping
                    // it, so even an XML comment node ends the list.
                    if (childNode.Name != "ControlChange") 
                        break;

                    // Loaded data fills only the existing slots in order, and any extra
                    // ControlChange elements are ignored.
                    if (controlNum == controlChanges.Count)
                        break;

                    var currentChange = controlChanges[controlNum++];
                    currentChange.LoadXml(loadFile, childNode);
                }
            }

            if (node.Name == "Notes")
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name != "Note") 
                        break;

                    var note = new MidiNote();

                    // A note is kept only when its LoadXml reports success.
                    if (note.LoadXml(loadFile, childNode))
                        notes.Add(note);
                }
            }

            if (node.Name == "SpecialCommands")
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name != "SpecialCommand") 
                        break;

                    var command = new MidiSpecialCommand();

                    // Special commands follow the same rule: only successful loads are added.
                    if (command.LoadXml(loadFile, childNode))
                        specialCommands.Add(command);
                }
            }
        }
    }
}
