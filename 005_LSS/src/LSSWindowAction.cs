using System.Collections.Generic;
using System.Numerics;
using System.Xml.Schema;
using System.Linq;
using FenbeRa.Xml;
using LSS.GUI;
using LSS.GUI.Mapping;
using LSS.GUI.Previews;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.Mapping;

/// <summary>
/// Removes startup commands by index.
/// </summary>
sealed public class RemoveStartupCommand : IEditCommand
{
    List<int> m_indexes = new List<int>();

    public RemoveStartupCommand()
    {
    }

    /// <summary>
    /// Indexes are kept in descending order so each RemoveAt leaves the positions still to be
    /// removed unchanged. Removing {1, 3} from five items deletes item 3 and then item 1. In
    /// ascending order the second removal would hit the original item 4.
    /// </summary>
    public RemoveStartupCommand(List<int> indexes)
    {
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
        Clear();
        RemoveStartupCommand act = (RemoveStartupCommand)src;
        // The source list is already descending, so the order is kept as is.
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

        // Each window is refreshed only if it is open, and the null-conditional calls skip the
        // rest.
        LSSWindow ctrlsWindow = app.FindOpenedWindowByType(typeof(ControlsWindow));
        ctrlsWindow?.UpdateControls();

        var mainWindow = app.NewMainWindow;
        var shellWindow = mainWindow?.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;
        shellWindow?.ActiveView?.RefreshAllDockWidgets();
    }
}

sealed public class StripIndexArg : IEditCommand
{
    List<int> m_points = new List<int>();
    List<int> m_origPoints = new List<int>();

    public StripIndexArg()
    {
    }
    public StripIndexArg(int pt)
    {
        // -1 stands for no point and gives an empty selection.
        if (pt != -1)
            m_points.Add(pt);
    }
    public StripIndexArg(List<int> points)
    {
        foreach (int pt in points)
            m_points.Add(pt);
    }

    public override string TypeName => "SelectStripPoints";
    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(ActionContext app)
    {
        return "Select strip point";
    }

    public override void Clear()
    {
        m_points.Clear();
        m_origPoints.Clear();
    }

    public override void Copy(IEditCommand src)
    {
        // Only the target selection is copied. The remembered original stays empty until
        // RememberOrigValue or CopyOrigValue fills it.
        Clear();
        StripIndexArg act = (StripIndexArg)src;
        foreach (int pt in act.m_points)
            m_points.Add(pt);
    }
    public override IEditCommand Clone()
    {
        StripIndexArg act = new();
        act.Copy(this);
        return act;
    }

    public override void Execute(ActionContext app)
    {
        app.SetSelectedPoints(m_points);

        var mainWindow0 = app.NewShellWindow;
        if (mainWindow0 != null)
        {
            // The active MappingView of the shell window takes priority. Once it is refreshed, the
            // separate MappingWindow is not touched.
            var view = mainWindow0.ActiveView as MappingView;
            if (view != null)
            {
                view.Refresh();
                return;
            }
        }

        MappingWindow mw = app.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
        if (mw != null)
        {
            StripEditorUC ed = mw.StripEditorDockWindow.UC;
            // Controls are updated before the editor is redrawn.
            mw.UpdateControls();
            ed.Redraw();
        }
    }

    public override void InvExecute(ActionContext app)
    {
        app.SetSelectedPoints(m_origPoints);

        var mainWindow0 = app.NewShellWindow;
        if (mainWindow0 != null)
        {
            var view = mainWindow0.ActiveView as MappingView;
            if (view != null)
            {
                view.Refresh();
                return;
            }
        }

        MappingWindow mw = app.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
        if (mw != null)
        {
            StripEditorUC ed = mw.StripEditorDockWindow.UC;
            mw.UpdateControls();
            ed.Redraw();
        }
    }

    public override void RememberOrigValue(ActionContext app)
    {
        // Copies the items so that later changes to the current selection do not alter what
        // InvExecute restores.
        m_origPoints.Clear();
        foreach (int p in app.SelPoints)
            m_origPoints.Add(p);
    }

    public override bool CopyOrigValue(IEditCommand src)
    {
        if (!CompareProperty(src))
            return false;
        StripIndexArg act = (StripIndexArg)src;
        m_origPoints.Clear();
        foreach (int p in act.m_origPoints)
            m_origPoints.Add(p);
        return true;
    }

    public override bool CompareProperty(IEditCommand src)
    {
        // Any other selection command matches, whatever points it holds.
        return (src.TypeName == TypeName);
    }
}

/// <summary>
/// Renames one LED strip and restores the previous name on undo.
/// </summary>
sealed public class RenameStripCommand : IEditCommand
{
    int m_index = 0;
    string m_value = "";
    string m_origValue = "";

    public override string TypeName => "SetStripName";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext app)
    {
        return "Set strip name " + m_value;
    } 

    public override void Clear()
    {
        // After Clear the index is -1, which addresses no strip. It must point to an existing
        // strip before Execute, InvExecute or RememberOrigValue runs.
        m_index = -1;
        m_value = "";
        m_origValue = "";
    }

    public override void Copy(IEditCommand src)
    {
        Clear();
        RenameStripCommand act = (RenameStripCommand)src;
        m_index = act.m_index;
        m_value = act.m_value;
        m_origValue = act.m_origValue;
    }
    public override IEditCommand Clone()
    {
        RenameStripCommand act = new RenameStripCommand();
        act.Copy(this);
        return act;
    }

    public override void Execute(ActionContext app)
    {
        var ws = app.WEStrips.LEDStrips;
        ws[m_index].Name = m_value;

        var mainWindow0 = app.NewShellWindow;
        if (mainWindow0 != null)
        {
            var view = mainWindow0.ActiveView as MappingView;
            if (view != null)
                view.Refresh();
        }
    }

    public override void InvExecute(ActionContext app)
    {
        var ws = app.WEStrips.LEDStrips;
        ws[m_index].Name = m_origValue;

        var mainWindow0 = app.NewShellWindow;
        if (mainWindow0 != null)
        {
            var view = mainWindow0.ActiveView as MappingView;
            if (view != null)
                view.Refresh();
        }
    }

    /// <summary>
    /// Commands match when they rename the same strip, and the new name is not compared.
    /// </summary>
    public override bool CompareProperty(IEditCommand src)
    {
        if (src.TypeName != TypeName)
            return false;
        RenameStripCommand act = (RenameStripCommand)src;
        if (act.m_index != m_index)
            return false;
        return true;
    }
    public override void RememberOrigValue(ActionContext app)
    {
        var ws = app.WEStrips.LEDStrips;
        m_origValue = ws[m_index].Name;
    }
    public override bool CopyOrigValue(IEditCommand src)
    {
        // Casts without a type check, so src must already have matched through CompareProperty.
        RenameStripCommand act = (RenameStripCommand)src;
        m_origValue = act.m_origValue;
        return true;
    }
}
