/*
 * Undoable edit that moves one element within the Elements list of
 * ActionContext.VideoSceneForEdit. Only two indices are stored, so Execute and InvExecute act on
 * the current list and expect it to be in the matching order. Both then notify the order of every
 * element and rebuild the scene configuration.
 */
using ReactiveUI;
using LSS.Data.Scenes.VideoScenes;
using FenbeRa.Xml;

public sealed class MoveVideoElementCommand : IEditCommand
{
    public MoveVideoElementCommand() { }

    public MoveVideoElementCommand(int originalIndex, int newPosition)
    {
        _originalIndex = originalIndex;
        _newPosition = newPosition;
    }

    /// <summary>
    /// -1 marks an unset index. _newPosition is an insertion point counted before the element is
    /// removed.
    /// </summary>
    private int _originalIndex = -1;
    private int _newPosition = -1;

    public override string TypeName => "MoveVideoElement";
    public override ActionKind ActionType => ActionKind.Edit;

 
    /// <summary>
    /// Names the right element only while the list is still in its pre-move order.
    /// </summary>
    public override string GenerateDescription(ActionContext Context)
    {
        VideoScene scene = Context.VideoSceneForEdit;
        SceneElement element = scene.Elements[_originalIndex];
        return "Move " + element.IG.DisplayName;
    }

    public override void Clear()
    {
        _originalIndex = -1;
        _newPosition = -1;
    }

    public override void Copy(IEditCommand source)
    {
        Clear();
        // This is an explicit cast, so a source of another command type throws
        // InvalidCastException.
        var vmEditSource = (MoveVideoElementCommand)source;
        _originalIndex = vmEditSource._originalIndex;
        _newPosition = vmEditSource._newPosition;
    }

    public override IEditCommand Clone()
    {
        MoveVideoElementCommand clone = new MoveVideoElementCommand();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(ActionContext Context)
    {
        VideoScene scene = Context.VideoSceneForEdit;

        SceneElement element = scene.Elements[_originalIndex];

        scene.Elements.RemoveAt((_originalIndex));
        // A move down lands one lower after the removal: for [A,B,C,D] moved from 0 to 3, the
        // result is [B,C,A,D].
        scene.Elements.Insert((_originalIndex < _newPosition ? _newPosition - 1 : _newPosition), element);
        foreach (var e in scene.Elements)
        {
            e.IG.RaisePropertyChanged(nameof(e.IG.Order));
            e.IG.RaisePropertyChanged(nameof(e.IG.OrderTitle));
        }

        scene.ForceConfigurationRebuild();
    }

    public override void InvExecute(ActionContext Context)
    {

        VideoScene scene = Context.VideoSceneForEdit;

        // This is the index Execute inserted at, 2 in the example above, so reinserting the
        // element at _originalIndex restores [A,B,C,D].
        var newIndex = (_originalIndex < _newPosition ? _newPosition - 1 : _newPosition);   
        SceneElement element = scene.Elements[newIndex];

        scene.Elements.RemoveAt(newIndex);
        scene.Elements.Insert((_originalIndex), element);



        foreach (var e in scene.Elements)
        {
            e.IG.RaisePropertyChanged(nameof(e.IG.Order));
            e.IG.RaisePropertyChanged(nameof(e.IG.OrderTitle));
        }

        scene.ForceConfigurationRebuild();
    }
}
