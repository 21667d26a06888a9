/*
 * Moves one element of the edited video scene's element list from index before to slot after, and
 * back again for undo. Execute removes the element and reinserts it, and InvExecute reverses that
 * using the same index arithmetic. After either direction, every element raises Order and
 * OrderTitle change notifications and the scene rebuilds its configuration. Clone builds an empty
 * instance and fills it through Copy.
 */
global using MoveVideoElementCommand = MoveElementAction;
using LSS.Data.Scenes.VideoScenes;
using ReactiveUI;

public sealed class MoveElementAction : CommandBase2
{
    /// <summary>
    /// -1 marks an unset index; the parameterless constructor leaves both at -1 until Copy fills
    /// them.
    /// </summary>
    private int after = -1;
    private int before = -1;

    public MoveElementAction()
    {
    }

    public MoveElementAction(int before, int after)
    {
        this.before = before;
        this.after = after;
    }

    public override string TypeName => "MoveVideoElement";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel sender)
    {
        VideoScene videoScene = sender.VideoSceneForEdit;
        // Reads whichever element sits at index before when called, so the name depends on whether
        // the move has been executed.
        SceneElement el = videoScene.Elements[before];
        return "Move " + el.IG.DisplayName;
    }

    public override void Clear()
    {
        after = -1;
        before = -1;
    }

    public override void Copy(CommandBase2 action)
    {
        Clear();
        MoveElementAction comingAction = (MoveElementAction)action;
        after = comingAction.after;
        before = comingAction.before;
    }

    public override CommandBase2 Clone()
    {
        MoveElementAction action = new MoveElementAction();
        action.Copy(this);
        return action;
    }

    public override void Execute(MainViewModel context)
    {
        VideoScene videoScene = context.VideoSceneForEdit;
        SceneElement element = videoScene.Elements[before];
        videoScene.Elements.RemoveAt(before);
        // after counts slots in the list before removal, so a forward move lands one lower: with
        // A,B,C,D, before=0 and after=3, removing A gives B,C,D and inserting at 2 gives B,C,A,D.
        videoScene.Elements.Insert(before < after ? after - 1 : after, element);

        // A move shifts every element between the two indices, so all elements are notified rather
        // than just the moved one.
        foreach (SceneElement el in videoScene.Elements)
        {
            el.IG.RaisePropertyChanged("Order");
            el.IG.RaisePropertyChanged("OrderTitle");
        }

        videoScene.ForceConfigurationRebuild();
    }

    public override void InvExecute(MainViewModel context)
    {
        VideoScene videoScene = context.VideoSceneForEdit;
        // Same slot Execute inserted into: in the A,B,C,D example index 2 holds A, which goes back
        // to index 0.
        int index = before < after ? after - 1 : after;
        SceneElement element = videoScene.Elements[index];
        videoScene.Elements.RemoveAt(index);
        videoScene.Elements.Insert(before, element);

        foreach (SceneElement el in videoScene.Elements)
        {
            el.IG.RaisePropertyChanged("Order");
            el.IG.RaisePropertyChanged("OrderTitle");
        }

        videoScene.ForceConfigurationRebuild();
    }
}
