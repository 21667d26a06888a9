/*
 * Turns DMX input into editor commands each frame and runs a learn mode that binds incoming
 * addresses to control-change or special-command entries. Pending entries are kept as indices into
 * the workspace DMX input's lists. The StartLearning, StopLearning and ClearLearning methods
 * change those indices under lock(this), then post property-change notifications to the UI.
 * ApplyDelta reads the same indices under that lock. While learning, it emits one learn command
 * for the first changed address; otherwise it decodes commands from the network mapping device's
 * output bytes.
 */
using Avalonia.Collections;
using LSS.Commands.Controls.DMXIns;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System.Collections.Generic;

public sealed class DmxLearnController : ActionListBase
{
    /// <summary>
    /// Both lists hold indices into the workspace DMX input's ControlChanges and SpecialCommands
    /// lists; each StartLearning fills only one of them.
    /// </summary>
    AvaloniaList<int> _changeControlIndices = new();
    AvaloniaList<int> _specialCommands = new();

    public DmxLearnController()
    {
    }

    public AvaloniaList<CommandHolder> LearningControlChanges
    {
        get
        {
            // Builds a fresh list on every read by resolving each stored index against the current
            // workspace, so callers get a snapshot rather than the live indices.
            lock (this)
            {
                var ret = new AvaloniaList<CommandHolder>();
                Workspace2 w = ApplicationHost.GetInstance().Context.Workspace;
                DmxInputDevice ins = w.WEControls.DMXIn;
                foreach (int index in _changeControlIndices)
                {
                    CommandHolder ctrl = ins.ControlChanges[index];
                    ret.Add(ctrl);
                }

                return ret;
            }
        }
    }

    public AvaloniaList<ControlConditionItem> LearningSpecialCommands
    {
        get
        {
            lock (this)
            {
                var ret = new AvaloniaList<ControlConditionItem>();
                Workspace2 w = ApplicationHost.GetInstance().Context.Workspace;
                DmxInputDevice ins = w.WEControls.DMXIn;
                foreach (int index in _specialCommands)
                {
                    ControlConditionItem ctrl = ins.SpecialCommands[index];
                    ret.Add(ctrl);
                }

                return ret;
            }
        }
    }

    public bool IsLearning
    {
        get
        {
            lock (this)
            {
                // Learning lasts while either index list holds an entry; StopLearning and
                // ClearLearning end it by emptying them.
                return (_changeControlIndices.Count != 0) || (_specialCommands.Count != 0);
            }
        }
    }

    public override void DetectInput()
    {
    }

    public override void GenCmdList()
    {
    }

    void SendLearning(object o)
    {
        this.RaisePropertyChanged("LearningControlChanges");
        this.RaisePropertyChanged("LearningSpecialCommands");
        this.RaisePropertyChanged("IsLearning");
    }
    
    void SendNotLearning(object o)
    {
        this.RaisePropertyChanged("LearningControlChanges");
        this.RaisePropertyChanged("LearningSpecialCommands");
        this.RaisePropertyChanged("IsLearning");
    }

    public override void ApplyDelta(ref List<CommandBase2> cmds, long msecs)
    {
        // The workspace read lock is taken first and lock(this) inside it, so StartLearning and
        // StopLearning, which take only lock(this), cannot change the indices while a frame is
        // processed.
        using (LockManager.Instance.ReadLock())
        {
            DmxInputDevice input = ApplicationHost.GetInstance().Context.Workspace.WEControls.DMXIn;

            lock (this)
            {
                var newCmds = new List<CommandEntry2>();
                // Learning and normal input exclude each other per call: while learning, the
                // network payload is not read.
                if (IsLearning)
                {
                    List<int> values = input.GetChangedAddresses();
                    if (values.Count != 0)
                    {
                        // Only the first pending index and the first changed address are used, and
                        // control changes win over special commands. With indices [4, 7] and
                        // changed addresses [12, 30], the result is one LearnDMXInControlChange(4,
                        // 12).
                        if (_changeControlIndices.Count != 0)
                        {
                            int index = _changeControlIndices[0];
                            newCmds.Add(new CommandEntry2(null, new LearnDMXInControlChange(index, values[0])));
                        }
                        else if (_specialCommands.Count != 0)
                        {
                            int index = _specialCommands[0];
                            newCmds.Add(new CommandEntry2(null, new LearnDMXInSpecialCommand(index, values[0])));
                        }
                    }
                }
                else
                {
                    // A missing device, output or data leaves newCmds empty.
                    NetworkDevice netMappingDevice = input.NetMappingDevice;
                    if (netMappingDevice != null && netMappingDevice.OutputDevice != null)
                    {
                        byte[] data = netMappingDevice.OutputDevice.GetData();
                        if (data != null)
                            input.ReadPayload(ref newCmds, data);
                    }
                }

                RemoveDuplicates(newCmds);

                MainViewModel v = ApplicationHost.GetInstance().Context;
                foreach (CommandEntry2 c in newCmds)
                {
                    // Commands whose source is a special-command entry must pass
                    // CanBeAddedToContext; all others, including learn commands with a null
                    // source, are appended unchecked. cmds is only appended to.
                    if (c.Source != null && c.Source is ControlConditionItem)
                    {
                        if (c.Command.CanBeAddedToContext(v))
                            cmds.Add(c.Command);
                    }
                    else
                        cmds.Add(c.Command);
                }
            }
        }
    }

    public void StartLearning(CommandHolder cc)
    {
        lock (this)
        {
            // Every StartLearning empties both lists first, so only one kind of entry is learned
            // at a time.
            _changeControlIndices.Clear();
            _specialCommands.Clear();
            Workspace2 w = ApplicationHost.GetInstance().Context.Workspace;
            DmxInputDevice ins = w.WEControls.DMXIn;
            int i = ins.ControlChanges.IndexOf(cc);
            _changeControlIndices.Add(i);
        }

        // The notification is posted after lock(this) is released; the UI then reads the new
        // indices through the locked properties.
        UiDispatcher.PostWithWriteLock(SendLearning, null);
    }

    public void StartLearning(IList<CommandHolder> ccList)
    {
        lock (this)
        {
            _changeControlIndices.Clear();
            _specialCommands.Clear();
            // Stores the positions 0 to Count-1 of ccList, not positions looked up in the
            // workspace. LearningControlChanges resolves them against ControlChanges, so a
            // three-item list selects workspace entries 0, 1 and 2.
            for (int i = 0; i < ccList.Count; i++)
            {
                _changeControlIndices.Add(i);
            }
        }

        UiDispatcher.PostWithWriteLock(SendLearning, null);
    }

    public void StartLearning(ControlConditionItem cc)
    {
        lock (this)
        {
            _changeControlIndices.Clear();
            _specialCommands.Clear();
            Workspace2 w = ApplicationHost.GetInstance().Context.Workspace;
            DmxInputDevice ins = w.WEControls.DMXIn;
            int i = ins.SpecialCommands.IndexOf(cc);

            _specialCommands.Add(i);
        }

        UiDispatcher.PostWithWriteLock((object o) =>
        {
            this.RaisePropertyChanged("LearningControlChanges");
            this.RaisePropertyChanged("LearningSpecialCommands");
            this.RaisePropertyChanged("IsLearning");
        }, null);
    }

    public void StartLearning(IList<ControlConditionItem> ccList)
    {
        lock (this)
        {
            _changeControlIndices.Clear();
            _specialCommands.Clear();

            for (int i = 0; i < ccList.Count; i++)
            {
                _specialCommands.Add(i);
            }
        }

        UiDispatcher.PostWithWriteLock(SendLearning, null);
    }

    public void StopLearning(CommandHolder cc)
    {
        lock (this)
        {
            Workspace2 w = ApplicationHost.GetInstance().Context.Workspace;
            DmxInputDevice ins = w.WEControls.DMXIn;
            int i = ins.ControlChanges.IndexOf(cc);
            // Removes only cc's index from the control-change list but empties the special-command
            // list entirely.
            _changeControlIndices.Remove(i);
            _specialCommands.Clear();
        }

        UiDispatcher.PostWithWriteLock((object o) =>
        {
            this.RaisePropertyChanged("LearningControlChanges");
            this.RaisePropertyChanged("LearningSpecialCommands");
            this.RaisePropertyChanged("IsLearning");
        }, null);
    }

    public void StopLearning(ControlConditionItem cc)
    {
        lock (this)
        {
            Workspace2 w = ApplicationHost.GetInstance().Context.Workspace;
            DmxInputDevice ins = w.WEControls.DMXIn;
            int i = ins.SpecialCommands.IndexOf(cc);
            // Clears all control-change indices and removes only cc's special-command index.
            _changeControlIndices.Clear();
            _specialCommands.Remove(i);
        }

        UiDispatcher.PostWithWriteLock(SendNotLearning, null);
    }

    public void ClearLearning()
    {
        lock (this)
        {
            _changeControlIndices.Clear();
            _specialCommands.Clear();
        }

        UiDispatcher.PostWithWriteLock(SendNotLearning, null);
    }
}
