using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using ReactiveUI;
using LSS.GUI.NewDesign;

namespace LSS.Commands.Controls.Reactivos;
[ByteMarker(1)]
public sealed class SelectReactivoCommand : CommandBase2
{
    #region Privates

    /// <summary>
    /// Clear makes this false, which extends the selection. The constructors default it to true,
    /// which replaces the selection.
    /// </summary>
    private bool overwriteSelection = false;
    /// <summary>
    /// Indexes are kept in the given order, unsorted and with duplicates.
    /// </summary>
    private readonly List<int> reactivoIndexes = new List<int>();

    #endregion

    #region Constructor

    public SelectReactivoCommand()
    {
    }

    /// <summary>
    /// Parameters constructor which selects a single detection.
    /// </summary>
    /// <param name="reactivoIndex">Index of detection to be selected</param>
    /// <param name="overwriteSel">Set true if the last selection should be overwriten. False if the current selection
    /// should be expanded by detection at <paramref name="reactivoIndex"/></param>
    public SelectReactivoCommand(int reactivoIndex, bool overwriteSel = true)
    {
        overwriteSelection = overwriteSel;
        reactivoIndexes.Add(reactivoIndex);
    }

    /// <summary>
    /// Parameterized constructor which selects all detections in <paramref name="reactivosIndexes"/> list.
    /// </summary>
    /// <param name="reactivosIndexes">List of indexes to be selected.</param>
    /// <param name="overwriteSel">Set true if the last selection should be overwriten. False if the current selection
    /// should be expanded by all detections at <paramref name="reactivosIndexes"/> indices</param>
    public SelectReactivoCommand(List<int> reactivosIndexes, bool overwriteSel = true)
    {
        overwriteSelection = overwriteSel;
        foreach (int index in reactivosIndexes)
        {
            reactivoIndexes.Add(index);
        }
    }
    #endregion
    #region CommandBase2 override

    public override string TypeName => "SelectReactivoCommand";
    
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        overwriteSelection = false;
        reactivoIndexes.Clear();
    }

    public override void Copy(CommandBase2 rhs)
    {
        Clear();
        var cmd = (SelectReactivoCommand)rhs;
        overwriteSelection = cmd.overwriteSelection;
        foreach (int index in cmd.reactivoIndexes)
        {
            reactivoIndexes.Add(index);
        }
    }

    public override CommandBase2 Clone()
    {
        var result = new SelectReactivoCommand();
        result.Copy(this);
        return result;
    }

    public override void Execute(MainViewModel stage)
    {
        // Unlike the other trigger commands, this one returns quietly when no ReactivoDevice
        // exists.
        var detection = stage.WEControls.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
        if (detection == null) return;

        List<ReactivoTrigger> selectedCopy = new List<ReactivoTrigger>();
        foreach (int index in reactivoIndexes)
        {
            // Out-of-range indexes are skipped. For example, with 3 triggers, [0, 5, -1] selects
            // only trigger 0.
            if (0 <= index && index < detection.ReactivoCommands.Count)
            {
                // The device's own trigger instances are selected. Only the list is new.
                selectedCopy.Add(detection.ReactivoCommands[index]);
            }
        }

        // The same selection is applied separately to each window context that exists: the last
        // opened window, the main view, and the shell's active view.
        if (stage.LastOpenedWindow != null)
        {
            var wc = stage.LastOpenedWindow.WindowContext;

            if (overwriteSelection)
                wc.SelectOnly(selectedCopy);
            else
                wc.Select(selectedCopy);

            stage.LastOpenedWindow.UpdateControls();
        }

        MainView mainWindow = stage.NewMainWindow;
        if (mainWindow != null)
        {
            var wc = mainWindow.WindowContext;

            if (overwriteSelection)
                wc.SelectOnly(selectedCopy);
            else
                wc.Select(selectedCopy);
            ((mainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
        }

        ShellView newShellWindow = stage.NewShellWindow?.ActiveView;
        if (newShellWindow != null)
        {
            var wc = newShellWindow.WindowContext;

            if (overwriteSelection)
                wc.SelectOnly(selectedCopy);
            else
                wc.Select(selectedCopy);
        }
    }
    #endregion
}
