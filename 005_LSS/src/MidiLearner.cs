global using LearningMidiController = MidiLearner;
using Avalonia.Collections;
using LSS.Commands.Controls.MIDIs;
using FenbeRa;
using FenbeRa.SystemUtils;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Multimedia;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A MIDI learn singleton class.
/// </summary>
public sealed class MidiLearner : ActionListBase
{
    private static MidiLearner instance;
    private AvaloniaList<MidiControlBinding> learningControlChange = new AvaloniaList<MidiControlBinding>();
    private AvaloniaList<MidiControlItem> learningNote = new AvaloniaList<MidiControlItem>();
    private AvaloniaList<ControlBinding> learningSpecialCommand = new AvaloniaList<ControlBinding>();

    // Local MIDI ports.
    private List<InputDevice> inputDevices = new List<InputDevice>();

    //Used with background callback to MTC Monitor
    private List<CommandEntry2> acns = new List<CommandEntry2>();

    /// <summary>
    /// Create the singleton instance.
    /// </summary>
    public MidiLearner()
    {
        // The event handlers lock on this static field and write through it, so incoming MIDI
        // always feeds the most recently constructed learner.
        instance = this;
    }

    public AvaloniaList<MidiControlBinding> LearningControlChanges
    {
        // The lock covers only reading the field. The caller receives the live list, not a copy.
        get { lock (this) { return this.learningControlChange; } }
    }

    public AvaloniaList<MidiControlItem> LearningNotes
    {
        get { lock (this) { return this.learningNote; } }
    }

    public AvaloniaList<ControlBinding> LearningSpecialCommands
    {
        get { lock (this) { return this.learningSpecialCommand; } }
    }

    public bool IsLearning
    {
        get
        {
            lock (this)
            {
                // Only control-change and note learning are counted, so a pending special-command
                // learn leaves this false.
                return this.learningControlChange.Count > 0 || this.learningNote.Count > 0;
            }
        }
    }

    public AvaloniaList<string> DeviceNames
    {
        get
        {
            lock (this)
            {
                // A new list is built on each read, so callers get a snapshot of the open port
                // names.
                AvaloniaList<string> devices = new AvaloniaList<string>();
                foreach (InputDevice device in this.inputDevices)
                {
                    devices.Add(device.Name);
                }
                return devices;
            }
        }
    }

    /// <summary>
    /// Ports are opened by UpdatePorts on every ApplyDelta, so nothing is needed here.
    /// </summary>
    public override void Start()
    {
    }

    /// <summary>
    /// Stop listening to all incoming MIDI and close all ports.
    /// </summary>
    public override void Stop()
    {
        lock (this)
        {
            foreach (InputDevice inputDevice in this.inputDevices)
            {
                // Only ports still listening are detached, but the list is emptied either way.
                if (inputDevice.IsListeningForEvents)
                {
                    inputDevice.EventReceived -= this.InputDevice_EventReceived;
                    inputDevice.StopEventsListening();
                }
            }
            this.inputDevices.Clear();
        }
    }

    /// <summary>
    /// Start and stop listeners as necessary.
    /// </summary>
    public override void ApplyDelta(ref List<CommandBase2> addTo, long executionDelay)
    {
        // The workspace read lock is taken before lock(this). The event handlers take the
        // workspace write lock and release it before locking the instance, so no thread ever holds
        // this lock while waiting on the workspace lock.
        using (LockManager.Instance.ReadLock())
        {
            lock (this)
            {
                // This runs on every cycle, so device changes in the MIDI and MTC tabs take effect
                // on the next delta.
                this.UpdatePorts();
                //Populate MIDI Input controls that are actively listening
                MtcShowGroup mtcControl = ApplicationHost.GetInstance().Context.WEControls.MTC;
                // The MTC shows add their pending records to the same list the event handlers
                // fill.
                mtcControl.CollectRecords(ref this.acns);
                this.RemoveDuplicates(this.acns);

                MainViewModel sc = ApplicationHost.GetInstance().Context;
                foreach (CommandEntry2 acnCommand in this.acns)
                {
                    // Learn entries are queued with a null source, so they skip the condition
                    // check and are always dispatched. Only entries bound to a control are
                    // filtered by CanBeAddedToContext.
                    if (acnCommand.Source != null && acnCommand.Source is ControlBinding)
                    {
                        if (acnCommand.Command.CanBeAddedToContext(sc))
                        {
                            addTo.Add(acnCommand.Command);
                        }
                    }
                    else
                    {
                        addTo.Add(acnCommand.Command);
                    }
                }
                // Emptied after dispatch so each entry is queued once. Handlers adding entries
                // lock the same instance, so none are lost between the loop and this call.
                this.acns.Clear();
            }
        }
    }

    /// <summary>
    /// Find all Midi ports on the device and open those that are enabled.
    /// </summary>
    private void UpdatePorts()
    {
        Workspace2 workspace = ApplicationHost.GetInstance().Context.Workspace;
        MidiDeviceSet miDIControl = workspace.WEControls.MIDI;
        MtcShowGroup mtcControl = workspace.WEControls.MTC;

        IEnumerable<InputDevice> devices = InputDevice.GetAll();
        bool listeningToNewDevice = false;

        try
        {
            //Build list of input device we need to be listening to.
            //Loop throug Active Input Devices in MIDI Control Tab
            List<InputDevice> inputDevicesToListenTo = new List<InputDevice>();
            foreach (var midiDevice in miDIControl.MidiDevices)
            {
                bool add = false;
                foreach (InputDevice inputDevice in this.inputDevices)
                {
                    // Only the port name is trimmed; the configured name is compared as is and
                    // case-sensitively. For example, a port reported as "Keys " matches a
                    // configured "Keys".
                    if (midiDevice.DeviceName == inputDevice.Name.Trim())
                    {
                        add = true;
                        break;
                    }
                }
                if (!add)
                {
                    InputDevice match = null;
                    foreach (InputDevice inputDevice in devices)
                    {
                        if (midiDevice.DeviceName == inputDevice.Name.Trim())
                        {
                            match = inputDevice;
                            break;
                        }
                    }
                    // A port named by more than one entry is added only once, for example when
                    // both a MIDI device and an MTC show use it.
                    if (match != null && !inputDevicesToListenTo.Contains(match))
                    {
                        inputDevicesToListenTo.Add(match);
                    }
                }
            }

            //Loop through Active Input Devices in MIDI Control Tab including those from MTC Shows
            foreach (var mtcDevice in mtcControl.MTCShows)
            {
                bool add = false;
                foreach (InputDevice inputDevice in this.inputDevices)
                {
                    if (mtcDevice.DeviceName == inputDevice.Name.Trim())
                    {
                        add = true;
                        break;
                    }
                }
                if (!add)
                {
                    InputDevice match = null;
                    foreach (InputDevice inputDevice in devices)
                    {
                        if (mtcDevice.DeviceName == inputDevice.Name.Trim())
                        {
                            match = inputDevice;
                            break;
                        }
                    }
                    if (match != null && !inputDevicesToListenTo.Contains(match))
                    {
                        inputDevicesToListenTo.Add(match);
                    }
                }
            }

            //Build list of devices we need to stoped listening to.
            List<InputDevice> inputDevicesToStopListenTo = new List<InputDevice>();
            // A port stays open while either the MIDI tab or an MTC show still names it.
            foreach (InputDevice inputDevice in this.inputDevices)
            {
                bool remove = true;
                foreach (var midiDevice in miDIControl.MidiDevices)
                {
                    if (midiDevice.DeviceName == inputDevice.Name.Trim())
                    {
                        remove = false;
                        break;
                    }
                }
                foreach (var midiDevice in mtcControl.MTCShows)
                {
                    if (midiDevice.DeviceName == inputDevice.Name.Trim())
                    {
                        remove = false;
                        break;
                    }
                }
                if (remove == true)
                {
                    inputDevicesToStopListenTo.Add(inputDevice);
                }
            }

            //Start Listeners
            foreach (InputDevice inputDevice in inputDevicesToListenTo)
            {
                inputDevice.StartEventsListening();
                inputDevice.EventReceived += this.InputDevice_EventReceived;
                this.inputDevices.Add(inputDevice);
            }

            //Stop Listeners
            foreach (InputDevice inputDevice in inputDevicesToStopListenTo)
            {
                // The handler is detached before the port stops, so it receives nothing further
                // from a port being removed.
                inputDevice.EventReceived -= this.InputDevice_EventReceived;
                inputDevice.StopEventsListening();
                this.inputDevices.Remove(inputDevice);
            }

            //Update Open Port List used by WE Editor
            if (inputDevicesToListenTo.Count > 0 || inputDevicesToStopListenTo.Count > 0)
            {
                listeningToNewDevice = true;
            }
        }
        catch (Exception ex)
        {
            // After any failure every port is closed and the list emptied. The next ApplyDelta
            // sees no open ports and reopens everything that is still configured.
            foreach (InputDevice inputDevice in this.inputDevices)
            {
                if (inputDevice.IsListeningForEvents)
                {
                    inputDevice.EventReceived -= this.InputDevice_EventReceived;
                    inputDevice.StopEventsListening();
                }
            }
            this.inputDevices.Clear();
        }

        if (listeningToNewDevice)
        {
            //Update Open Port List used by WE Editor
            UiDispatcher.PostWithWriteLock(new Action<object>(_ =>
            {
                this.RaisePropertyChanged("DeviceNames");
            }), null);
        }
    }

    /// <summary>
    /// MIDI input event listener.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void InputDevice_EventReceived(object sender, MidiEventReceivedEventArgs e)
    {
        // The cast goes to the DryWetMIDI device base type; only its Name is used, to match
        // configured mappings.
        MidiDevice device = (MidiDevice)sender;

        if (e.Event.EventType == MidiEventType.ControlChange)
        {
            ControlChangeEvent ev = e.Event as ControlChangeEvent;
            this.ProcessMidiCC(device,
                    new ChannelNumber()
                    {
                        Channel = (byte)(ev.Channel + 1),
                        Number = (byte)ev.ControlNumber
                    }
                    , (byte)ev.ControlValue);
        }
        else if (e.Event.EventType == MidiEventType.NoteOn)
        {
            NoteEvent ev = e.Event as NoteEvent;
            this.ProcessMidiNoteOn(device,
                    new ChannelNumber()
                    {
                        Channel = (byte)(ev.Channel + 1),
                        Number = (byte)ev.NoteNumber
                    });
        }
        else if (e.Event.EventType == MidiEventType.NoteOff)
        {
            NoteEvent ev = e.Event as NoteEvent;
            this.ProcessMidiNoteOff(device,
                    new ChannelNumber()
                    {
                        Channel = (byte)(ev.Channel + 1),
                        Number = (byte)ev.NoteNumber
                    });
        }
        // MIDI Time Code MTC Quarter Frame Messages
        // These Messages should only come from devices listed in MTC Tab
        else if (e.Event.EventType == MidiEventType.MidiTimeCode)
        {
            MidiTimeCodeEvent ev = e.Event as MidiTimeCodeEvent;

            // The cast relies on MessageKind sharing the numeric order of the library's timecode
            // components. Each component value is a 4-bit number, 0-15.
            this.ProcessMtcEvent(device, (MessageKind)ev.Component, (byte)ev.ComponentValue);
        }
    }

    /// <summary>
    /// Start learning a single control change.
    /// </summary>
    public void SetLearning(MidiControlBinding controlChange)
    {
        lock (this)
        {
            // Control-change and note learning are mutually exclusive, but special-command
            // learning is left as it is. If both are pending, ProcessMidiCC serves the
            // control-change learn first.
            this.learningControlChange.Clear();
            this.learningNote.Clear();
            this.learningControlChange.Add(controlChange);
        }
        // Notifications are posted to the UI thread after the lock is released.
        UiDispatcher.PostWithWriteLock(new Action<object>(this.OnControlsInvokedLC), null);
    }

    /// <summary>
    /// Start learning a list of control changes.
    /// </summary>
    public void SetLearning(IList<MidiControlBinding> controlChanges)
    {
        lock (this)
        {
            this.learningControlChange.Clear();
            this.learningNote.Clear();
            foreach (MidiControlBinding controlChange in controlChanges)
            {
                this.learningControlChange.Add(controlChange);
            }
        }
        UiDispatcher.PostWithWriteLock(new Action<object>(this.OnControlsInvokedLC), null);
    }

    /// <summary>
    /// Start learning a single note.
    /// </summary>
    public void SetLearning(MidiControlItem note)
    {
        lock (this)
        {
            this.learningControlChange.Clear();
            this.learningNote.Clear();
            this.learningNote.Add(note);
        }
        UiDispatcher.PostWithWriteLock(new Action<object>(this.OnControlsInvokedN), null);
    }

    /// <summary>
    /// Start learning a list of notes.
    /// </summary>
    public void SetLearning(IList<MidiControlItem> notes)
    {
        lock (this)
        {
            this.learningControlChange.Clear();
            this.learningNote.Clear();
            foreach (MidiControlItem note in notes)
            {
                this.learningNote.Add(note);
            }
        }
        UiDispatcher.PostWithWriteLock(new Action<object>(this.OnControlsInvokedN), null);
    }

    /// <summary>
    /// Start learning a single special command.
    /// </summary>
    public void SetLearning(ControlBinding specialCommand)
    {
        lock (this)
        {
            this.learningControlChange.Clear();
            this.learningNote.Clear();
            this.learningSpecialCommand.Clear();
            this.learningSpecialCommand.Add(specialCommand);
        }
        UiDispatcher.PostWithWriteLock(new Action<object>(this.OnControlsInvokedS), null);
    }

    /// <summary>
    /// Start learning a list of special commands.
    /// </summary>
    public void SetLearning(IList<ControlBinding> specialCommands)
    {
        lock (this)
        {
            this.learningControlChange.Clear();
            this.learningNote.Clear();
            this.learningSpecialCommand.Clear();
            foreach (ControlBinding specialCommand in specialCommands)
            {
                this.learningSpecialCommand.Add(specialCommand);
            }
        }
        UiDispatcher.PostWithWriteLock(new Action<object>(this.OnControlsInvokedS), null);
    }

    /// <summary>
    /// Stop learning a control change.
    /// </summary>
    public void RemoveLearning(MidiControlBinding controlChange)
    {
        lock (this)
        {
            // Removing one control change also cancels any note and special-command learning.
            this.learningControlChange.Remove(controlChange);
            this.learningNote.Clear();
            this.learningSpecialCommand.Clear();
        }
        UiDispatcher.PostWithWriteLock(new Action<object>(this.OnControlsRemovedLC), null);
    }

    /// <summary>
    /// Stop learning a note.
    /// </summary>
    public void RemoveLearning(MidiControlItem note)
    {
        lock (this)
        {
            this.learningControlChange.Clear();
            this.learningNote.Remove(note);
            this.learningSpecialCommand.Clear();
        }
        UiDispatcher.PostWithWriteLock(new Action<object>(this.OnControlsRemovedN), null);
    }

    /// <summary>
    /// Stop learning a special command.
    /// </summary>
    public void RemoveLearning(ControlBinding specialCommand)
    {
        lock (this)
        {
            this.learningControlChange.Clear();
            this.learningNote.Clear();
            this.learningSpecialCommand.Remove(specialCommand);
        }
        UiDispatcher.PostWithWriteLock(new Action<object>(this.OnControlsRemovedS), null);
    }

    /// <summary>
    /// Stop all learning.
    /// </summary>
    public void ClearLearning()
    {
        lock (this)
        {
            this.learningControlChange.Clear();
            this.learningNote.Clear();
            this.learningSpecialCommand.Clear();
        }
        UiDispatcher.PostWithWriteLock(new Action<object>(this.OnControlsCleared), null);
    }

    /// <summary>
    /// Find the active matching device port and add a Control Change from the midi command.
    /// </summary>
    /// <param name="device">MIDI Device</param>
    /// <param name="acnCommand">Channel and Number of Midi message</param>
    /// <param name="value">Value of Midi message</param>
    private void ProcessMidiCC(MidiDevice device, ChannelNumber acnCommand, int value)
    {
        List<MidiDeviceMapping> inputDevices = new List<MidiDeviceMapping>();

        // The mappings are copied under the workspace lock, and that lock is released before
        // lock(instance) is taken. Matching and collecting then run without holding the
        // configuration lock.
        using (LockManager.Instance.WriteLock())
        {
            foreach (var ip in ApplicationHost.GetInstance().Context.WEControls.MIDI.MidiDevices)
            {
                inputDevices.Add(ip);
            }
        }

        lock (instance)
        {
            foreach (var inputDevice in inputDevices)
            {
                //If midi comming in matches a configured device.
                if (inputDevice.DeviceName == device.Name.Trim())
                {
                    if (MidiLearner.instance.learningControlChange.Count > 0)
                    {
                        // Only the first pending binding is learned from each incoming message.
                        MidiControlBinding ip = MidiLearner.instance.learningControlChange[0];
                        // The index is -1 when the pending binding belongs to another device's
                        // mapping, so only the mapping that owns it records the learn.
                        int cci = inputDevice.ControlChanges.IndexOf(ip);
                        if (cci != -1)
                        {
                            MidiLearner.instance.acns.Add(new CommandEntry2(null, new LearnMIDIControlChange(cci, acnCommand)));
                        }
                    }
                    else if (MidiLearner.instance.learningSpecialCommand.Count > 0)
                    {
                        ControlBinding spec = MidiLearner.instance.learningSpecialCommand[0];
                        int cci = inputDevice.SpecialCommands.IndexOf(spec);
                        if (cci != -1)
                        {
                            MidiLearner.instance.acns.Add(new CommandEntry2(null, new LearnMIDISpecialCommand(cci, acnCommand)));
                        }
                    }
                    else if (inputDevice.IsActive)
                    {
                        inputDevice.CollectMatchingCommands(ref MidiLearner.instance.acns, new MidiControlBinding() { Address = acnCommand, Value = value });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Find the active matching device port and add a MIDI note from the midi command.
    /// </summary>
    /// <param name="device">MIDI Device</param>
    /// <param name="acnCommand">Channel and Number of Midi message</param>
    private void ProcessMidiNoteOn(MidiDevice device, ChannelNumber acnCommand)
    {
        List<MidiDeviceMapping> inputDevices = new List<MidiDeviceMapping>();

        using (LockManager.Instance.WriteLock())
        {
            foreach (var ip in ApplicationHost.GetInstance().Context.WEControls.MIDI.MidiDevices)
            {
                inputDevices.Add(ip);
            }
        }

        lock (instance)
        {
            foreach (var inputDevice in inputDevices)
            {
                //If midi comming in matches a configured device.
                if (inputDevice.DeviceName == device.Name.Trim())
                {
                    if (MidiLearner.instance.learningNote.Count > 0)
                    {
                        MidiControlItem note = MidiLearner.instance.learningNote[0];
                        int i = inputDevice.Notes.IndexOf(note);
                        if (i != -1)
                        {
                            MidiLearner.instance.acns.Add(new CommandEntry2(null, new LearnMIDINote(i, acnCommand)));
                        }
                    }
                    else if (inputDevice.IsActive)
                    {
                        inputDevice.CollectMatchingCommands(ref MidiLearner.instance.acns, new MidiControlItem() { Address = acnCommand, IsOn = true });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Find the active matching device port and add a MIDI note from the midi command.
    /// </summary>
    /// <param name="device">MIDI Device</param>
    /// <param name="acnCommand">Channel and Number of Midi message</param>
    private void ProcessMidiNoteOff(MidiDevice device, ChannelNumber acnCommand)
    {
        List<MidiDeviceMapping> inputDevices = new List<MidiDeviceMapping>();

        using (LockManager.Instance.WriteLock())
        {
            foreach (var ip in ApplicationHost.GetInstance().Context.WEControls.MIDI.MidiDevices)
            {
                inputDevices.Add(ip);
            }
        }

        lock (instance)
        {
            foreach (var inputDevice in inputDevices)
            {
                //If midi comming in matches a configured device.
                if (inputDevice.DeviceName == device.Name.Trim())
                {
                    // Note-offs are never learned, and while a note learn is pending they are not
                    // dispatched either.
                    if (inputDevice.IsActive && MidiLearner.instance.learningNote.Count == 0)
                    {
                        inputDevice.CollectMatchingCommands(ref MidiLearner.instance.acns, new MidiControlItem() { Address = acnCommand, IsOn = false });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Find the active matching device port and add a MTC quater frame message from the midi message.
    /// </summary>
    /// <param name="device">MIDI Device</param>
    /// <param name="component">MTC Quater Frame Component</param>
    /// <param name="value">Value (0-F)</param>
    private void ProcessMtcEvent(MidiDevice device, MessageKind component, int value)
    {
        List<MidiTimecodeSync> mtcInputDevices = new List<MidiTimecodeSync>();

        using (LockManager.Instance.WriteLock())
        {
            //Copy so they can be released while processing.
            foreach (var ip in ApplicationHost.GetInstance().Context.WEControls.MTC.MTCShows)
            {
                mtcInputDevices.Add(ip);
            }
        }

        lock (instance)
        {
            foreach (MidiTimecodeSync mtcInputDevice in mtcInputDevices)
            {
                // MTC is processed regardless of any pending learn. Only devices listed as MTC
                // shows are matched here, so quarter frames from other ports are dropped.
                if (mtcInputDevice.DeviceName == device.Name.Trim())
                {
                    if (mtcInputDevice.IsActive)
                    {
                        MessageEventArgs mtcCommand = new MessageEventArgs(component, value);
                        mtcInputDevice.ProcessTimecodeMessage(ref MidiLearner.instance.acns, mtcCommand);
                    }
                }
            }
        }

        return;
    }

    /// <summary>
    /// Raise a control invoked event from the UI thread.
    /// </summary>
    /// <param name="o"></param>
    private void OnControlsInvokedLC(object o)
    {
        // All four properties are raised, because every learning change may have cleared the other
        // lists.
        this.RaisePropertyChanged("LearningControlChanges");
        this.RaisePropertyChanged("LearningNotes");
        this.RaisePropertyChanged("LearningSpecialCommands");
        this.RaisePropertyChanged("IsLearning");
    }

    /// <summary>
    /// Raise a control invoked event from the UI thread.
    /// </summary>
    /// <param name="o"></param>
    private void OnControlsInvokedN(object o)
    {
        this.RaisePropertyChanged("LearningControlChanges");
        this.RaisePropertyChanged("LearningNotes");
        this.RaisePropertyChanged("LearningSpecialCommands");
        this.RaisePropertyChanged("IsLearning");
    }

    /// <summary>
    /// Raise a control invoked event from the UI thread.
    /// </summary>
    /// <param name="o"></param>
    private void OnControlsInvokedS(object o)
    {
        this.RaisePropertyChanged("LearningControlChanges");
        this.RaisePropertyChanged("LearningNotes");
        this.RaisePropertyChanged("LearningSpecialCommands");
        this.RaisePropertyChanged("IsLearning");
    }

    /// <summary>
    /// Raise a control invoked event from the UI thread.
    /// </summary>
    /// <param name="o"></param>
    private void OnControlsRemovedLC(object o)
    {
        this.RaisePropertyChanged("LearningControlChanges");
        this.RaisePropertyChanged("LearningNotes");
        this.RaisePropertyChanged("LearningSpecialCommands");
        this.RaisePropertyChanged("IsLearning");
    }

    /// <summary>
    /// Raise a control removed event from the UI thread. Note has been removed from learning.
    /// </summary>
    /// <param name="o"></param>
    private void OnControlsRemovedN(object o)
    {
        this.RaisePropertyChanged("LearningControlChanges");
        this.RaisePropertyChanged("LearningNotes");
        this.RaisePropertyChanged("LearningSpecialCommands");
        this.RaisePropertyChanged("IsLearning");
    }

    /// <summary>
    /// Raise a control removed event from the UI thread.
    /// </summary>
    /// <param name="o"></param>
    private void OnControlsRemovedS(object o)
    {
        this.RaisePropertyChanged("LearningControlChanges");
        this.RaisePropertyChanged("LearningNotes");
        this.RaisePropertyChanged("LearningSpecialCommands");
        this.RaisePropertyChanged("IsLearning");
    }

    /// <summary>
    /// Raise a control cleared invoked event from the UI thread.
    /// </summary>
    /// <param name="o"></param>
    private void OnControlsCleared(object o)
    {
        this.RaisePropertyChanged("LearningControlChanges");
        this.RaisePropertyChanged("LearningNotes");
        this.RaisePropertyChanged("LearningSpecialCommands");
        this.RaisePropertyChanged("IsLearning");
    }

    // Names the LearningMidiController callers use (joined from src/LearningMidiController.cs).
    public void CollectCommands(ref List<IEditCommand> timelines, long cursorMS) => ApplyDelta(ref timelines, cursorMS);
    public void SetLearningTarget(MidiControlChange controlChange) => SetLearning(controlChange);
    public void SetLearningNoteTargets(IList<MidiControlChange> controlChanges) => SetLearning(controlChanges);
    public void SetLearningNoteTarget(MidiNote note) => SetLearning(note);
    public void SetLearningNoteTargets(IList<MidiNote> notes) => SetLearning(notes);
    public void SetLearningSpecialTarget(MidiSpecialCommand command) => SetLearning(command);
    public void SetLearningNoteTargets(IList<MidiSpecialCommand> commands) => SetLearning(commands);
}
