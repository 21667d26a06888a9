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
