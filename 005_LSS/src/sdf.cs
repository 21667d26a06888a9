/*
 * Makes MidiNote a project-wide alias for MidiControlItem. The file also defines a per-frame
 * collector that gathers commands from the active demo sequences, and a persistable button that
 * links a MIDI address to a command. DemoItemCollector.ApplyDelta advances each active demo to the
 * frame time under a read lock, removes duplicates and appends the resulting effects.
 * MidiControlItem setters raise change notifications for the property and for its read-only twin.
 * CommandIndex and MIDIDevice resolve through the application host's MIDI settings. LoadXmlState
 * resets the item first and succeeds only when a command was loaded.
 */
global using MidiNote = MidiControlItem;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class DemoItemCollector : ActionListBase
{
    /// <summary>
    /// Start and Stop do nothing, because the collector keeps no state between frames.
    /// </summary>
    public override void Start()
    {
    }

    public override void Stop()
    {
    }

    public override void ApplyDelta( ref List<CommandBase2> aList, long aFrameTime )
    {
        // The read lock covers reading the demo control, advancing the demos and copying their
        // effects.
        using ( LockManager.Instance.ReadLock() ) {
            DemoControl2 vDemoCtrl = ApplicationHost.GetInstance().Context.Workspace.WEControls.DemoControl;
            List<CommandEntry2> vList = new List<CommandEntry2>();

            foreach (DemoSequence vDemo in vDemoCtrl.Demos) {
                if (vDemo.IsActive)
                    vDemo.Advance(ref vList, new TimeStamp(aFrameTime));
            }

            // Duplicates are removed from the collected entries before any effect reaches aList.
            RemoveDuplicates(vList);

            // Effects are appended without clearing aList, so entries the caller already added
            // stay in place.
            foreach (CommandEntry2 vISE in vList)
                aList.Add(vISE.Effect);
        }
    }
}

/// <summary>
/// Represents a button that can be linked to a MIDI note.
/// </summary>
public sealed class MidiControlItem : XmlPersistableObject
{
    private ChannelNumber _address;
    private bool _isOn;
    private bool _isEnabled;
    private CommandBase2 _command;

    public MidiControlItem()
    {
        _address = new ChannelNumber();
        // Defaults are on, disabled and no command, the same values ResetToDefaults sets.
        _isOn = true;
        _isEnabled = false;
        _command = null;
    }

    public MidiControlItem( ChannelNumber aAddress, bool aIsOn, bool aIsEnabled, CommandBase2 aCommand )
    {
        _address = aAddress;
        _isOn = aIsOn;
        _isEnabled = aIsEnabled;
        _command = aCommand;
    }

    public ChannelNumber Address
    {
        get => _address;
        set {
            // Returns early on an equal value so that no notification fires; otherwise
            // AddressReadonly is notified too, because it mirrors the same field.
            if (_address == value) return;
            _address = value;
            this.RaisePropertyChanged(nameof(Address));
            this.RaisePropertyChanged(nameof(AddressReadonly));
        }
    }

    public ChannelNumber AddressReadonly => _address;

    public bool IsOn
    {
        get => _isOn;
        set {
            if (_isOn == value) return;
            _isOn = value;
            this.RaisePropertyChanged(nameof(IsOn));
            this.RaisePropertyChanged(nameof(IsOnReadonly));
        }
    }

    public bool IsOnReadonly => _isOn;

    /// <summary>
    /// Maps the on state to 0 and the off state to 1.
    /// </summary>
    public int MessageIndex => !_isOn ? 1 : 0;

    public bool IsEnabled
    {
        get => _isEnabled;
        set {
            if (_isEnabled == value) return;
            _isEnabled = value;
            this.RaisePropertyChanged(nameof(IsEnabled));
            this.RaisePropertyChanged(nameof(IsEnabledReadonly));
        }
    }

    public bool IsEnabledReadonly => _isEnabled;

    public CommandBase2 Command
    {
        get => _command;
        set {
            // Assigning a command of the same runtime type as the current one is ignored, so a
            // differently configured command of that type does not replace it; assigning null over
            // null is also a no-op.
            if (ReferenceEquals(_command, value) || (_command is not null && value is not null && _command.GetType() == value.GetType())) return;
            _command = value;
            this.RaisePropertyChanged(nameof(Command));
            this.RaisePropertyChanged(nameof(CommandIndex));
        }
    }

    public int CommandIndex
    {
        get {
            // Matches by runtime type against SupportedCommands and returns the first position
            // found; it returns -1 when there is no command or its type is not listed.
            if (_command is null) return -1;

            var vCommands = ApplicationHost.GetInstance().Context.WEControls.MIDI.SupportedCommands;
            for (int i = 0; i < vCommands.Count; i++) {
                var vCommand = vCommands[i];
                if (vCommand.GetType() == _command.GetType())
                    return i;
            }
            return -1;
        }
    }

    public MidiDeviceMapping MIDIDevice
    {
        get {
            MidiDeviceSet vMidi = ApplicationHost.GetInstance().Context.WEControls.MIDI;
            // Returns the first device whose Notes contains this item, or null when no device
            // holds it.
            foreach (MidiDeviceMapping vDevice in vMidi.MidiDevices) {
                if (vDevice.Notes.Contains(this))
                    return vDevice;
            }
            return null;
        }
    }

    public override void SaveXmlState( XmlSaveFile aFile, XmlElement aElement )
    {
        // Booleans are written with bool.ToString, which gives "True" or "False".
        XmlUtils.AppendElement(aFile.XmlDoc, aElement, "IsOn", _isOn.ToString());
        XmlUtils.AppendElement(aFile.XmlDoc, aElement, "IsEnabled", _isEnabled.ToString());
        XmlElement vAddress = aFile.XmlDoc.CreateElement("Address");
        _address.SaveAttributes(aFile, vAddress);
        aElement.AppendChild(vAddress);
        PluginUtils.SavePlugin("Command", _command, aFile, aElement);
    }

    public override bool LoadXmlState( XmlLoadFile aFile, XmlNode aNode )
    {
        // Resetting first means any child element that is missing leaves its default value in
        // place.
        ResetToDefaults();

        foreach (XmlNode vNode in aNode.ChildNodes) {
            // Each child is tried in turn as IsOn, then IsEnabled, then Address, and finally as
            // the Command plugin.
            if (XmlUtils.TryToLoadBool(vNode, "IsOn", ref _isOn) || XmlUtils.TryToLoadBool(vNode, "IsEnabled", ref _isEnabled))
                continue;

            if (vNode.Name == "Address") {
                _address.LoadAttributes(aFile, vNode);
                continue;
            }

            if (PluginUtils.TryToLoadPlugin("Command", aFile, vNode, typeof(CommandBase2), Assembly.GetExecutingAssembly(), out IPlugin vPlugin))
                _command = (CommandBase2)vPlugin;
        }

        // Loading reports failure when no command plugin was found, even if the other fields
        // loaded.
        return _command is not null;
    }

    public void ResetToDefaults()
    {
        _address = new ChannelNumber();
        _isOn = true;
        _isEnabled = false;
        _command = null;
    }

    /// <summary>
    /// Creates a duplicate copy of this MIDI control item
    /// </summary>
    /// <returns>A new MidiControlItem object with the same property values</returns>
    public MidiControlItem Clone()
    {
        MidiControlItem vRes = new();
        // CopyFrom goes through the setters, so the new item raises change notifications and
        // receives a cloned command.
        vRes.CopyFrom(this);
        return vRes;
    }

    // The name the workspace importer copies a note by before giving the copy another action.
    public MidiControlItem ConvertToEqualDerivative() => Clone();

    public void CopyFrom( MidiControlItem aSrc )
    {
        this.Address = aSrc._address;
        this.IsOn = aSrc._isOn;
        this.IsEnabled = aSrc._isEnabled;
        // The source command is cloned rather than shared. On an item that already holds a command
        // of the same type, the Command setter keeps the existing command.
        this.Command = aSrc._command?.Clone();
    }
}
