/// <summary>
/// Undoable edit that swaps the effect held by one timeline entry, located by a panel selection and
/// an effect id. RememberOrigValue must run before InvExecute: it captures the current effect into
/// _origEffectClone, which InvExecute dereferences with the null-forgiving operator. Execute
/// likewise needs a non-null replacement effect. Both Execute and InvExecute install whatever
/// CreateNewInstance returns rather than the stored object, and ExecuteCore then refreshes the
/// timeline preview and the open windows.
/// </summary>
[ByteMarker(1)]
[ByteTag(0)]
public sealed class ReplaceEffectAction : CommandBase2
{
    EffectBase? _effectClone;

    EffectBase? _origEffectClone;

    ShowSelection _streamData = ShowSelection.Empty;

    int _effectId = -1;

    public ReplaceEffectAction()
    {
    }

    /// <summary>
    /// The effect is stored as passed, without calling CreateNewInstance. Null is accepted here,
    /// but then Execute throws.
    /// </summary>
    public ReplaceEffectAction(ShowSelection streamData, int effectId, EffectBase? effect)
    {
        _streamData = streamData;
        _effectId = effectId;
        _effectClone = effect;
    }

    public override string TypeName
    {
        get
        {
            return "Replace effect";
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }


    public override void Clear()
    {
        _streamData.Clear();
        _effectId = -1;
        _origEffectClone = null;
        _effectClone = null;
    }

    public override void Copy(CommandBase2 toCopy)
    {
        // The cast throws InvalidCastException for any other command type. The selection is shared
        // by assignment, while both effects are re-created through CreateNewInstance, and null
        // stays null.
        ReplaceEffectAction copyFrom = (ReplaceEffectAction)toCopy;
        _streamData = copyFrom._streamData;
        _effectId = copyFrom._effectId;
        _origEffectClone = (copyFrom._origEffectClone != null) ? copyFrom._origEffectClone.CreateNewInstance() : null;
        _effectClone = (copyFrom._effectClone != null) ? copyFrom._effectClone.CreateNewInstance() : null;

    }

    public CommandBase2 Clone2()
    {
        ReplaceEffectAction ret = new();
        ret.Copy(this);
        return ret;
    }

    public override void Execute(MainViewModel context)
    {
        Timeline selPanel = Timeline.GetByPanelId(_streamData);

        TimelineEvent effect = Timeline.GetEffectEntry(selPanel, _effectId);
        effect.Effect = _effectClone!.CreateNewInstance();
    }

    public override void InvExecute(MainViewModel context)
    {
        Timeline selPanel = Timeline.GetByPanelId(_streamData);

        TimelineEvent effect = Timeline.GetEffectEntry(selPanel, _effectId);
        effect.Effect = _origEffectClone!.CreateNewInstance();
    }

    public override void ExecuteCore(MainViewModel context)
    {
        Timeline selPanel = Timeline.GetByPanelId(_streamData);

        // Each view lookup can yield null when that window isn't open, and each refresh below is
        // skipped on its own in that case.
        LSS.GUI.MainWindow.TimelineUC? ftl = context.GetMainWindowTimeline(selPanel);

        TimelineEvent effect = Timeline.GetEffectEntry(selPanel, _effectId);
        if (ftl != null)
            ftl.ResetPreview(effect);

        LSS.GUI.MainWindow.MainWindow? mainWindow = context.MainOpenedWindow;
        if (mainWindow != null)
            mainWindow.RedrawPreviews();

        LSS.GUI.NewDesign.MainWindow.MainView? mainWindow2 = context.NewMainWindow;
        if (mainWindow2 != null)
            mainWindow2.MainWindowModel.PreviewTime = context.RenderingContext.GetGlobalMasterTimeline().GetCurrentTimeInMs();

    }

    public override void RememberOrigValue(MainViewModel context)
    {
        Timeline selPanel = Timeline.GetByPanelId(_streamData);

        TimelineEvent effect = Timeline.GetEffectEntry(selPanel, _effectId);
        // Must be called while the entry still holds the original effect, that is, before Execute
        // replaces it.
        _origEffectClone = effect.Effect.CreateNewInstance();
    }
}
