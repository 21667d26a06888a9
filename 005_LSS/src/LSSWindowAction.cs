/*
 * Removes entries at given positions from the application's startup command list as one edit
 * command. The positions are stored in descending order, so each removal leaves the positions
 * still to be removed unshifted. After removing, Execute refreshes the controls window and the
 * shell's dock widgets when they are open. ListChangedRemovePosAction is a global alias for this
 * command.
 */
global using ListChangedRemovePosAction = RemoveStartupCommand;
using System.Collections.Generic;
using System.Numerics;
using System.Xml.Schema;
using System.Linq;
using FenbeRa.Xml;
using LSS.GUI;
using LSS.GUI.Mapping;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.Mapping;

sealed public class RemoveStartupCommand : IEditCommand
{
    List<int> m_indexes = new List<int>();

    public RemoveStartupCommand()
    {
    }

    public RemoveStartupCommand(List<int> indexes)
    {
        // With [2, 5], the list becomes [5, 2]. Removing position 5 first leaves position 2
        // unchanged. A duplicate index stays in the list and removes two elements.
        List<int> l = indexes.OrderByDescending(x => x).ToList();
        foreach (int i in l)
            m_indexes.Add(i);
    }

    public override string TypeName => "RemoveStartupCommand";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        m_indexes.Clear();
    }

    public override void Copy(IEditCommand src)
    {
        // Existing indexes are cleared first, so the copy matches the source's order exactly.
        Clear();
        RemoveStartupCommand act = (RemoveStartupCommand)src;
        foreach (int i in act.m_indexes)
            m_indexes.Add(i);
    }
    public override IEditCommand Clone()
    {
        RemoveStartupCommand act = new();
        act.Copy(this);
        return act;
    }

    public override void Execute(ActionContext app)
    {
        foreach (int i in m_indexes)
            app.WEStartupCommands.RemoveAt(i);

        // Each view refresh is skipped when its window is not open.
        LSSWindow ctrlsWindow = app.FindOpenedWindowByType(typeof(ControlsWindow));
        ctrlsWindow?.UpdateControls();

        var mainWindow = app.NewMainWindow;
        var shellWindow = mainWindow?.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;
        shellWindow?.ActiveView?.RefreshAllDockWidgets();
    }
}
