/*
 * Undoable rename of one show, chosen by its index in the workspace's show list. RememberOrigValue
 * must run before Execute so InvExecute has the old name to restore; both directions refresh the
 * show controls of whichever main views exist. Execute also checks the new name for a few command
 * phrases.
 */
using FenbeRa.SystemUtils;
using LSS.ExceptionHandler;

public sealed class RenameShowAction : CommandBase2
{
    /// <summary>
    /// The name to restore on undo, filled by RememberOrigValue.
    /// </summary>
    string old_name = "";
    string _name = "";
    /// <summary>
    /// -1 until set; neither direction range-checks it before indexing Shows.
    /// </summary>
    int _show_index = -1;

    public override string TypeName
    {
        get { return "RenameShow"; }
    }
    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }
    public override string GenerateDescription(MainViewModel ce)
    {
        return "Rename " + _name;
    }
    public override void Clear()
    {
        _name = "";
        old_name = "";
        _show_index = -1;
    }
    public override void Copy(CommandBase2 bo)
    {
        Clear();
        RenameShowAction sn = (RenameShowAction)bo;
        _name = sn._name;
        old_name = sn.old_name;
        _show_index = sn._show_index;
    }
    public override CommandBase2 Clone()
    {
        RenameShowAction s = new RenameShowAction();
        s.Copy(this);
        return s;
    }
    public override void Execute(MainViewModel ce)
    {
        // Names are compared in lower case. The crash phrases run the test crash handler, and the
        // debug and new-design phrases set view-model flags; none of them returns early, so the
        // phrase also becomes the show's name.
        if ((_name.ToLower() == "crash please") || (_name.ToLower() == "please crash"))
        {
            LSSUnhandledExceptionHandler.RunTestCrash();
        }
        if (_name.ToLower() == "/debug on")
        {
            ce.DebugPresenterTiming = true;
        }
        if (_name.ToLower() == "/debug off")
        {
            ce.DebugPresenterTiming = false;
        }
        if (_name.ToLower() == "/newdesign on")
        {
            ce.UseNewDesign = true;
        }
        if (_name.ToLower() == "/newdesign off")
        {
            ce.UseNewDesign = false;
        }

        ScenePreview s = ce.Workspace.WEShows.Shows[_show_index];
        s.Name = _name;
        // Either main view may be absent or have no shows control, so each one is checked before
        // its refresh.
        LSS.GUI.MainWindow.MainWindow mw = ce.MainWindow;
        if (mw != null && mw.ShowsUC != null)
        {
            mw.ShowsUC.UpdateShowTabs();
        }
        LSS.GUI.NewDesign.MainWindow.MainView v2 = ce.NewMainWindow;
        if (v2 != null && v2.ShowsUC != null)
        {
            v2.ShowsUC.UpdateControls();
        }
    }
    public override void InvExecute(MainViewModel ce)
    {
        ScenePreview s = ce.Workspace.WEShows.Shows[_show_index];
        s.Name = old_name;
        LSS.GUI.MainWindow.MainWindow mw = ce.MainWindow;
        if (mw != null && mw.ShowsUC != null)
        {
            mw.ShowsUC.UpdateShowTabs();
        }
        LSS.GUI.NewDesign.MainWindow.MainView v2 = ce.NewMainWindow;
        if (v2 != null && v2.ShowsUC != null)
        {
            v2.ShowsUC.UpdateControls();
        }
    }
    /// <summary>
    /// Copy carries old_name over, so a clone made after this call can also undo.
    /// </summary>
    public override void RememberOrigValue(MainViewModel ce)
    {
        ScenePreview s = ce.Workspace.WEShows.Shows[_show_index];
        old_name = s.Name;
    }

}
