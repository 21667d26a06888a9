/*
 * Holds an ordered list of MIDI devices as one command set and exposes all their commands through
 * a single flat index: the first device's commands come first, then the next device's, and so on.
 * Clone, CopyFrom and LoadXml each clear the list and rebuild it, either from each source device's
 * Duplicate or from fresh devices read from MIDIDevice child elements. For rendering, each device
 * adds its own matches to the shared list of render items.
 */
using System.Collections.Generic;
using System.Xml;
using Avalonia.Collections;
using ReactiveUI;
using FenbeRa.Xml;

public sealed class MidiControlSet : ControlCommandSet {

	IAvaloniaList<MidiDevice2> midiDevices = new AvaloniaList<MidiDevice2>();
	public MidiControlSet() {

	}

	public override string TypeName {
		get { return "MIDI"; }
	}

	public string DefaultName {
		get { return "MIDI"; }
	}

	public IAvaloniaList<MidiDevice2> MidiDevices {
		get {
			return midiDevices;
		}
	}

	public override void ClearAll() {
		midiDevices.Clear();
	}

	public override ControlCommandSet Clone() {
		MidiControlSet ni = new MidiControlSet();
		ni.CopyFrom(this);
		return ni;
	}

	/// <summary>
	/// The direct cast throws InvalidCastException when action is not a MidiControlSet.
	/// </summary>
	public override void CopyFrom(ControlCommandSet action) {
		ClearAll();
		MidiControlSet ni = (MidiControlSet)action;
		foreach (MidiDevice2 mi in ni.MidiDevices) {
			this.midiDevices.Add(mi.Duplicate());
		}
	}

	/// <summary>
	/// Walks the devices and adds each one's AllCommandsCount to offset; e.g. with devices of 3 and
	/// 5 commands, index 4 falls in the second device and returns its command at 4 - 3 = 1.
	/// Negative or too large indices return null.
	/// </summary>
	public override IEditCommand GetCommand(int index) {
		int offset = 0;
		foreach (MidiDevice2 mi in midiDevices) {
			if (offset <= index && index < offset + mi.AllCommandsCount)
				return mi.GetCommandAt(index - offset);
			offset += mi.AllCommandsCount;
		}
		return null;
	}

	/// <summary>
	/// Reverses GetCommand: the device-local index plus the command counts of all preceding
	/// devices, or -1 when no device holds the command.
	/// </summary>
	public override int IndexOfCommand(IEditCommand command) {
		int offset = 0;
		foreach (MidiDevice2 mi in midiDevices) {
			int index = mi.IndexOfCommand(command);
			if (index != -1)
				return offset + index;
			offset += mi.AllCommandsCount;
		}
		return -1;
	}

	public void AddDevice(MidiDevice2 device) {
		midiDevices.Add(device);
		// A MidiDevices change is raised after each add, insert or remove, but not by ClearAll,
		// CopyFrom or LoadXml.
		this.RaisePropertyChanged("MidiDevices");
	}

	public void InsertDevice(int index, MidiDevice2 device) {
		midiDevices.Insert(index, device);
		this.RaisePropertyChanged("MidiDevices");
	}

	public void RemoveDeviceAt(int index) {
		midiDevices.RemoveAt(index);
		this.RaisePropertyChanged("MidiDevices");
	}

	public override void ReadCommands(ref List<RenderItem> items, RenderState state) {
		// Nothing is collected while the application has no rendering context.
		if (ApplicationController.GetInstance().Context.RenderingContext == null)
			return;
		foreach (MidiDevice2 midiMi in midiDevices) {
			midiMi.CollectMatches(ref items, state);
		}
	}

	/// <summary>
	/// Writes Midi stuff
	/// </summary>
	/// <param name="xf"></param>
	/// <param name="xmlAction"></param>
	public override void SaveXml(XmlSaveFile xf, XmlElement xmlAction) {
		XmlElement output;
		foreach (MidiDevice2 mi in midiDevices) {
			// Each device is written into its own MIDIDevice element under xmlAction; LoadXml
			// reads back only children with that name and skips all others.
			output = xf.XmlDoc.CreateElement("MIDIDevice");
			mi.SaveToXml(xf, output);
			xmlAction.AppendChild(output);
		}
	}

	/// <summary>
	/// Loads LSS save file
	/// </summary>
	/// <param name="xf">XML file reader</param>
	/// <param name="actionElement">Root element for this action</param>
	public override void LoadXml(XmlLoadFile xf, XmlNode actionElement) {
		ClearAll();
		foreach (XmlNode outputNode in actionElement.ChildNodes) {
			if (outputNode.Name != "MIDIDevice") continue;
			MidiDevice2 mi = new MidiDevice2();
			mi.LoadFromXml(xf, outputNode);
			midiDevices.Add(mi);
		}
	}
}
