/*
 * An undoable edit that appends an example item to model.WEExamples. Undo removes the last entry
 * in ExampleList.
 */
global using ObjectArgument = LSS.InsertExampleListItemAction;
namespace LSS;

public sealed class InsertExampleListItemAction : CommandBase2 {
    private ExampleWorkspaceObject item;
    public InsertExampleListItemAction(
        ExampleWorkspaceObject newItem
    ) {
        item = newItem;
    }

    public override string TypeName => "InsertExampleListItem";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel model) {
        return "Insert example list item \"" + item.ExampleText + "\"";
    }

    public override void Clear() {
        item = null;
    }

    public override void Copy(CommandBase2 source) {
        Clear();
        var c = (InsertExampleListItemAction)source;
        // Copy calls Duplicate on the item, so a clone does not share its item object with the
        // source.
        item = c.item.Duplicate();
    }

    public override CommandBase2 Clone() {
        InsertExampleListItemAction copy = new InsertExampleListItemAction(null);
        copy.Copy(this);
        return copy;
    }

    public override void Execute(MainViewModel model) {
        model.WEExamples.AddExample(item);
    }

    public override void InvExecute(MainViewModel model) {
        // Removes the last entry, which matches the inserted item only while it is still last in
        // ExampleList.
        model.WEExamples.RemoveExampleAt(model.WEExamples.ExampleList.Count - 1);
    }
}
