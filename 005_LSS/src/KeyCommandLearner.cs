/*
 * Collects raw key presses and releases and, on each ApplyDelta, turns them into commands: either
 * learn commands that attach keys to chosen keyboard bindings, or the commands those keys are
 * already bound to. Callers choose bindings with StartLearning, and they are stored as indices
 * into the workspace keyboard's KeyCommands. RecordKeyPress and RecordKeyRelease queue keys
 * between ApplyDelta calls, and each call consumes and empties both queues. A lock on the instance
 * guards all three lists, and each change to the learned set posts LearningChanged so that readers
 * of LearningKeyCommands and IsLearning are notified.
 */
global using KeyboardLearner = KeyCommandLearner;
using Avalonia.Collections;
using Avalonia.Input;
using LSS.Commands.Controls.Keyboards;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using Key = Avalonia.Input.Key;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class KeyCommandLearner : ActionListBase
{
    // currently learning key commands
    private List<Key> learningKeyCommands = new List<Key>();
    /// <summary>
    /// Released keys are kept apart from pressed keys because they are looked up with false as the
    /// second KeyBinding argument.
    /// </summary>
    private List<Key> learningInvKeyCommands = new List<Key>();

    // learned key commands
    private AvaloniaList<int> learnedKeyCommands = new AvaloniaList<int>();

    public KeyCommandLearner()
    {
    }

    #region Learning
    // -------              LEARNING KEY COMMANDS               -------
    public AvaloniaList<KeyBinding> LearningKeyCommands
    {
        get
        {
            lock (this)
            {
                // The list is built fresh on each read by mapping every stored index back to its
                // binding in the current keyboard, so callers get a copy and can't change the
                // learned set through it.
                var cmds = new AvaloniaList<KeyBinding>();
                var programm = ApplicationHost.GetInstance().Context.Workspace;
                var keyboard = programm.WEControls.Keyboard;
                foreach (int indx in learnedKeyCommands)
                {
                    var kbc = keyboard.KeyCommands[indx];
                    cmds.Add(kbc);
                }
                return cmds;
            }
        }
    }

    // -------          HAS LEARNING KEY COMMANDS               -------
    public bool IsLearning
    {
        get
        {
            lock (this)
            {
                // Learning mode means at least one binding index is stored; recorded keys alone
                // don't count.
                return learnedKeyCommands.Count != 0;
            }
        }
    }

    // -------          PREPARE LEARNING KEY COMMANDS               -------
    public override void Start()
    {
    }

    // -------          ADD LEARNING KEY COMMANDS               -------
    public override void Stop()
    {
    }

    // -------          ADD KEY COMMAND (key)               -------
    public override void ApplyDelta(ref List<CommandBase2> commands, long time)
    {
        KeyboardCommandList keyboardService = null;
        // The keyboard is cloned under the shared read lock, so the lookups below use a snapshot
        // and don't hold that lock while this instance's lock is taken.
        using (FenbeRa.SystemUtils.LockManager.Instance.ReadLock())
        {
            var programm = ApplicationHost.GetInstance().Context.Workspace;
            var controls = programm.WEControls;
            keyboardService = (KeyboardCommandList)controls.Keyboard.Clone();
        }

        lock (this)
        {
            if (learnedKeyCommands.Count != 0)
            {
                // In learning mode the i-th pressed key is paired with the i-th chosen index,
                // presses beyond the number of indices are dropped, and releases are not used. For
                // indices [4, 7] and presses A, B, C, this adds learn commands (4, A) and (7, B)
                // only.
                for (int i = 0; i < learningKeyCommands.Count; i++)
                {
                    var key = learningKeyCommands[i];
                    if (i < learnedKeyCommands.Count)
                    {
                        var index = learnedKeyCommands[i];
                        commands.Add(new LearnKeyboardCommand(index, key));
                    }
                }
            }
            else
            {
                // In normal mode, presses and then releases are looked up in the snapshot, which
                // appends matching entries to kcommands; duplicates are removed before their
                // commands reach the caller's list.
                var kcommands = new List<CommandEntry2>();
                foreach (var key in learningKeyCommands)
                    keyboardService.ReadPayload(ref kcommands, new KeyBinding(key, true, true, null));
                foreach (var key in learningInvKeyCommands)
                    keyboardService.ReadPayload(ref kcommands, new KeyBinding(key, false, true, null));

                RemoveDuplicates(kcommands);

                foreach (var key in kcommands)
                    commands.Add(key.Command);

            }
            // Both queues are emptied in either mode, so each recorded key is handled by exactly
            // one ApplyDelta call.
            learningKeyCommands.Clear();
            learningInvKeyCommands.Clear();
        }
    }

    // -------          REMEMBER KEY PRESS (key)               -------
    public void RecordKeyPress(Key key)
    {
        lock (this)
            learningKeyCommands.Add(key);
    }

    // -------          REMEMBER KEY RELEASE (key)               -------
    public void RecordKeyRelease(Key key)
    {
        lock (this)
            learningInvKeyCommands.Add(key);
    }

    // -------          START LEARNING              -------
    public void StartLearning(KeyBinding cmd)
    {
        lock (this)
        {
            // A single binding replaces any earlier selection, and its index is its position in
            // KeyCommands at this moment.
            learnedKeyCommands.Clear();

            var programm = ApplicationHost.GetInstance().Context.Workspace;
            var keyboard = programm.WEControls.Keyboard;
            var indx = keyboard.KeyCommands.IndexOf(cmd);

            learnedKeyCommands.Add(indx);
        }
        // The change notification is posted only after the lock is released.
        UiDispatcher.PostWithWriteLock(LearningChanged, null);
    }

    // -------          START LEARNING              -------
    public void StartLearning(IList<KeyBinding> cmds)
    {
        lock (this)
        {
            var programm = ApplicationHost.GetInstance().Context.Workspace;
            var keyboard = programm.WEControls.Keyboard;

            learnedKeyCommands.Clear();

            foreach(var cmd in cmds)
            {
                var indx = keyboard.KeyCommands.IndexOf(cmd);
                learnedKeyCommands.Add(indx);
            }
        }
        UiDispatcher.PostWithWriteLock(LearningChanged, null);
    }

    // -------          END LEARNING SETTINGS               -------
    public void RemoveLearningCommand(KeyBinding cmd)
    {
        lock (this)
        {
            var programm = ApplicationHost.GetInstance().Context.Workspace;
            var keyboard = programm.WEControls.Keyboard;
            var indx = keyboard.KeyCommands.IndexOf(cmd);
            // This removes the first stored occurrence of the binding's index.
            learnedKeyCommands.Remove(indx);
        }
        UiDispatcher.PostWithWriteLock(LearningChanged, null);
    }

    public void ClearLearning()
    {
        lock (this)
        {
            learnedKeyCommands.Clear();
        }
        UiDispatcher.PostWithWriteLock(LearningChanged, null);
    }

    /// <summary>
    /// Both derived properties are raised because each is computed from the index list.
    /// </summary>
    private void LearningChanged(object a)
    {
        this.RaisePropertyChanged("LearningKeyCommands");
        this.RaisePropertyChanged("IsLearning");
    }
    #endregion

    // Names the KeyboardLearner callers use (joined from src/KeyboardLearner.cs).
    public void OnActivated() => Start();
    public void SetLearningCommand(KeyboardCommand keyCommand) => StartLearning(keyCommand);
    public void SetLearningCommands(IList<KeyboardCommand> keyCommands) => StartLearning(keyCommands);
    public void ClearLearningCommands() => ClearLearning();
}
