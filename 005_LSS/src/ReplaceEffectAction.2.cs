/*
 * Undoable swap of the effect on one clip, which is addressed by a show selection and a clip
 * index. RememberOrigValue must run before InvExecute, because the original effect is captured
 * only there. Execute and InvExecute assign to the clip the result of __n3e7e1b4293671705af519192
 * on the new or the original effect. ExecuteCore then refreshes that clip's preview, the window
 * previews and the preview time.
 */
using LSS.GUI.MainWindow;

public sealed class ReplaceEffectAction : IEditCommand
{
    private Effect _newEffect;
    private Effect _origEffect;
    private ShowSelection _selection = ShowSelection.Empty;
    /// <summary>
    /// Stays -1 until a constructor or Copy sets it, and Clear returns it to -1.
    /// </summary>
    private int _clipIndex = -1;

    public ReplaceEffectAction()
    {
    }

    public ReplaceEffectAction(ShowSelection selection, int clipIndex, Effect newEffect)
    {
        _selection = selection;
        _clipIndex = clipIndex;
        _newEffect = newEffect;
    }

    public override string TypeName
    {
        get { return "Replace effect"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override void Clear()
    {
        _selection.Reset();
        _clipIndex = -1;
        _origEffect = null;
        _newEffect = null;
    }

    /// <summary>
    /// All four fields are assigned, so no Clear is needed first; a null effect stays null instead
    /// of having __n3e7e1b4293671705af519192 called on it.
    /// </summary>
    public override void Copy(IEditCommand other)
    {
        var source = (ReplaceEffectAction) other;
        _selection = source._selection;
        _clipIndex = source._clipIndex;
        _origEffect = source._origEffect != null ? source._origEffect.__n3e7e1b4293671705af519192() : null;
        _newEffect = source._newEffect != null ? source._newEffect.__n3e7e1b4293671705af519192() : null;
    }

    /// <summary>
    /// Builds an empty command and fills it through Copy.
    /// </summary>
    public IEditCommand CreateCopy()
    {
        var copy = new ReplaceEffectAction();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(ActionContext context)
    {
        var timeline = Timeline.GetTimelineOf(_selection);
        var clip = Timeline.GetClipOf(timeline, _clipIndex);
        clip.Effect = _newEffect.__n3e7e1b4293671705af519192();
    }

    public override void InvExecute(ActionContext context)
    {
        var timeline = Timeline.GetTimelineOf(_selection);
        var clip = Timeline.GetClipOf(timeline, _clipIndex);
        clip.Effect = _origEffect.__n3e7e1b4293671705af519192();
    }

    /// <summary>
    /// The clip is looked up again rather than kept from Execute, and each window is refreshed only
    /// if the context holds it.
    /// </summary>
    public override void ExecuteCore(ActionContext context)
    {
        var timeline = Timeline.GetTimelineOf(_selection);

        TimelineEvent clip = Timeline.GetClipOf(timeline, _clipIndex);

        LSS.GUI.MainWindow.TimelineUC timelineUC = context.hvs(timeline);
        if (timelineUC != null)
        {
            timelineUC.ResetPreview(clip);
        }

        LSS.GUI.MainWindow.MainWindow? mainWindow = context.MainOpenedWindow;
        if (mainWindow != null)
        {
            mainWindow.RedrawPreviews();
        }

        var mainView = context.NewMainWindow;
        if (mainView != null)
        {
            mainView.MainWindowModel.PreviewTime = context.RenderingContext.GetRenderer().GetPreviewTime();
        }
    }

    /// <summary>
    /// Captures the clip's current effect before Execute replaces it; without this call, InvExecute
    /// has no original effect to restore.
    /// </summary>
    public override void RememberOrigValue(ActionContext context)
    {
        var timeline = Timeline.GetTimelineOf(_selection);
        var clip = Timeline.GetClipOf(timeline, _clipIndex);
        _origEffect = clip.Effect.__n3e7e1b4293671705af519192();
    }
}
