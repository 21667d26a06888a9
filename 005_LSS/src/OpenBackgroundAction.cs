/*
 * Undoable command that sets the mapping background path and redraws the view that shows it; the
 * alias OpenCloseBackgroundAction names the same type. Execute applies the new path, and
 * InvExecute applies the path captured by RememberOrigValue. Both prefer a mapping view that is
 * active in the new shell, and otherwise redraw the strip editor of the opened mapping window.
 */
global using OpenCloseBackgroundAction = OpenBackgroundAction;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class OpenBackgroundAction : CommandBase2
{
    private string mPath;
    private string mOrigPath;
    public OpenBackgroundAction()
    {
    }

    public OpenBackgroundAction(string path)
    {
        mPath = path;
    }

    public override string TypeName
    {
        get { return "OpenCloseBackground"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(MainViewModel system)
    {
        return "Open background {filePath}";
    }

    public override void Clear()
    {
        mPath = "";
        mOrigPath = "";
    }

    public override void Copy(CommandBase2 action)
    {
        Clear();

        OpenBackgroundAction oa = (OpenBackgroundAction)action;
        mPath = oa.mPath;
        mOrigPath = oa.mOrigPath;
    }

    public override CommandBase2 Clone()
    {
        OpenBackgroundAction res = new OpenBackgroundAction();

        res.Copy(this);

        return res;
    }

    /// <summary>
    /// When the new shell's active view is a mapping view, only that view is refreshed. Otherwise
    /// the path is still set and the opened mapping window's strip editor is redrawn.
    /// </summary>
    public override void Execute(MainViewModel system)
    {
        ShellWindow newShell = system.NewShellWindow;

        if (newShell != null)
        {
            MappingView mapView = newShell.ActiveView as MappingView;

            if (mapView != null)
            {
                system.WEViews.BackgroundPath = mPath;
                mapView.Refresh();
                return;
            }
        }

        system.WEViews.BackgroundPath = mPath;
        MappingWindow mapping = system.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;

        StripEditorUC stripEditor = mapping.StripEditorDockWindow.UC;
        stripEditor.Redraw();
    }

    public override void InvExecute(MainViewModel system)
    {
        ShellWindow newShell = system.NewShellWindow;

        if (newShell != null)
        {
            MappingView mapView = newShell.ActiveView as MappingView;

            if (mapView != null)
            {
                system.WEViews.BackgroundPath = mOrigPath;
                mapView.Refresh();
                return;
            }
        }

        system.WEViews.BackgroundPath = mOrigPath;
        MappingWindow mapping = system.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;

        StripEditorUC stripEditor = mapping.StripEditorDockWindow.UC;
        stripEditor.Redraw();
    }

    /// <summary>
    /// Matches any action with the same type name, whatever its path.
    /// </summary>
    public override bool CompareProperty(CommandBase2 action)
    {
        return action.TypeName == TypeName;
    }

    /// <summary>
    /// Stores the current background path, which InvExecute puts back.
    /// </summary>
    public override void RememberOrigValue(MainViewModel system)
    {
        mOrigPath = system.WEViews.BackgroundPath;
    }

    /// <summary>
    /// Takes only the remembered original path from the other action and leaves this action's new
    /// path as it is.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 action)
    {
        OpenBackgroundAction oa = (OpenBackgroundAction)action;
        mOrigPath = oa.mOrigPath;
        return true;
    }
}
