/*
 * Holds one MIDI input device's bindings, which turn incoming MIDI messages into application
 * commands, and exposes them to the UI and the workspace XML file. There are three kinds of
 * binding: a fixed set of ten control-change slots, each tied to one command type, a list of note
 * bindings, and a list of special commands that compare a value against a threshold.
 * CollectMatchingCommands routes an incoming message to the matching collector, and each match
 * adds a clone of its command to the caller's list. The notes and then the special commands also
 * form one numbered command list. SaveToXml and LoadFromXml write and read the same element names,
 * and control changes are matched by position.
 */
global using MidiDevice2 = MidiDeviceMapping;
using System;
using System.Collections.Generic;
using System.Xml;
using LSS.Data.Controls;
using FenbeRa.Xml;
using Avalonia.Collections;
using ReactiveUI;
using Melanchall.DryWetMidi.Multimedia;

public sealed class MidiDeviceMapping : ReactiveUI.ReactiveObject
{
	string deviceName;
	bool isActive;
	// The fixed control-change slots, the same commands as the ArtNet and DMX input rows; disabled
	// and unaddressed until set or learned.
	Avalonia.Collections.AvaloniaList<MidiControlBinding> controlChanges = new()
	{
		new MidiControlBinding(new ChannelNumber(), false, new BrightnessCommand()),
		new MidiControlBinding(new ChannelNumber(), false, new SelectSceneAction3()),
		new MidiControlBinding(new ChannelNumber(), false, new SetSpeedAction()),
		new MidiControlBinding(new ChannelNumber(), false, new SetRedAction()),
		new MidiControlBinding(new ChannelNumber(), false, new GreenCommand()),
		new MidiControlBinding(new ChannelNumber(), false, new SetBlueCommand()),
		new MidiControlBinding(new ChannelNumber(), false, new SetWhiteAction()),
		new MidiControlBinding(new ChannelNumber(), false, new LSS.Commands.Controls.SelectBank()),
		new MidiControlBinding(new ChannelNumber(), false, new FadeDurationAction()),
		new MidiControlBinding(new ChannelNumber(), false, new LSS.Commands.Controls.ShowOverlayScene()),
	};
	/// <summary>
	/// Notes come first in the combined numbering used by GetCommandAt, IndexOfCommand and
	/// AllCommandsCount, and special commands follow them.
	/// </summary>
	Avalonia.Collections.AvaloniaList<MidiControlItem> notes = new();
	Avalonia.Collections.AvaloniaList<ControlBinding> specialCommands = new();
	/// <summary>
	/// The setter does nothing, so assigning Name has no effect. An empty device name shows as a
	/// placeholder.
	/// </summary>
	public string Name { get => DeviceName != "" ? DeviceName : "no MIDI device"; set { } }
	public string GuiTitle { get => DeviceName != "" ? DeviceName : "Not set"; }
	/// <summary>
	/// DeviceNameReadonly reads the same field, so both names are raised to keep bindings to either
	/// in step.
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
	/// Counts only notes and special commands, matching the index range of GetCommandAt, so the
	/// fixed control-change slots are not included.
	/// </summary>
	public int AllCommandsCount => notes.Count + specialCommands.Count;
	/// <summary>
	/// Builds a new list on each read: an empty "no device" entry first, then the trimmed names of
	/// all MIDI input devices present now.
	/// </summary>
	public AvaloniaList<string> AvailableDevices
	{
		get
		{
			Avalonia.Collections.AvaloniaList<string> s = new Avalonia.Collections.AvaloniaList<string>();
			s.Add("");
			foreach (Melanchall.DryWetMidi.Multimedia.InputDevice dev in Melanchall.DryWetMidi.Multimedia.InputDevice.GetAll())
				s.Add(dev.Name.Trim());

			// A stored device that is not connected is inserted just after the empty entry, so the
			// saved selection still appears in the list.
			if (!s.Contains(deviceName))
				s.Insert(1, deviceName);

			return s;
		}
	}
	public Avalonia.Collections.AvaloniaList<MidiControlBinding> ControlChanges => controlChanges;
	public Avalonia.Collections.AvaloniaList<ControlBinding> SpecialCommands => specialCommands;
	public Avalonia.Collections.AvaloniaList<MidiControlItem> Notes => notes;
	/// <summary>
	/// Reaches the application-wide MIDI device set through the ApplicationHost instance rather
	/// than holding its own reference.
	/// </summary>
	public MidiDeviceSet MIDI => ApplicationHost.GetInstance().Context.WEControls.MIDI;
	public bool ContainsSomeNotes => notes.Count != 0;
	public bool ContainsSpecialCommands => specialCommands.Count != 0;
	/// <summary>
	/// Compares exact runtime types, so a subclass of commandType does not match. Returns the first
	/// matching slot, or null if there is none.
	/// </summary>
	public MidiControlBinding FindControlChangeByCommandType(Type commandType)
	{
		foreach (MidiControlBinding binding in controlChanges)
			if (binding.Command.GetType() == commandType)
				return binding;

		return null;
	}
	// The names the workspace importer finds a control change and adds a note by.
	public MidiControlBinding GetControlChange(Type commandType) => FindControlChangeByCommandType(commandType);
	public void Add(MidiControlItem note) => AddNote(note);
	/// <summary>
	/// Writes the fields directly, so no property-change notifications are raised. The
	/// control-change slots stay in place, and only their commands are cleared.
	/// </summary>
	public void ClearAll()
	{
		isActive = false;
		deviceName = "";
		notes.Clear();
		specialCommands.Clear();
		foreach (MidiControlBinding binding in ControlChanges)
			binding.Command.Clear();
	}
	public MidiDeviceMapping Duplicate()
	{
		MidiDeviceMapping copy = new MidiDeviceMapping();
		copy.CopyFrom(this);
		return copy;
	}
	/// <summary>
	/// Assumes the source has at least as many control-change slots as this object, which holds
	/// because every instance starts with the same ten. Each slot is replaced by a clone and each
	/// note and special command is copied, so the two mappings share no binding objects.
	/// </summary>
	public void CopyFrom(MidiDeviceMapping source)
	{
		ClearAll();
		deviceName = source.deviceName;
		isActive = source.isActive;
		for (int i = 0; i < controlChanges.Count; i++)
		{
			MidiControlBinding binding = source.controlChanges[i];
			controlChanges[i] = binding.Clone();
		}
		foreach (ControlBinding command in source.specialCommands)
			specialCommands.Add(command.Duplicate());
		foreach (MidiControlItem note in source.notes)
			notes.Add(note.Clone());
	}
	/// <summary>
	/// Indexes the notes and then the special commands. With 3 notes and 2 special commands, index
	/// 4 gives specialCommands[1] and index 5 gives null.
	/// </summary>
	public CommandBase2 GetCommandAt(int index)
	{
		if (index < notes.Count)
			return notes[index].Command;
		else if (index < notes.Count + specialCommands.Count)
			return specialCommands[index - notes.Count].Command;
		return null;
	}
	/// <summary>
	/// Returns the position in the same combined numbering that GetCommandAt uses, or -1 if no
	/// binding holds this command.
	/// </summary>
	public int IndexOfCommand(CommandBase2 command)
	{
		int index = 0;
		foreach (MidiControlItem note in notes)
		{
			if (note.Command == command)
				return index;
			index++;
		}
		foreach (ControlBinding special in specialCommands)
		{
			if (special.Command == command)
				return index;
			index++;
		}
		return -1;
	}
	/// <summary>
	/// Removes at most one trailing space, because the loop returns on its first pass: "ab  "
	/// becomes "ab " and "" is returned unchanged.
	/// </summary>
	public string TrimTrailingSpace(string text)
	{
		for (int i = 0; i < text.Length; i++)
		{
			if (text[text.Length - 1] == ' ')
				return text.Substring(0, text.Length - 1);
		}
		return text;
	}
	/// <summary>
	/// Copies into the existing slot instead of swapping objects, so any reference to the slot
	/// stays valid and the slot order is kept.
	/// </summary>
	public void ReplaceControlChangeAt(int index, MidiControlBinding binding)
	{
		controlChanges[index].CopyFrom(binding);
	}
	/// <summary>
	/// Raises Notes and ContainsSomeNotes so views bound to the list's visibility update as well.
	/// InsertNote and RemoveNoteAt do the same.
	/// </summary>
	public void AddNote(MidiControlItem note)
	{
		notes.Add(note);
		this.RaisePropertyChanged(nameof(Notes));
		this.RaisePropertyChanged(nameof(ContainsSomeNotes));
	}
	public void InsertNote(int index, MidiControlItem note)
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
	/// <summary>
	/// Copies the new values into the existing note without raising any notification.
	/// </summary>
	public void ReplaceNoteAt(int index, MidiControlItem note)
	{
		notes[index].CopyFrom(note);
	}
	/// <summary>
	/// Raises SpecialCommands and ContainsSpecialCommands, as the note methods do.
	/// </summary>
	public void AddSpecialCommand(ControlBinding command)
	{
		specialCommands.Add(command);
		this.RaisePropertyChanged(nameof(SpecialCommands));
		this.RaisePropertyChanged(nameof(ContainsSpecialCommands));
	}
	public void InsertSpecialCommand(int index, ControlBinding command)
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
	/// <summary>
	/// Overwrites the existing entry's fields with CopyFields, so the list keeps the same object.
	/// </summary>
	public void ReplaceSpecialCommandAt(int index, ControlBinding command)
	{
		specialCommands[index].CopyFields(command);
	}
	/// <summary>
	/// Note messages are checked only against notes. BindableSetting messages are checked against
	/// both the control changes and the special commands, so one message can add entries from each.
	/// Any other message type adds nothing.
	/// </summary>
	public void CollectMatchingCommands(ref List<CommandEntry2> entries, XmlPersistableObject message)
	{
		if (message is MidiControlItem)
			CollectNoteMatches(ref entries, message as MidiControlItem);
		else if (message is BindableSetting)
		{
			CollectControlChangeMatches(ref entries, message as BindableSetting);
			CollectSpecialCommandMatches(ref entries, message as BindableSetting);
		}
	}
	/// <summary>
	/// A note matches only if it is enabled and has the same address and the same on/off state, so
	/// note-on and note-off can bind to different commands.
	/// </summary>
	public void CollectNoteMatches(ref List<CommandEntry2> entries, MidiControlItem message)
	{
		foreach (MidiControlItem note in notes)
			if (note.Address == message.Address)
				if (note.IsEnabled && note.IsOn == message.IsOn)
					entries.Add(new CommandEntry2(note, note.Command.Clone()));
	}
	/// <summary>
	/// The raw value is tried first, then the value scaled to 0–1. For example, 64 is tried as 64
	/// and then as 64/127.0 ≈ 0.504. At most one entry is added for each binding.
	/// </summary>
	protected void CollectControlChangeMatches(ref List<CommandEntry2> entries, BindableSetting message)
	{
		foreach (MidiControlBinding binding in controlChanges)
			if (binding.Address == message.Address)
				if (binding.IsEnabled)
				{
					CommandBase2 command = binding.Command.Clone();
					if (command.MatchesParameter(0, message.Value))
						entries.Add(new CommandEntry2(binding, command));
					else if (command.MatchesParameter(0, message.Value / 127.0))
						entries.Add(new CommandEntry2(binding, command));
				}
	}
	/// <summary>
	/// Less, Equal and Greatear compare the message value against the binding's Parameter. For
	/// example, with Parameter 100 and Greatear, a value of 101 matches and 100 does not. Any other
	/// condition adds nothing.
	/// </summary>
	protected void CollectSpecialCommandMatches(ref List<CommandEntry2> entries, BindableSetting message)
	{
		foreach (ControlBinding special in specialCommands)
			if (special.Address == message.Address && special.IsEnabled)
			{
				if (special.Condition == LSS.Data.Controls.ControlCondition.Less)
				{
					if (message.Value < special.Parameter)
						entries.Add(new CommandEntry2(special, special.Command.Clone()));
				}
				else if (special.Condition == LSS.Data.Controls.ControlCondition.Equal)
				{
					if (message.Value == special.Parameter)
						entries.Add(new CommandEntry2(special, special.Command.Clone()));
				}
				else if (special.Condition == LSS.Data.Controls.ControlCondition.Greatear)
				{
					if (message.Value > special.Parameter)
						entries.Add(new CommandEntry2(special, special.Command.Clone()));
				}
			}
	}
	/// <summary>
	/// The ControlChange elements are written in slot order, because LoadFromXml assigns them back
	/// by position.
	/// </summary>
	public void SaveToXml(FenbeRa.Xml.XmlSaveFile file, System.Xml.XmlElement element)
	{
		FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, element, "DeviceName", deviceName);
		FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, element, "IsActive", isActive.ToString());
		XmlElement controlChangesElement = file.XmlDoc.CreateElement("ControlChanges");
		XmlElement notesElement;
		foreach (MidiControlBinding binding in controlChanges)
		{
			XmlElement bindingElement = file.XmlDoc.CreateElement("ControlChange");
			binding.SaveXmlState(file, bindingElement);
			controlChangesElement.AppendChild(bindingElement);
		}
		element.AppendChild(controlChangesElement);
		notesElement = file.XmlDoc.CreateElement("Notes");
		foreach (MidiControlItem note in notes)
		{
			XmlElement noteElement = file.XmlDoc.CreateElement("Note");
			note.SaveXmlState(file, noteElement);
			notesElement.AppendChild(noteElement);
		}
		element.AppendChild(notesElement);
		XmlElement specialCommandsElement = file.XmlDoc.CreateElement("SpecialCommands");
		foreach (ControlBinding special in specialCommands)
		{
			XmlElement specialElement = file.XmlDoc.CreateElement("SpecialCommand");
			special.SaveXmlState(file, specialElement);
			specialCommandsElement.AppendChild(specialElement);
		}
		element.AppendChild(specialCommandsElement);
	}
	/// <summary>
	/// ClearAll runs first, so anything missing from the XML keeps its cleared value rather than a
	/// previous one.
	/// </summary>
	public void LoadFromXml(FenbeRa.Xml.XmlLoadFile file, System.Xml.XmlNode node)
	{
		ClearAll();
		foreach (XmlNode child in node.ChildNodes)
			if (FenbeRa.Xml.XmlUtils.TryToLoadString(child, "DeviceName", ref deviceName))
				continue;
			else if (FenbeRa.Xml.XmlUtils.TryToLoadBool(child, "IsActive", ref isActive))
				continue;
			else if (child.Name == "ControlChanges")
			{
				int index = 0;
				foreach (XmlNode item in child.ChildNodes)
				{
					// Fills the fixed slots in order. Loading stops at the first element with a
					// different name or once all ten slots are filled, and further entries are
					// ignored.
					if (item.Name != "ControlChange" || index == controlChanges.Count)
						break;
					MidiControlBinding binding = controlChanges[index++];
					binding.LoadXmlState(file, item);
				}
			}
			else if (child.Name == "Notes")
			{
				foreach (XmlNode item in child.ChildNodes)
				{
					// Stops at the first child that is not a Note. A note is added only if its
					// LoadXmlState reports success.
					if (item.Name != "Note")
						break;
					MidiControlItem note = new MidiControlItem();
					if (note.LoadXmlState(file, item))
						notes.Add(note);
				}
			}
			else if (child.Name == "SpecialCommands")
			{
				foreach (XmlNode item in child.ChildNodes)
				{
					if (item.Name != "SpecialCommand")
						break;
					ControlBinding special = new ControlBinding();
					if (special.LoadXmlState(file, item))
						specialCommands.Add(special);
				}
			}
	}

    // Names the MidiDevice2 callers use (joined from src/MidiDevice2.cs).
    public void ReplaceSpecialCommand(int index, MidiSpecialCommand command) => ReplaceSpecialCommandAt(index, command);
}
