/*
 * Undoable edit that removes entries from WEStartupCommands by index, then refreshes the open
 * controls window and the shell's dock widgets so they show the shortened list.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using LSS.GUI;
using LSS.GUI.Controls;


using Avalonia.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;


public sealed class RemoveStartupCommand : CommandBase2
{
    /// <summary>
    /// Held in descending order, so each removal leaves every index still to be removed in place.
    /// </summary>
    List<int> orderedDeletingIndices = new List<int>();

    public RemoveStartupCommand()
    {
    }

    /// <summary>
    /// For example, indices 1, 4, 2 are stored as 4, 2, 1. Removing position 1 first would shift
    /// the items at 2 and 4 down by one.
    /// </summary>
    public RemoveStartupCommand(List<int> Indices)
    {
        orderedDeletingIndices = Indices.OrderByDescending(i => i).ToList();
    }

    public override string TypeName => "RemoveStartupCommand";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        orderedDeletingIndices.Clear();
    }

    /// <summary>
    /// Throws InvalidCastException for any other command type. Clear runs first, so the list is
    /// replaced rather than appended to.
    /// </summary>
    public override void Copy(CommandBase2 a)
    {
        Clear();
        var cmd = (RemoveStartupCommand)a;

        foreach (var item in cmd.orderedDeletingIndices)
        {
            orderedDeletingIndices.Add(item);
        }
    }

    public override CommandBase2 Clone()
    {
        var cmd = new RemoveStartupCommand();
        cmd.Copy(this);
        return cmd;
    }

    public override void Execute(MainViewModel linfo)
    {
        foreach (var index in orderedDeletingIndices)
            linfo.WEStartupCommands.RemoveAt(index);

        // The refresh only happens when a ControlsWindow is open and is a DALDARELWindow;
        // otherwise it is skipped.
        var controlsWindow = linfo.FindOpenedWindowOfType(typeof(ControlsWindow)) as DALDARELWindow;
        controlsWindow?.UpdateControls();

        var newMainWindow = linfo.NewMainWindow;
        (newMainWindow?.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
    }
}
