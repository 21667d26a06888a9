/*
 * Changes which animation point is selected in the view model and can undo that change.
 * RememberOrigValue must run before Execute to capture the previous selection that InvExecute
 * restores. CompareProperty matches any other select-point action by type alone, and CopyOrigValue
 * then takes over that action's remembered index. Both Execute and InvExecute update the last
 * opened window and refresh the last shell view, whichever of them exist.
 */
using LSS; using LSS.GUI; using LSS.GUI.NewDesign.Shell; using LSS.GUI.NewDesign.VideoSceneWindow;

[ByteMarker( 1 )]
[ByteTag( 0 )]
public sealed class SelectAnimPointAction : CommandBase2
{
    /// <summary>
    /// -1 for both the new and the remembered index means "no point".
    /// </summary>
    int pointIndex = -1;
    int origPointIndex = -1;

    public SelectAnimPointAction() { }

    public SelectAnimPointAction(int index)
    {
        pointIndex = index;
    }

    public override string TypeName
    {
        get { return "SelectAnimPoint"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Select; }
    }

    public override string GenerateDescription(MainViewModel viewModel)
    {
        return $"Select point {pointIndex}";
    }

    public override void Clear()
    {
        pointIndex = -1;
        origPointIndex = -1;
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();
        // Copies the original index along with the new one, so a clone can still undo.
        SelectAnimPointAction source = other as SelectAnimPointAction;
        pointIndex = source.pointIndex;
        origPointIndex = source.origPointIndex;
    }

    public override CommandBase2 Clone()
    {
        SelectAnimPointAction r = new SelectAnimPointAction();
        r.Copy(this);
        return r;
    }

    public override void Execute(MainViewModel viewModel)
    {
        viewModel.SelAnimPointIndex = pointIndex;
        LSSWindow window = viewModel.LastOpenedWindow;
        window?.UpdateControls();
        LSS.GUI.NewDesign.ShellView shellView = viewModel.LastOpenedShellView;
        shellView?.Refresh();
    }

    /// <summary>
    /// If RememberOrigValue was never called, this sets the selection back to -1.
    /// </summary>
    public override void InvExecute(MainViewModel viewModel)
    {
        viewModel.SelAnimPointIndex = origPointIndex;
        LSSWindow window = viewModel.LastOpenedWindow;
        window?.UpdateControls();
        LSS.GUI.NewDesign.ShellView shellView = viewModel.LastOpenedShellView;
        shellView?.Refresh();
    }

    public override void RememberOrigValue(MainViewModel viewModel)
    {
        origPointIndex = viewModel.SelAnimPointIndex;
    }

    /// <summary>
    /// Returns false and leaves origPointIndex unchanged when other is a different action type.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 other)
    {
        if (!CompareProperty(other))
            return false;
        SelectAnimPointAction source = other as SelectAnimPointAction;
        origPointIndex = source.origPointIndex;
        return true;
    }

    /// <summary>
    /// Only the type name is compared; the point indices play no part.
    /// </summary>
    public override bool CompareProperty(CommandBase2 other)
    {
        return other.TypeName == TypeName;
    }
}
