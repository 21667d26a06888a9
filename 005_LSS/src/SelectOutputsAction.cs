/*
 * Undoable command that sets the selected output indexes in MainViewModel. It holds the new
 * selection and the one captured by RememberOrigValue. Execute applies the first and InvExecute
 * the second, then refreshes the UI: the shell's MappingView when that is active, otherwise the
 * mapping dock of the last opened window. AddressArgument is a global alias for this class.
 */
global using AddressArgument = SelectOutputsAction;
using System.Collections.Generic;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using LSS.GUI;
using NP.Utilities;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.Mapping;
using ReactiveUI;
using LSS.GUI.Mapping;

public sealed class SelectOutputsAction : CommandBase2
{
    private List<int> outputIndexes = new List<int>();

    private List<int> origOutputsIndexes = new List<int>();

    public SelectOutputsAction()
    {
    }

    /// <summary>
    /// -1 leaves the list empty, so the command means "unselect".
    /// </summary>
    public SelectOutputsAction(int index)
    {
        if (index != -1)
        {
            outputIndexes.Add(index);
        }
    }

    /// <summary>
    /// The indexes are copied, so later changes to the caller's list do not affect this command.
    /// </summary>
    public SelectOutputsAction(IList<int> selectedIndxs)
    {
        foreach (int selectedIndx in selectedIndxs)
        {
            outputIndexes.Add(selectedIndx);
        }
    }

    public override string TypeName => "SelectDistributor";

    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(MainViewModel wnd)
    {
        if (outputIndexes.Count == 0)
        {
            return "Unselect outputs";
        }

        if (outputIndexes.Count == 1)
        {
            // The single index is looked up among the Ethernet outputs of the currently selected
            // mapping to get its title.
            EthernetMapping eth = (wnd.SelectedMapping).Ethernet;
            int index = outputIndexes[0];
            LedOutput node = eth.Outputs[index];
            return $"Select output {node.Title}";
        }

        return "Unselect outputs";
    }

    public override void Clear()
    {
        outputIndexes.Clear();
        origOutputsIndexes.Clear();
    }

    public override void Copy(CommandBase2 source)
    {
        int a;
        Clear();
        // The cast throws InvalidCastException when the source is another command type.
        SelectOutputsAction obj = (SelectOutputsAction)source;
        foreach (int outputIndex in obj.outputIndexes)
        {
            a = outputIndex;
            outputIndexes.Add(a);
        }

        foreach (int origOutputsIndex in obj.origOutputsIndexes)
        {
            origOutputsIndexes.Add(origOutputsIndex);
        }
    }

    public override CommandBase2 Clone()
    {
        SelectMEOutputStripAction retVal = new SelectMEOutputStripAction();
        retVal.Copy(this);
        return retVal;
    }

    public override void Execute(MainViewModel wnd)
    {
        ShellWindow w = wnd.NewShellWindow;
        if (w != null)
        {
            if (w.ActiveView is MappingView view)
            {
                // The return skips the fallback path, so only one of the two views is refreshed.
                wnd.SetMeOutputIndexes(outputIndexes);
                view.Refresh();
                return;
            }
        }

        wnd.SetMeOutputIndexes(outputIndexes);
        MappingWindow lw = (MappingWindow)wnd.LastOpenedWindow;
        lw.MappingDockWindow.UC.UpdateControls();
    }

    public override void InvExecute(MainViewModel wnd)
    {
        ShellWindow w = wnd.NewShellWindow;
        if (w != null)
        {
            if (w.ActiveView is MappingView view)
            {
                wnd.SetMeOutputIndexes(origOutputsIndexes);
                view.Refresh();
                return;
            }
        }

        wnd.SetMeOutputIndexes(origOutputsIndexes);
        MappingWindow lw = (MappingWindow)wnd.LastOpenedWindow;
        lw.MappingDockWindow.UC.UpdateControls();
    }

    /// <summary>
    /// Matches any command with the same TypeName, whatever its indexes.
    /// </summary>
    public override bool CompareProperty(CommandBase2 other)
    {
        return other.TypeName == TypeName;
    }

    /// <summary>
    /// Must run before Execute for undo to work. If it never runs, the list stays empty and
    /// InvExecute clears the selection.
    /// </summary>
    public override void RememberOrigValue(MainViewModel wnd)
    {
        origOutputsIndexes.Clear();
        foreach (int index in wnd.SelMEOutputIndexes)
        {
            origOutputsIndexes.Add(index);
        }
    }

    /// <summary>
    /// Only the original selection is replaced. The new indexes are kept, and the result is always
    /// true.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 source)
    {
        int a;
        SelectOutputsAction obj = (SelectOutputsAction)source;
        origOutputsIndexes.Clear();
        foreach (int origOutputsIndex in obj.origOutputsIndexes)
        {
            a = origOutputsIndex;
            origOutputsIndexes.Add(a);
        }

        return true;
    }
}
