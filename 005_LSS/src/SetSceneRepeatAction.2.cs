[ByteTag(1)]
public sealed partial class SetSceneRepeatAction : IEditCommand
{
    private bool originalRepeat;
    private bool newRepeat;
    private SceneAddress sceneAddress;

    public SetSceneRepeatAction()
    {
    }

    public SetSceneRepeatAction(SceneItem scene, bool repeat)
    {
        newRepeat = repeat;
    }

    public override string TypeName => "SetSceneRepeat";

    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// The text depends only on the new value, not on the original one.
    /// </summary>
    public override string GenerateDescription(ActionContext context)
    {
        if (newRepeat)
        {
            return "Set repeat";
        }
        else
        {
            return "Unset repeat";
        }
    }

    public override void Clear()
    {
        originalRepeat = false;
        newRepeat = false;
        sceneAddress = SceneAddress.Unset;
    }

    public override void Copy(IEditCommand command)
    {
        Clear();
        // The cast throws InvalidCastException if the command is of any other type. Clear runs
        // first, so the fields are reset before that happens.
        SetSceneRepeatAction aAsSetSceneRepeat = (SetSceneRepeatAction)command;

        originalRepeat = aAsSetSceneRepeat.originalRepeat;
        newRepeat = aAsSetSceneRepeat.newRepeat;
        sceneAddress = aAsSetSceneRepeat.sceneAddress;
    }

    public override IEditCommand Clone()
    {
        // Copying into a fresh instance gives a clone that later changes to this command do not
        // affect.
        SetSceneRepeatAction clone = new SetSceneRepeatAction();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(ActionContext editor)
    {
        SceneItem scene = editor.Workspace.GetScene(sceneAddress);

        scene.IsRepeat = newRepeat;
    }

    /// <summary>
    /// Undo restores originalRepeat. RememberOrigValue must therefore run on the same scene before
    /// Execute, or undo writes back false, the value set by Clear.
    /// </summary>
    public override void InvExecute(ActionContext editor)
    {
        SceneItem scene = editor.Workspace.GetScene(sceneAddress);

        scene.IsRepeat = originalRepeat;
    }

    public override void RememberOrigValue(ActionContext editor)
    {
        // Reads the scene's current value before it is changed, so that InvExecute can put it
        // back.
        SceneItem scene = editor.Workspace.GetScene(sceneAddress);

        originalRepeat = scene.IsRepeat;
    }
}
