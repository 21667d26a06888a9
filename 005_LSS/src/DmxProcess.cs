using Avalonia.Collections;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Tracks which DMX-in control changes or special commands are waiting to learn a channel. It
/// stores indexes into the workspace lists, not the items themselves. Every Learn/Unlearn method
/// clears at least one list, so only one kind is learned at a time.
/// </summary>
public sealed class DmxProcess : ControlSourceBase {
    private AvaloniaList<int> mLearningControlChangesIndexes = new AvaloniaList<int>();
    private AvaloniaList<int> mLearningSpecialCommandsIndexes = new AvaloniaList<int>();

    /// <summary>
    /// Builds a new list from the stored indexes on every read, so it reflects the workspace list
    /// as it is now.
    /// </summary>
    public AvaloniaList<ClearCommandAction> LearningControlChanges {
        get {
            lock (this) {
                AvaloniaList<ClearCommandAction> ccs = new AvaloniaList<ClearCommandAction>();

                var ws = ApplicationController.GetInstance().Context.Workspace;
                var dmxIn = ws.WEControls.DMXIn;

                foreach (int ind in mLearningControlChangesIndexes) {
                    var cc = dmxIn.ControlChanges[ind];
                    ccs.Add(cc);
                }

                return ccs;
            }
        }
    }

    public AvaloniaList<ControlConditionItem> LearningSpecialCommands {
        get {
            lock (this) {
                AvaloniaList<ControlConditionItem> scs = new AvaloniaList<ControlConditionItem>();

                var ws = ApplicationController.GetInstance().Context.Workspace;
                var dmxIn = ws.WEControls.DMXIn;

                foreach (int ind in mLearningSpecialCommandsIndexes) {
                    var sc = dmxIn.SpecialCommands[ind];
                    scs.Add(sc);
                }

                return scs;
            }
        }

    }

    // returns true  - if in the process of learning control changes or special commands.
    public bool IsLearning {
        get {
            lock (this) {
                return mLearningControlChangesIndexes.Count != 0 || mLearningSpecialCommandsIndexes.Count != 0;
            }
        }
    }

    #region BaseClass Methods


    public override void Start() { }

    public override void Stop() { }
    /// <summary>
    /// This function is used to construct the list of actions to taken by using the input from the DMX in device.
    /// </summary>
    /// <param name="actions"></param>
    /// <param name="ts"></param>
    public override void ApplyDelta(ref List<IEditCommand> actions, long ts) {
        // The workspace read lock is taken before the object lock.
        using (LockManager.Instance.ReadLock()) {
            var ws = ApplicationController.GetInstance().Context.Workspace;
            var controls = ws.WEControls;
            var dmxIn = controls.DMXIn;

            lock (this) {
                List<RenderItem> messagesAll = new List<RenderItem>();

                // IsLearning takes lock(this) again; Monitor locks are reentrant, so this does not
                // block.
                if (IsLearning) {
                    var changedChannels = dmxIn.GetChangedOutputChannels();

                    // the first changed channel is learned for either the control change or the special command.
                    if (changedChannels.Count != 0) {

                        // Only the first queued index is learned per call, and control changes
                        // take priority over special commands. Nothing is removed from the queue
                        // here.
                        if (mLearningControlChangesIndexes.Count != 0) {
                            int index = mLearningControlChangesIndexes[0];

                            messagesAll.Add(new RenderItem(null, new LSS.Commands.Controls.DMXIns.LearnDMXInControlChange(index, changedChannels[0])));
                        }
                        else if (mLearningSpecialCommandsIndexes.Count != 0) {
                            int index = mLearningSpecialCommandsIndexes[0];
                            messagesAll.Add(new RenderItem(null, new LSS.Commands.Controls.DMXIns.LearnDMXInSpecialCommand(index, changedChannels[0])));
                        }
                    }
                }
                else {
                    var mapping = dmxIn.NetMappingDevice;
                    if (mapping != null && mapping.OutputDevice != null) {
                        // A null frame means there was no input this tick, and no commands are
                        // produced.
                        byte[]? data = mapping.OutputDevice.ReadBuffer();
                        if (data != null)
                            dmxIn.ReadPayload(ref messagesAll, data);
                    }
                }

                
                RemoveRedundantItems(messagesAll);

                // convert to actions using the appropriate context
                var context = ApplicationController.GetInstance().Context;
                
                foreach (RenderItem messageCur in messagesAll) {
                    // Items carrying a ControlConditionItem context are added only if their action
                    // is active in the current context. Learn items have a null context, so they
                    // are always added.
                    if (messageCur.Context != null &&
                        messageCur.Context is ControlConditionItem) {
                        if (messageCur.Action.CanBeAddedToContext(context))
                            actions.Add(messageCur.Action);
                    }
                    else {
                        actions.Add(messageCur.Action);
                    }
                }
                
            }
        }
    }
#endregion

    /// <summary>
    /// Replaces any learning in progress with this single control change.
    /// </summary>
    public void LearnControlChange(ClearCommandAction cc) {
        lock (this) {
            mLearningControlChangesIndexes.Clear();
            mLearningSpecialCommandsIndexes.Clear();
            var ws = ApplicationController.GetInstance().Context.Workspace;
            var dmxIn = ws.WEControls.DMXIn;
            int index = dmxIn.ControlChanges.IndexOf(cc);
            mLearningControlChangesIndexes.Add(index);
        }
        // Send out events to inform the user interface
        // that the learning state changed
        UiDispatcher.PostWrite(DoChangedLearning, null);
    }

    public void LearnControlChanges(IList<ClearCommandAction> ccs) {
        lock (this) {
            mLearningControlChangesIndexes.Clear();
            mLearningSpecialCommandsIndexes.Clear();
            // Records positions 0 to ccs.Count-1 without looking up the entries, so only the count
            // of ccs matters.
            for (int i = 0; i < ccs.Count; i++) {
                mLearningControlChangesIndexes.Add(i);
            }

        }
        // Send out events to inform the user interface
        // that the learning state changed
        UiDispatcher.PostWrite(DoChangedLearning, null);
    }

    public void LearnSpecialCommand(ControlConditionItem sc) {
        lock (this) {
            mLearningControlChangesIndexes.Clear();
            mLearningSpecialCommandsIndexes.Clear();

            var ws = ApplicationController.GetInstance().Context.Workspace;
            var dmxIn = ws.WEControls.DMXIn;
            int index = dmxIn.SpecialCommands.IndexOf(sc);
            mLearningSpecialCommandsIndexes.Add(index);
        }
        // Send out events to inform the user interface
        // that the learning state changed
        UiDispatcher.PostWrite(DoChangedLearning, null);
    }

    /// <summary>
    /// Despite sharing the LearnControlChanges name, this overload fills the special-command list
    /// and empties the control-change list.
    /// </summary>
    public void LearnControlChanges(IList<ControlConditionItem> scs) {
        lock (this) {
            mLearningControlChangesIndexes.Clear();
            mLearningSpecialCommandsIndexes.Clear();

            for (int i = 0; i < scs.Count; i++) {
                mLearningSpecialCommandsIndexes.Add(i);
            }
        }
        // Send out events to inform the user interface
        // that the learning state changed
        UiDispatcher.PostWrite(DoChangedLearning, null);
    }


    /// <summary>
    /// This function is called when you no longer want to learn a control change. It sets some
    /// local variables.
    /// </summary>
    /// 
    /// <param name="cc"></param>
    public void UnlearnControlChange(ClearCommandAction cc) {
        lock (this) {
            var ws = ApplicationController.GetInstance().Context.Workspace;
            var dmxIn = ws.WEControls.DMXIn;
            int index = dmxIn.ControlChanges.IndexOf(cc);
            // List.Remove drops only the first matching index. Other queued control changes stay,
            // so learning moves on to the next one.
            mLearningControlChangesIndexes.Remove(index);
            mLearningSpecialCommandsIndexes.Clear();

        }


        // Send out events to inform the user interface
        // that the learning state changed
        UiDispatcher.PostWrite(DoChangedLearning, null);
    }

    public void UnlearnSpecialCommand(ControlConditionItem sc) {
        lock (this) {
            var ws = ApplicationController.GetInstance().Context.Workspace;
            var dmxIn = ws.WEControls.DMXIn;
            int index = dmxIn.SpecialCommands.IndexOf(sc);

            mLearningControlChangesIndexes.Clear();
            mLearningSpecialCommandsIndexes.Remove(index);
        }


        UiDispatcher.PostWrite(DoChangedLearning, null);

    }

    /// <summary>
    /// This function is called when you are done learning. It sets some
    /// local variables. The rest is done in the ApplyDelta function.
    /// </summary>
    public void StopLearning() {
        lock (this) {
            mLearningControlChangesIndexes.Clear();
            mLearningSpecialCommandsIndexes.Clear();
        }

        // Send out events to inform the user interface
        // that IsLearning is false
        UiDispatcher.PostWrite(DoChangedLearning, null);

    }

    // Names the DMX-in views call (the names of src/DmxLearnController.cs, the copy this one repeats).
    public void AddLearningControlChange(ClearCommandAction cc) => LearnControlChange(cc);
    public void ClearLearningControlChanges() => StopLearning();
    public void StartLearningSpecialCommand(ControlConditionItem sc) => LearnSpecialCommand(sc);
    public void StopLearningSpecialCommand() => StopLearning();

    /// <summary>
    /// Runs on the UI thread. All three properties are raised because every learn method changes
    /// both lists.
    /// </summary>
    private void DoChangedLearning(object? x) {
        this.RaisePropertyChanged(nameof(LearningControlChanges));
        this.RaisePropertyChanged(nameof(LearningSpecialCommands));
        this.RaisePropertyChanged(nameof(IsLearning));
    }

}
