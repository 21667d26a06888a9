/*
 * Runs an edit command that selects startup command entries, stored as indices, in two windows:
 * the last opened window and the new main window. The indices are resolved against the project's
 * startup command list at execution time. The same list is then passed to each window context that
 * exists, using SelectOnly or Select depending on _onlySelect, and that window's controls or dock
 * widgets are refreshed.
 */
using LSS.GUI.Features;
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.Widgets.Treeview;
using LSS.GUI.WithHiddenHotkeys;
using FenbeRa.Xml;
using System.Collections.Generic;

public sealed class StartupCommandSelection : CommandBase2
{
    bool _onlySelect = false;
    List<int> _cmdIndices = new List<int>();
    public StartupCommandSelection() { }
    /// <summary>
    /// The indexed constructors default onlySelect to true; the parameterless one leaves it false.
    /// </summary>
    public StartupCommandSelection(int cmdIdx, bool onlySelect = true)
    {
        _onlySelect = onlySelect;
        _cmdIndices.Add(cmdIdx);
    }

    public StartupCommandSelection(List<int> cmdIndices, bool onlySelect = true)
    {
        _onlySelect = onlySelect;
        // Copies the indices, so later changes to the caller's list do not affect this command.
        foreach (int idx in cmdIndices)
        {
            _cmdIndices.Add(idx);
        }
    }

    public override string TypeName => "SelectStartupCommand";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _onlySelect = false;
        _cmdIndices.Clear();
    }

    public override void Copy(CommandBase2 action)
    {
        // Clears first so copying does not append to indices already held. The cast throws
        // InvalidCastException if another command type is passed.
        Clear();
        StartupCommandSelection man = (StartupCommandSelection)action;
        _onlySelect = man._onlySelect;
        foreach (int index in man._cmdIndices)
        {
            _cmdIndices.Add(index);
        }
    }

    public override CommandBase2 Clone()
    {
        StartupCommandSelection clone = new StartupCommandSelection();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel project)
    {

        List<CommandEntry> list = new List<CommandEntry>();
        foreach (int index in _cmdIndices)
        {
            // All indices are resolved here, before any window is changed, so an index the list
            // cannot serve fails before any selection is made.
            list.Add(((IReadOnlyList<CommandEntry>)project.WEStartupCommands.Commands)[index]);
        }

        if (project.LastOpenedWindow != null)
        {
            var context = project.LastOpenedWindow.WindowContext;
            if (_onlySelect)
                context.SelectOnly(list);
            else
                context.Select(list);

            project.LastOpenedWindow.UpdateControls();
        }


        // Handled separately from the last opened window, and either one may be null.
        MainView w = project.NewMainWindow;
        if (w != null)
        {

            var context = w.WindowContext;
            if (_onlySelect)
                context.SelectOnly(list);
            else
                context.Select(list);


            (w.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
    }
}
