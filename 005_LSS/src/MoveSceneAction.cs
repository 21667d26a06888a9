/// <summary>
/// moves a scene to another position in its bank
/// </summary>
public sealed class MoveSceneAction : IEditCommand
{
    /// <summary>
    /// Both addresses stay Unset until set by the two-argument constructor or by Copy.
    /// </summary>
    private SceneAddress fromAddress = SceneAddress.Unset;
    private SceneAddress toAddress = SceneAddress.Unset;

    /// <summary>
    /// The positions actually used by the last Execute after adjustment, which InvExecute reverses;
    /// -1 means not executed. Copy does not transfer them, so a clone starts unexecuted.
    /// </summary>
    private int executedFromIndex = -1;
    private int executedToIndex = -1;

    public MoveSceneAction()
    {
        
    }
    
    public MoveSceneAction(SceneAddress from, SceneAddress to)
    {
        fromAddress = from;
        toAddress = to;
    }

    public override string TypeName => "MoveScene";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext context)
    {
        return "Move scene";
    }

    public override void Clear()
    {
        fromAddress = SceneAddress.Unset;
        toAddress = SceneAddress.Unset;
    }

    public override void Copy(IEditCommand source)
    {
        Clear();

        var temp = (MoveSceneAction)source;
        fromAddress = temp.fromAddress;
        toAddress = temp.toAddress;
    }

    public override IEditCommand Clone()
    {
        var clone = new MoveSceneAction();

        clone.Copy(this);

        return clone;
    }
    
    public override void Execute(ActionContext appContext)
    {
        var bank = appContext.WEBanks.Banks[fromAddress.BankIndex];
        var scene = bank.Scenes[fromAddress.SceneIndex];

        // A missing scene or the shared OffScene is never moved, and the executed indices are left
        // unchanged.
        if(scene == null || ReferenceEquals(scene, OffScene.GetInstance()))
            return;

        var moveFrom = fromAddress.SceneIndex;
    
        var moveTo = toAddress.SceneIndex;

        // Removing first shifts every later scene down one place, so a forward target is
        // decremented: moving index 1 to 4 in six scenes inserts at 3. The result is then clamped
        // to 0 through Count.
        bank.RemoveSceneAt(moveFrom, false);

        if (moveFrom < moveTo)
            moveTo--;

        if (moveTo < 0)
            moveTo = 0;

        if (moveTo > bank.Scenes.Count)
            moveTo = bank.Scenes.Count;

        bank.InsertScene(moveTo, scene);

        executedFromIndex = moveFrom;
        executedToIndex = moveTo;
    }
    
    public override void InvExecute(ActionContext appContext)
    {
        if (fromAddress == SceneAddress.Unset || toAddress == SceneAddress.Unset)
            return;

        if (executedFromIndex < 0 || executedToIndex < 0)
            return;

        var bank = appContext.WEBanks.Banks[fromAddress.BankIndex];

        if(executedToIndex < 0 || executedToIndex >= bank.Scenes.Count)
            return;

        var scene = bank.Scenes[executedToIndex];

        if(scene == null || ReferenceEquals(scene, OffScene.GetInstance()))
            return;
        
        // Takes the scene from the position Execute placed it at and puts it back at the original
        // index, for example removing at 3 and inserting at 1 after a move from 1 to 3.
        var moveFrom = executedToIndex;

        var moveTo = executedFromIndex;
        
        bank.RemoveSceneAt(moveFrom, false);

        if (moveTo < 0)
            moveTo = 0;
        
        if (moveTo > bank.Scenes.Count)
            moveTo = bank.Scenes.Count;

        bank.InsertScene(moveTo, scene);
    }
}
