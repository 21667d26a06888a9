/*
 * Removes several reactivo triggers from the workspace's ReactivoDevice by index, then refreshes
 * the controls window and the active shell view's dock widgets. The constructor sorts the index
 * list once, Copy and Clone keep that order, and Execute removes in list order.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;

namespace LSS.Commands.Controls.Reactivos;

[ByteMarker(1)]
public sealed class RemoveReactivoCommand : CommandBase2
{
    #region Privates
    private readonly List<int> reactivoIndexes = new List<int>();
    #endregion

    #region Constructor
    public RemoveReactivoCommand()
    {
    }

    public RemoveReactivoCommand(List<int> list)
    {
        //indexes are removed from the highest to the lowest, that's why
        //we will order indexes in descending order
        List<int> descendingIndexList = list.OrderByDescending(x => x).ToList();

        // Input [1, 3] is stored as [3, 1]. Removing 3 first leaves index 1 naming the same
        // trigger, whereas removing 1 first would move the old index 3 down to 2. Duplicates are
        // kept, so an index given twice is removed twice.
        foreach (int cueIndex in descendingIndexList)
        {
            reactivoIndexes.Add(cueIndex);
        }
    }
    #endregion
    #region CommandBase2 override

    public override string TypeName => "RemoveReactivoCommand";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        reactivoIndexes.Clear();
    }

    public override void Copy(CommandBase2 rhs)
    {
        int nIndex;
        Clear();
        var cmd = (RemoveReactivoCommand)rhs;
        foreach (int rea in cmd.reactivoIndexes)
        {
            nIndex = rea;
            reactivoIndexes.Add(nIndex);
        }
    }
    public override CommandBase2 Clone()
    {
        var result = new RemoveReactivoCommand();
        result.Copy(this);
        return result;
    }
    
    public override void Execute(MainViewModel stage)
    {
        var detection = stage.Workspace.WEControls.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
        // This relies on the descending order set by the list constructor; a command from the
        // parameterless constructor has an empty list and removes nothing.
        foreach (var index in reactivoIndexes)
        {
            detection.RemoveCommandAt(index);
        }

        var controlsWindow = stage.FindOpenedWindowOfType(typeof(ControlsWindow));
        controlsWindow?.UpdateControls();
        MainView newMainWindow = stage.NewMainWindow;
        if (newMainWindow == null)
            return;
        ((newMainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
    }
    #endregion
}
