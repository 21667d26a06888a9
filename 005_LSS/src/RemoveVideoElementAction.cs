/*
 * Removes one element from the scene being edited and puts it back on undo. RememberOrigValue
 * snapshots the element at elementIndex before Execute removes it, and InvExecute inserts a fresh
 * copy of that snapshot at the same index. After either change, every element in the scene raises
 * Order and OrderTitle change notifications, because positions after the index shift. The scene
 * then rebuilds its configuration before the view refreshes.
 */
using ReactiveUI;

public sealed class RemoveVideoElementAction : IEditCommand
{
    private int elementIndex = -1;
    /// <summary>
    /// Snapshot of the removed element, taken by RememberOrigValue; it is only copied, never
    /// inserted itself.
    /// </summary>
    private SceneElement vce;

    public RemoveVideoElementAction() { }
    public RemoveVideoElementAction(int aElementIndex)
    {
        elementIndex = aElementIndex;
    }

    public override string TypeName { get { return "RemoveVideoElement"; } }

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext execContext)
    {
        var scene = execContext.VideoSceneForEdit;
        // Reads the live element, so this must run while the element is still at elementIndex.
        var vce = scene.Elements[elementIndex];
        return "Remove " + vce.IG.DisplayName;
    }

    public override void Clear()
    {
        elementIndex = -1;
        vce = null;
    }

    public override void Copy(IEditCommand actionTo)
    {
        Clear();
        RemoveVideoElementAction action = actionTo as RemoveVideoElementAction;
        elementIndex = action.elementIndex;
        vce = action.vce.GetCopy();
    }

    public override IEditCommand Clone()
    {
        RemoveVideoElementAction copy = new RemoveVideoElementAction();
        copy.Copy(this);
        return copy;
    }

    override public void Execute(ActionContext execContext)
    {
        var scene = execContext.VideoSceneForEdit;
        var vce = scene.Elements[elementIndex];
        // The generator is detached from the scene and element before the element is cleared and
        // removed.
        vce.IG.ParentSV = null;
        vce.IG.ParentElem = null;

        vce.Clear();
        scene.Elements.RemoveAt(elementIndex);

        foreach (var vce0 in scene.Elements)
        {
            vce0.IG.RaisePropertyChanged(nameof(TimedSceneElement.Order));
            vce0.IG.RaisePropertyChanged(nameof(TimedSceneElement.OrderTitle));
        }

        scene.ForceConfigurationRebuild();

        // Refreshes the new-shell video scene view if that is the active view; without a new
        // shell, updates the last opened window.
        var wnd = execContext.NewShellWindow;
        if (wnd != null)
        {
            var activeView = wnd.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView;
            activeView?.Refresh();
        }
        else
        {
            var window = execContext.LastOpenedWindow;
            window?.UpdateControls();
            
        }
    }

    override public void InvExecute(ActionContext execContext)
    {
        var scene = execContext.VideoSceneForEdit;
        // A copy is inserted, so the stored snapshot stays unchanged for later redo and undo
        // cycles.
        var vce0 = vce.GetCopy();
        // The copy's generator is reattached to this scene and to the copy itself, reversing the
        // detach in Execute.
        vce0.IG.ParentSV = scene;
        vce0.IG.ParentElem = vce0;

        scene.Elements.Insert(elementIndex, vce0);
        foreach (var vce01 in scene.Elements)
        {
            vce01.IG.RaisePropertyChanged(nameof(TimedSceneElement.Order));
            vce01.IG.RaisePropertyChanged(nameof(TimedSceneElement.OrderTitle));
        }

        scene.ForceConfigurationRebuild();

        var wnd = execContext.NewShellWindow;
        if (wnd != null)
        {
            var activeView = wnd.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView;
            activeView?.Refresh();
        }
        else
        {
            var window = execContext.LastOpenedWindow;
            window?.UpdateControls();
        }
    }

    public override void RememberOrigValue(ActionContext execContext)
    {
        var scene = execContext.VideoSceneForEdit;
        var vce = scene.Elements[elementIndex];
        this.vce = vce.GetCopy();
    }
}
