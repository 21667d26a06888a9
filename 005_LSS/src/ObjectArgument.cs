/// <summary>
/// Command that adds one example workspace item to the example list and undoes the insertion by
/// removing the last entry of ExampleList, not the item by identity, so that undo relies on the
/// item still being in the last position. Copy duplicates the item; Clear drops the reference,
/// after which GenerateDescription throws.
/// </summary>
public sealed class ObjectArgument : IEditCommand
{
    private ExampleWorkspaceItem item;

    public ObjectArgument(ExampleWorkspaceItem item)
    {
        this.item = item;
    }

    public override string TypeName
    {
        get { return "InsertExampleListItem"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(ActionContext appData)
    {
        return "Insert example list item \"" + item.ExampleText + "\"";
    }

    public override void Clear()
    {
        item = null;
    }

    public override void Copy(IEditCommand from)
    {
        Clear();

        ObjectArgument fromAction = (ObjectArgument)from;

        // Throws if the source command's item is null, for example after Clear was called on it.
        item = fromAction.item.Duplicate();
    }

    public override IEditCommand Clone()
    {
        ChangeExampleTextAction newItem = new ChangeExampleTextAction();

        newItem.Copy(this);
        return newItem;
    }

    public override void Execute(ActionContext appData)
    {
        appData.WEExamples.AddExample(item);
    }

    public override void InvExecute(ActionContext appData)
    {
        appData.WEExamples.RemoveExampleAt(appData.WEExamples.ExampleList.Count - 1);
    }
}
