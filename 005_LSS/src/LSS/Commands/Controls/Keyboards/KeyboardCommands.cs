/*
 * Edit actions on the keyboard command list found through the workspace's control registry: adding
 * a binding, replacing one at a position, removing several by index, and writing a learned key
 * into an existing binding. Each keeps its parameters in private fields with the same Clear, Copy
 * and Clone pattern, where Clone creates an empty instance and copies into it. The add and change
 * actions clone bindings when copying and again when passing them to the list, so the stored
 * binding and the list entry are separate objects. After a change, the open controls window is
 * updated and the shell's active view refreshes its dock widgets.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Input;
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Keyboards;

[ByteMarker(1)]
[ByteTag(0)]
public sealed partial class AddKeyboardCommand : EditAction {
    private KeyBinding myCommand;

    public AddKeyboardCommand(KeyBinding command) {
        myCommand = command;
    }

    public override string TypeName => "AddKeyboardCommand";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear() {
        myCommand = null;
    }

    public override void Copy(EditAction action) {
        Clear();

        AddKeyboardCommand toCopy = (AddKeyboardCommand)action;
        // There is no null check here, unlike ChangeKeyboardCommand.Copy, so the source action
        // must hold a binding.
        myCommand = toCopy.myCommand.Clone();
    }

    public override EditAction Clone() {
        AddKeyboardCommand clone = new AddKeyboardCommand();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel app) {
        ControlRegistry controls = app.Workspace.WEControls;
        // The as cast yields null if no KeyboardCommandList is registered, and the next call uses
        // the result without a check, so that control must be present.
        KeyboardCommandList keyboardsControl = controls.FindControl(typeof(KeyboardCommandList)) as KeyboardCommandList;
        // A fresh clone is added each time, so running the action again adds another separate
        // binding rather than the same instance twice.
        keyboardsControl.AddKeyCommand(myCommand.Clone());
        LSSWindow controlsWindow = app.FindOpenedWindowOfType(typeof(ControlsWindow));
        if (controlsWindow != null) {
            controlsWindow.UpdateControls();
        }
        
        // Update shell window if open
        MainView mainWindow = app.NewMainWindow;
        // The null-conditional calls skip the refresh when the owner is not a ShellWindow or has
        // no active view.
        if (mainWindow != null) {
            ((mainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
        }
    }
}

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ChangeKeyboardCommand : EditAction {
    private KeyBinding myCommand;
    private int myCommandIndex = -1;

    public ChangeKeyboardCommand() {
    }

    /// <summary>
    /// orderInNote becomes the list position whose binding is replaced on Execute.
    /// </summary>
    public ChangeKeyboardCommand(int index, int orderInNote, KeyBinding command) {
        myCommandIndex = orderInNote;
        myCommand = command;
    }

    public override string TypeName => "ChangeKeyboardCommand";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear() {
        myCommandIndex = -1;
        myCommand = null;
    }

    public override void Copy(EditAction action) {
        Clear();

        ChangeKeyboardCommand toCopy = (ChangeKeyboardCommand)action;
        myCommandIndex = toCopy.myCommandIndex;
        // A source without a binding yields a copy without one. Otherwise the binding is cloned,
        // so the two actions never share one.
        myCommand = toCopy.myCommand != null ? toCopy.myCommand.Clone() : null;
    }

    public override EditAction Clone() {
        ChangeKeyboardCommand clone = new ChangeKeyboardCommand();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel app) {
        ControlRegistry controls = app.Workspace.WEControls;
        KeyboardCommandList keyboardsControl = controls.FindControl(typeof(KeyboardCommandList)) as KeyboardCommandList;
        // Replaces the entry at myCommandIndex with a clone, leaving this action's own binding
        // unchanged for later runs.
        keyboardsControl.UpdateKeyCommand(myCommandIndex, myCommand.Clone());
        LSSWindow controlsWindow = app.FindOpenedWindowOfType(typeof(ControlsWindow));
        if (controlsWindow != null) {
            controlsWindow.UpdateControls();
        }
        
        // Update shell window if open
        MainView mainWindow = app.NewMainWindow;
        if (mainWindow != null) {
            ((mainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
        }
    }
}

[ByteMarker(1)]
[ByteTag(0)]
public sealed class RemoveKeyboardCommand : EditAction {
    /// <summary>
    /// Indexes to remove, kept in descending order by the constructor and Copy.
    /// </summary>
    private List<int> myCommands = new List<int>();

    public RemoveKeyboardCommand() {
    }

    /// <summary>
    /// Duplicate indexes are kept, so an index given twice causes two removals, the second hitting
    /// whichever entry has shifted into that position.
    /// </summary>
    public RemoveKeyboardCommand(List<int> commands) {
        // descending sort:
        List<int> sorted = commands.OrderByDescending(c => c).ToList();
        foreach (int command in sorted) {
            myCommands.Add(command);
        }
    }

    public override string TypeName => "RemoveKeyboardCommand";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear() {
        myCommands.Clear();
    }

    public override void Copy(EditAction action) {
        Clear();

        RemoveKeyboardCommand toCopy = (RemoveKeyboardCommand)action;
        // Copies in stored order, so the descending order carries over.
        foreach (int command in toCopy.myCommands) {
            myCommands.Add(command);
        }
    }

    public override EditAction Clone() {
        RemoveKeyboardCommand clone = new RemoveKeyboardCommand();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel app) {
        ControlRegistry controls = app.Workspace.WEControls;
        KeyboardCommandList keyboardsControl = controls.FindControl(typeof(KeyboardCommandList)) as KeyboardCommandList;
        // Descending order keeps earlier removals from shifting indexes still to come. E.g.
        // removing [3, 1] from five entries deletes the original items 3 and 1, whereas removing 1
        // first would turn the second removal into the original item 4.
        foreach (int command in myCommands) {
            keyboardsControl.RemoveKeyCommandAt(command);
        }
        
        // Refresh Controls window if open
        LSSWindow controlsWindow = app.FindOpenedWindowOfType(typeof(ControlsWindow));
        if (controlsWindow != null) {
            controlsWindow.UpdateControls();
        }
        
        // Refresh shell window if open
        MainView mainWindow = app.NewMainWindow;
        if (mainWindow != null) {
            ((mainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
        }
    }
}

[ByteMarker(1)]
[ByteTag(0)]
public sealed class LearnKeyboardCommand : EditAction {
    /// <summary>
    /// 0 is Key.None in Avalonia's Key enum; Clear restores it.
    /// </summary>
    private Key myKey = 0;
    private int myCommandIndex = -1;

    public LearnKeyboardCommand() {
    }

    public LearnKeyboardCommand(int index, Key key) {
        myCommandIndex = index;
        myKey = key;
    }

    public override string TypeName => "LearnKeyboardCommand";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear() {
        myCommandIndex = -1;
        myKey = 0;
    }

    public override void Copy(EditAction action) {
        Clear();

        LearnKeyboardCommand toCopy = (LearnKeyboardCommand)action;
        myCommandIndex = toCopy.myCommandIndex;
        myKey = toCopy.myKey;
    }

    public override EditAction Clone() {
        LearnKeyboardCommand clone = new LearnKeyboardCommand();
        clone.Copy(this);
        return clone;
    }

    /// <summary>
    /// Writes the key straight into the list's existing binding, so no replace call is needed.
    /// myCommandIndex must be a valid position in KeyCommands.
    /// </summary>
    public override void Execute(MainViewModel app) {
        ControlRegistry controls = app.Workspace.WEControls;
        KeyboardCommandList keyboardsControl = controls.FindControl(typeof(KeyboardCommandList)) as KeyboardCommandList;

        KeyBinding cmd = keyboardsControl.KeyCommands[myCommandIndex];
        cmd.Key = myKey;

        KeyCommandLearner keyboards = app.AppController.ControlMachine.GetControl(typeof(KeyCommandLearner)) as KeyCommandLearner;
        // With more than one binding still learning, only this one is dropped; with one or none
        // left, all learning state is cleared.
        if (keyboards.LearningKeyCommands.Count > 1) {
            keyboards.RemoveLearningCommand(cmd);
        }
        else {
            keyboards.ClearLearning();
        }
    }

    /// <summary>
    /// Same refresh as the other actions, placed in the RefreshWindows override rather than in
    /// Execute or ExecuteCore.
    /// </summary>
    public override void RefreshWindows(MainViewModel app) {
        LSSWindow controlsWindow = app.FindOpenedWindowOfType(typeof(ControlsWindow));
        if (controlsWindow != null) {
            controlsWindow.UpdateControls();
        }

        MainView mainWindow = app.NewMainWindow;
        if (mainWindow != null) {
            ((mainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
        }
    }
}
