/*
 * Listens to MIDI input ports whose names match the workspace's configured MIDI devices and MTC
 * shows, and turns incoming control change, note and timecode events into render items queued in a
 * shared list. The device callbacks copy the configured devices under the global write lock,
 * release it, and then, under a lock on the static Instance, either record a learn command for the
 * first learning target or let each active matching device process the event. CollectCommands
 * takes the global read lock and then the instance lock. It first reconciles which ports are open,
 * adds the MTC show renders, passes queued items to the caller's list and empties the queue. The
 * Set, Remove and Clear methods replace the learning target lists under the instance lock and then
 * post property-change notices for all four learning properties.
 */
using System.Collections.Generic;
using Avalonia.Collections;
using Melanchall.DryWetMidi.Multimedia;
using LSS.Commands.Controls.MIDIs;
using Melanchall.DryWetMidi.Core;
using ReactiveUI;

public sealed class LearningMidiController : ControlSourceBase
{
    /// <summary>
    /// Set by every constructor call. The device callbacks lock and write through this field rather
    /// than through this.
    /// </summary>
    private static LearningMidiController Instance;

    /// <summary>
    /// While this list is non-empty, a control change from a matching device records a learn
    /// command for its first entry instead of being processed normally.
    /// </summary>
    private AvaloniaList<MidiControlChange> learningControlChanges = new();
    /// <summary>
    /// While this list is non-empty, note-on creates a learn command for its first entry, and
    /// note-off is not processed at all.
    /// </summary>
    private AvaloniaList<MidiNote> learningNotes = new();
    /// <summary>
    /// Consulted by ControlChange only when learningControlChanges is empty; note events never look
    /// at it.
    /// </summary>
    private AvaloniaList<MidiSpecialCommand> learningSpecialCommands = new();
    /// <summary>
    /// Ports that currently have DeviceOnEventReceived attached. Entries are added and removed only
    /// by UpdateDevices and StopListening.
    /// </summary>
    private List<InputDevice> inputDevices = new();
    /// <summary>
    /// Queue filled by the event callbacks and by MtcShowCollection.RenderShows, then drained by
    /// CollectCommands. It is passed by ref so device processors can append to it directly.
    /// </summary>
    private List<RenderItem> commands = new();

    public LearningMidiController()
    {
        Instance = this;
    }

    /// <summary>
    /// Returns the live list, not a copy. The lock covers only the read of the field, so callers
    /// who iterate it afterwards do so outside the lock.
    /// </summary>
    public AvaloniaList<MidiControlChange> LearningControlChanges { get { lock (this) { return learningControlChanges; } } }
    public AvaloniaList<MidiNote> LearningNotes { get { lock (this) { return learningNotes; } } }
    public AvaloniaList<MidiSpecialCommand> LearningSpecialCommands { get { lock (this) { return learningSpecialCommands; } } }

    public bool IsLearning
    {
        get
        {
            lock (this)
            {
                // Special command targets are not counted, so this is false while only a special
                // command is being learned.
                return learningControlChanges.Count > 0 || learningNotes.Count > 0;
            }
        }
    }

    public AvaloniaList<string> DeviceNames
    {
        get
        {
            lock (this)
            {
                // A new list is built on each read, so a binding receives a snapshot.
                // UpdateDevices posts a DeviceNames change whenever ports are opened or closed.
                AvaloniaList<string> rv = new();

                foreach (InputDevice device in inputDevices)
                {
                    rv.Add(device.Name);
                }

                return rv;
            }
        }
    }


    public override void OnInitialized()
    {
    }

    /// <summary>
    /// Detaches every open port. Ports are reopened on the next CollectCommands, because
    /// UpdateDevices starts from the now empty list.
    /// </summary>
    public override void StopListening()
    {
        lock (this)
        {
            foreach (InputDevice device in inputDevices)
            {
                // Only ports still listening are unsubscribed and stopped, but every entry is
                // dropped from the list.
                if (device.IsListeningForEvents)
                {
                    device.EventReceived -= DeviceOnEventReceived;
                    device.StopEventsListening(); 
                }
            }
            inputDevices.Clear();
        }
    }

    public override void CollectCommands(ref List<IEditCommand> timelines, long cursorMS)
    {
        // The global read lock is taken before the instance lock. The callbacks release the global
        // lock before they take the instance lock, so neither path holds both in the opposite
        // order.
        FenbeRa.SystemUtils.DisposableLock2 ulock = FenbeRa.SystemUtils.LockManager.Instance.ReadLock();
        try
        {
            lock (this)
            {
                // Reconciliation runs on every collect, so a renamed or added device in the
                // configuration takes effect at the next cycle.
                this.UpdateDevices();

                MtcShowCollection mtcHandler = ApplicationController.GetInstance().Context.WEControls.MTC;
                // MTC show renders are appended to the same queue the callbacks fill, and the
                // combined queue is then passed on together.
                mtcHandler.RenderShows(ref commands);
                this.AddCommandsToTimelines(commands);

                ActionContext engine = ApplicationController.GetInstance().Context;

                foreach (RenderItem command in this.commands)
                {
                    // Items whose command is a MidiSpecialCommand are forwarded only when
                    // IsSystemCommand accepts them for the current context. Every other item is
                    // forwarded, including those whose Command is null.
                    if (command.Command != null && command.Command is MidiSpecialCommand)
                    {
                        if (command.MIDICommand.IsSystemCommand(engine))
                        {
                            timelines.Add(command.MIDICommand);
                        }
                    }
                    else
                    {
                        timelines.Add(command.MIDICommand);
                    }
                }
                // Cleared while the instance lock is still held, so events that arrive during
                // collection wait and land in the next cycle.
                commands.Clear();
            }
        }
        finally
        {
            ulock?.Dispose();
        }
    }

    /// <summary>
    /// Matches configured names against each port name with surrounding whitespace trimmed, using
    /// an exact, case-sensitive comparison. For example, a configured "Keys" matches a port
    /// reported as "Keys " but not one reported as "keys".
    /// </summary>
    private void UpdateDevices()
    {
        Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;
        MidiControlSet controller = workspace.WEControls.MIDI;
        MtcShowCollection mtcHandler = workspace.WEControls.MTC;
        // The available ports are read once per call, so every lookup below uses the same list.
        ICollection<InputDevice> availableDevices = InputDevice.GetAll();
        bool devicesChanged = false;
        try
        {
            // Available ports whose name some MIDI device configuration wants but that are not
            // open yet. The Contains checks keep one entry when several configurations name the
            // same port.
            List<InputDevice> desiredDevices = new();

            foreach (MidiDevice2 instr in
                controller.MidiDevices)
            {
                bool contains = false;

                foreach (InputDevice device in inputDevices)
                {
                    if (instr.DeviceName == device.Name.Trim())
                    {
                        contains = true;
                        break;
                    }
                }
                if (!contains)
                {
                    InputDevice? d = null;

                    foreach (InputDevice device in availableDevices)
                    {
                        if (instr.DeviceName == device.Name.Trim())
                        {
                            d = device;
                            break;
                        }
                    }

                    if (d != null)
                    {
                        // if we found a matching device by name, 
                        // and it is not in our desired new device list yet, add it
                        if (!desiredDevices.Contains(d))
                        {
                            desiredDevices.Add(d);
                        }
                    }
                }
            }

            // the same for the mtc devices

            foreach (MtcShowSettings show in mtcHandler.MTCShows)
            {
                bool contains = false;

                foreach (InputDevice device in inputDevices)
                {
                    if (show.DeviceName == device.Name.Trim())
                    {
                        contains = true;
                        break;
                    }
                }

                if (!contains)
                {
                    InputDevice? d = null;

                    foreach (InputDevice device in availableDevices)
                    {
                        if (show.DeviceName == device.Name.Trim())
                        {
                            d = device;
                            break;
                        }
                    }

                    if (d != null)
                    {
                        // if we found a matching device by name, 
                        // and it is not in our desired new device list yet, add it
                        if (!desiredDevices.Contains(d))
                        {
                            desiredDevices.Add(d);
                        }
                    }
                }
            }

            //now find out devices that have to be ended and
            // put them into a list

            List<InputDevice> desiredEndDevices = new();

            foreach (InputDevice device in inputDevices)
            {
                bool contains = false;

                foreach (MidiDevice2 instr in
                controller.MidiDevices)
                {
                    if (instr.DeviceName == device.Name.Trim())
                    {
                        contains = true;
                        break;
                    }
                }

                foreach (MtcShowSettings show in mtcHandler.MTCShows)
                {
                    if (show.DeviceName == device.Name.Trim())
                    {
                        contains = true;
                        break;
                    }
                }

                if (!contains)
                {
                    desiredEndDevices.Add(device);
                }
            }

            foreach (InputDevice device in desiredDevices)
            {
                // Each new port is started, subscribed and recorded, so StopListening and later
                // reconciliations can find it.
                device.StartEventsListening();
                device.EventReceived += DeviceOnEventReceived;
                inputDevices.Add(device);
            }

            foreach (InputDevice device in desiredEndDevices)
            {
                // The handler is detached before listening stops, and the port is then forgotten.
                device.EventReceived -= DeviceOnEventReceived;
                device.StopEventsListening(); 
                inputDevices.Remove(device);
            }

            // A notice is needed only if at least one port was opened or closed.
            if (desiredDevices.Count > 0 || desiredEndDevices.Count > 0)
            {
                devicesChanged = true;
            }

        }
        catch (System.Exception)
        {
            // if something goes wrong, we will
            // remove all devices!
            foreach (InputDevice device in inputDevices)
            {
                // Any failure detaches every port still listening and empties the list, so the
                // next call reopens all configured ports from scratch.
                if (device.IsListeningForEvents)
                {
                    device.EventReceived -= DeviceOnEventReceived;
                    device.StopEventsListening(); 
                }
            }
            inputDevices.Clear();
        }

        if (devicesChanged)
        {
            // Raised through UiDispatcher rather than directly, because this runs on the
            // collecting thread.
            UiDispatcher.Post2((a) =>
            {
                this.RaisePropertyChanged(nameof(DeviceNames));
            }, null);
        }

    }

    private void DeviceOnEventReceived(object? sender, MidiEventReceivedEventArgs e)
    {
        // The sender is the port, and its trimmed Name is what the handlers compare against
        // configured device names.
        MidiDevice device = (MidiDevice)sender!;

        if (e.Event.EventType == MidiEventType.ControlChange)
        {
            ControlChangeEvent ccEvent = (ControlChangeEvent)e.Event;

            // The 0-based wire channel becomes 1-based, so MIDI channel 0 becomes Channel 1. The
            // control value is passed along with the address.
            this.ControlChange(device,
                new ChannelAddress { Channel = ccEvent.Channel + 1, Number = (byte)ccEvent.ControlNumber }, (byte)ccEvent.ControlValue);
        }
        else if (e.Event.EventType == MidiEventType.NoteOn)
        {
            // Only channel and note number are forwarded; velocity is dropped.
            NoteEvent noteEvent = (NoteEvent)e.Event;

            this.NoteOn(device,
                new ChannelAddress { Channel = noteEvent.Channel + 1, Number = (byte)noteEvent.NoteNumber });
        }
        else if (e.Event.EventType == MidiEventType.NoteOff)
        {
            NoteEvent noteEvent = (NoteEvent)e.Event;

            this.NoteOff(device,
                new ChannelAddress { Channel = noteEvent.Channel + 1, Number = (byte)noteEvent.NoteNumber });
        }
        else if (e.Event.EventType == MidiEventType.MidiTimeCode)
        {
            // A quarter-frame component is cast to MessageKind and passed with its value. Event
            // types not handled above are ignored.
            MidiTimeCodeEvent timeCodeEvent =
                (MidiTimeCodeEvent)e.Event;

            this.MTC(device, (MessageKind)timeCodeEvent.Component, timeCodeEvent.ComponentValue);
        }
    }

    // learn

    public void SetLearningTarget(MidiControlChange controlChange)
    {
        // Control change and note targets are replaced by this one. Special targets stay, but
        // ControlChange checks control change targets first, so this one wins.
        lock (this)
        {
            learningControlChanges.Clear();
            learningNotes.Clear();
            learningControlChanges.Add(controlChange);
        }

        // Posted after the lock is released, raising all four properties whichever list changed.
        UiDispatcher.Post2((a) =>
        {
            this.RaisePropertyChanged(nameof(LearningControlChanges));
            this.RaisePropertyChanged(nameof(LearningNotes));
            this.RaisePropertyChanged(nameof(LearningSpecialCommands));
            this.RaisePropertyChanged(nameof(IsLearning));
        }, null);
    }

    /// <summary>
    /// Only the first entry is used when a control change arrives; the others wait until earlier
    /// ones are removed.
    /// </summary>
    public void SetLearningNoteTargets(IList<MidiControlChange> controlChanges)
    {
        lock (this)
        {
            learningControlChanges.Clear();
            learningNotes.Clear();
            foreach (MidiControlChange controlChange in controlChanges)
            {
                learningControlChanges.Add(controlChange);
            }
        }

        UiDispatcher.Post2((a) =>
        {
            this.RaisePropertyChanged(nameof(LearningControlChanges));
            this.RaisePropertyChanged(nameof(LearningNotes));
            this.RaisePropertyChanged(nameof(LearningSpecialCommands));
            this.RaisePropertyChanged(nameof(IsLearning));
        }, null);
    }

    public void SetLearningNoteTarget(MidiNote note)
    {
        lock (this)
        {
            // Special targets are left in place, so a control change would still learn the special
            // target while this note is the note target.
            learningControlChanges.Clear();
            learningNotes.Clear();
            learningNotes.Add(note);
        }

        UiDispatcher.Post2((a) =>
        {
            this.RaisePropertyChanged(nameof(LearningControlChanges));
            this.RaisePropertyChanged(nameof(LearningNotes));
            this.RaisePropertyChanged(nameof(LearningSpecialCommands));
            this.RaisePropertyChanged(nameof(IsLearning));
        }, null);
    }

    public void SetLearningNoteTargets(IList<MidiNote> notes)
    {
        lock (this)
        {
            // Fills the note list; NoteOn learns only its first entry.
            learningControlChanges.Clear();
            learningNotes.Clear();
            foreach (MidiNote note in notes)
            {
                learningNotes.Add(note);
            }
        }

        UiDispatcher.Post2((a) =>
        {
            this.RaisePropertyChanged(nameof(LearningControlChanges));
            this.RaisePropertyChanged(nameof(LearningNotes));
            this.RaisePropertyChanged(nameof(LearningSpecialCommands));
            this.RaisePropertyChanged(nameof(IsLearning));
        }, null);
    }

    public void SetLearningSpecialTarget(MidiSpecialCommand command)
    {
        lock (this)
        {
            // All three lists are cleared, so this special command is the only target.
            learningControlChanges.Clear();
            learningNotes.Clear();
            learningSpecialCommands.Clear();
            learningSpecialCommands.Add(command);
        }

        UiDispatcher.Post2((a) =>
        {
            this.RaisePropertyChanged(nameof(LearningControlChanges));
            this.RaisePropertyChanged(nameof(LearningNotes));
            this.RaisePropertyChanged(nameof(LearningSpecialCommands));
            this.RaisePropertyChanged(nameof(IsLearning));
        }, null);
    }

    public void SetLearningNoteTargets(IList<MidiSpecialCommand> commands)
    {
        lock (this)
        {
            // Only the first special command is learned by ControlChange.
            learningControlChanges.Clear();
            learningNotes.Clear();
            learningSpecialCommands.Clear();
            foreach (var command in commands)
            {
                learningSpecialCommands.Add(command);
            }
        }

        UiDispatcher.Post2((a) =>
        {
            this.RaisePropertyChanged(nameof(LearningControlChanges));
            this.RaisePropertyChanged(nameof(LearningNotes));
            this.RaisePropertyChanged(nameof(LearningSpecialCommands));
            this.RaisePropertyChanged(nameof(IsLearning));
        }, null);
    }

    public void RemoveLearningControlTarget(MidiControlChange controlChange)
    {
        lock (this)
        {
            // Removes just this control change target and clears the other two lists, so the
            // remaining control change targets are the only ones left.
            learningControlChanges.Remove(controlChange);
            learningNotes.Clear();
            learningSpecialCommands.Clear();
        }

        UiDispatcher.Post2((a) =>
        {
            this.RaisePropertyChanged(nameof(LearningControlChanges));
            this.RaisePropertyChanged(nameof(LearningNotes));
            this.RaisePropertyChanged(nameof(LearningSpecialCommands));
            this.RaisePropertyChanged(nameof(IsLearning));
        }, null);
    }
    public void RemoveLearningNoteTarget(MidiNote note)
    {
        lock (this)
        {
            // Keeps the other note targets and drops every control change and special target.
            learningControlChanges.Clear();
            learningNotes.Remove(note);
            learningSpecialCommands.Clear();
        }

        UiDispatcher.Post2((a) =>
        {
            this.RaisePropertyChanged(nameof(LearningControlChanges));
            this.RaisePropertyChanged(nameof(LearningNotes));
            this.RaisePropertyChanged(nameof(LearningSpecialCommands));
            this.RaisePropertyChanged(nameof(IsLearning));
        }, null);
    }

    public void RemoveLearningSpecialTarget(MidiSpecialCommand command)
    {
        lock (this)
        {
            // Keeps the other special targets and drops every control change and note target.
            learningControlChanges.Clear();
            learningNotes.Clear();
            learningSpecialCommands.Remove(command);
        }

        UiDispatcher.Post2((a) =>
        {
            this.RaisePropertyChanged(nameof(LearningControlChanges));
            this.RaisePropertyChanged(nameof(LearningNotes));
            this.RaisePropertyChanged(nameof(LearningSpecialCommands));
            this.RaisePropertyChanged(nameof(IsLearning));
        }, null);
    }

    public void ClearLearning()
    {
        lock (this)
        {
            // With every list empty, all events go back to normal processing by active devices.
            learningControlChanges.Clear();
            learningNotes.Clear();
            learningSpecialCommands.Clear();
        }

        UiDispatcher.Post2((a) =>
        {
            this.RaisePropertyChanged(nameof(LearningControlChanges));
            this.RaisePropertyChanged(nameof(LearningNotes));
            this.RaisePropertyChanged(nameof(LearningSpecialCommands));
            this.RaisePropertyChanged(nameof(IsLearning));
        }, null);
    }

    private void ControlChange(
        MidiDevice device, 
        ChannelAddress command, 
        int value)
    {
        // A copy of the device list made under the global write lock, so the lock on Instance is
        // never held inside it.
        List<MidiDevice2> instrs = new();

        using (var x =
            FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {

            IAvaloniaList<MidiDevice2> civrs =
                ApplicationController.GetInstance().Context.WEControls.MIDI.MidiDevices;

            foreach (MidiDevice2 civr in civrs)
            {
                instrs.Add(civr);
            }
        }

        lock (Instance)
        {
            foreach (MidiDevice2 instr in instrs)
            {
                // Every configured device whose name matches receives the event, so two entries
                // naming the same port both react.
                if (instr.DeviceName != device.Name.Trim())
                {
                    continue;
                }

                if (Instance.learningControlChanges.Count > 0)
                {
                    MidiControlChange change = Instance.learningControlChanges[0];

                    // The target is located in this device's own list. If it belongs to another
                    // device the result is -1 and nothing is queued. If the target sits at
                    // position 2, the queued item is LearnMIDIControlChange(2, address), and the
                    // incoming value is discarded.
                    int index = instr.ControlChanges.IndexOf(change);

                    if (index != -1)
                    {
                        Instance.commands.Add(
                            new RenderItem(
                                null,
                                new LearnMIDIControlChange(index, command)));
                    }
                }
                else if (Instance.learningSpecialCommands.Count > 0)
                {
                    MidiSpecialCommand command1 = Instance.learningSpecialCommands[0];

                    // Reached only when no control change target is set; the incoming address is
                    // learned for the special command at its index.
                    int index = instr.SpecialCommands.IndexOf(command1);

                    if (index != -1)
                    {
                        Instance.commands.Add(
                            new RenderItem(
                                null,
                                new LearnMIDISpecialCommand(index, command)));
                    }
                }
                else if (instr.IsActive)
                {
                    // Normal processing runs only on active devices, which get a fresh
                    // MidiControlChange with the address and value and append results to the queue
                    // through ref.
                    instr.ProcessMIDICC(ref Instance.commands,
                        new MidiControlChange()
                        {
                            Address = command,
                            Value = value
                        });
                }
            }
        }
    }

    private void NoteOn(MidiDevice device,
        ChannelAddress note)
    {
        // The device list is copied under the global write lock, as in ControlChange.
        List<MidiDevice2> instruments = new();

        using (var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            IAvaloniaList<MidiDevice2> civs = ApplicationController.GetInstance().Context.WEControls.MIDI.MidiDevices;

            foreach (MidiDevice2 civ in civs)
            {
                instruments.Add(civ);
            }
        }

        lock (Instance)
        {
            foreach (MidiDevice2 instr in instruments)
            {
                if (instr.DeviceName != device.Name.Trim())
                {
                    continue;
                }

                if (Instance.learningNotes.Count > 0)
                {
                    MidiNote note1 = Instance.learningNotes[0];

                    // Learning uses the note's index in this device's Notes. Special targets play
                    // no part here.
                    int index = instr.Notes.IndexOf(note1);

                    if (index != -1)
                    {
                        Instance.commands.Add(
                            new RenderItem(
                                null,
                                new LearnMIDINote(index, note)));
                    }
                }
                else if (instr.IsActive)
                {
                    // Reached only when no note target is set and the device is active.
                    instr.ProcessNote(
                        ref Instance.commands,
                        new MidiNote()
                        {
                            Address = note,
                            IsOn = true
                        });
                }
            }
        }
    }

    private void NoteOff(MidiDevice device,
        ChannelAddress note)
    {
        List<MidiDevice2> instruments = new();

        using (var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            IAvaloniaList<MidiDevice2> civs = ApplicationController.GetInstance().Context.WEControls.MIDI.MidiDevices;

            foreach (MidiDevice2 civ in civs)
            {
                instruments.Add(civ);
            }
        }

        lock (Instance)
        {
            foreach (MidiDevice2 instr in instruments)
            {
                if (instr.DeviceName != device.Name.Trim())
                {
                    continue;
                }

                // The note-off is skipped while any note target exists, so releasing a key pressed
                // for learning queues nothing.
                if (Instance.learningNotes.Count == 0 && instr.IsActive)
                {
                    instr.ProcessNote(ref Instance.commands,
                        new MidiNote()
                        {
                            Address = note,
                            IsOn = false
                        });
                }
            }
        }
    }

    private void MTC(
        MidiDevice device,
        MessageKind component, int value)
    {
        // MTC shows are copied under the global write lock before the instance lock is taken.
        List<MtcShowSettings>
            mtcs = new();

        using (var _ =
            FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            IAvaloniaList<MtcShowSettings>
                civrs =
                ApplicationController.GetInstance().Context.WEControls.MTC.MTCShows;

            foreach (MtcShowSettings civr in civrs)
            {
                mtcs.Add(civr);
            }
        }

        lock (Instance)
        {
            foreach (MtcShowSettings mtc in
                mtcs)
            {
                if (mtc.DeviceName != device.Name.Trim())
                {
                    continue;
                }
                // Timecode has no learning path. Each active show whose device name matches
                // receives its own ValueMessage and appends its output to the queue.
                if (mtc.IsActive)
                {
                    ValueMessage commMIDITimeCode =
                        new(component, value);

                    mtc.ProcessTimecode(
                        ref Instance.commands,
                        commMIDITimeCode);

                }
            }
        }
    }
}
