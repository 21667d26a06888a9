/*
 * Undoable edit command that swaps the background image path of the mapping views:
 * RememberOrigValue captures the current path before the change, Execute applies the new one and
 * InvExecute restores the captured one. Both directions use the same refresh route, refreshing the
 * active MappingView of the new shell window when there is one and otherwise redrawing the strip
 * editor of the first MappingWindow.
 */
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Mapping;

public sealed class OpenCloseBackgroundAction : IEditCommand
{
    string m_NewBGPath;
    string m_OrigBGPath;

    public override string TypeName => "OpenCloseBackground";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext recorder) => "Open background {filePath}";

    public override void Clear()
    {
        m_NewBGPath = "";
        m_OrigBGPath = "";
    }

    public override void Copy(IEditCommand va)
    {
        Clear();
        // The cast throws if va is another command type, so callers must pass an
        // OpenCloseBackgroundAction.
        OpenCloseBackgroundAction vao = (OpenCloseBackgroundAction)va;

        this.m_NewBGPath = vao.m_NewBGPath;
        this.m_OrigBGPath = vao.m_OrigBGPath;
    }

    public override IEditCommand Clone()
    {
        OpenCloseBackgroundAction ret = new OpenCloseBackgroundAction();
        ret.Copy(this);
        return (ret);
    }

    public override void Execute(ActionContext recorder)
    {
        // The new-design view is refreshed only when it is the active shell view; in every other
        // case the path is still set and the old-design strip editor is redrawn instead.
        if (recorder.NewShellWindow is ShellWindow shellsWindow)
        {
            if (shellsWindow.ActiveView is MappingView mappingView)
            {
                recorder.WEViews.BackgroundPath = m_NewBGPath;
                mappingView.Refresh();

                return;
            }
        }

        recorder.WEViews.BackgroundPath = m_NewBGPath;

        MappingWindow mw = recorder.GetFirstWindow(typeof(MappingWindow)) as MappingWindow;
        StripEditorUC uc = mw.StripEditorDockWindow.UC;
        uc.Redraw();
    }

    public override void InvExecute(ActionContext recorder)
    {
        if (recorder.NewShellWindow is ShellWindow shellsWindow)
        {
            if (shellsWindow.ActiveView is MappingView mappingView)
            {
                recorder.WEViews.BackgroundPath = m_OrigBGPath;
                mappingView.Refresh();

                return;
            }
        }

        recorder.WEViews.BackgroundPath = m_OrigBGPath;

        MappingWindow mw = recorder.GetFirstWindow(typeof(MappingWindow)) as MappingWindow;
        StripEditorUC uc = mw.StripEditorDockWindow.UC;
        uc.Redraw();
    }

    /// <summary>
    /// Matches any command of this type regardless of its paths, so two background changes count as
    /// the same property.
    /// </summary>
    public override bool CompareProperty(IEditCommand other) => other.TypeName == TypeName;

    public override void RememberOrigValue(ActionContext recorder)
    {
        m_OrigBGPath = recorder.WEViews.BackgroundPath;
    }

    /// <summary>
    /// Copies only the original path and keeps this command's new path; the cast throws for other
    /// command types.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand other)
    {
        OpenCloseBackgroundAction va = (OpenCloseBackgroundAction)other;

        this.m_OrigBGPath = va.m_OrigBGPath;
        return true;
    }
}
