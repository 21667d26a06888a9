/*
 * An edit command of the Select kind that stands for clearing the strip selection, with a fixed
 * type name and description. It holds a private list of strip values that only CopyOrigValue
 * fills, by taking them from another command of this type.
 */
using System.Collections.Generic;

public sealed class ClearSelectionCommand : IEditCommand
{
    private List<int> _strips = new();

    public override string TypeName => "UnselectAllStrips";

    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(ActionContext log)
    {
        return "Unselect all strips";
    }
    
    public override void Clear()
    {
      
    }

    public override void Copy(IEditCommand action)
    {
      
    }

    public override IEditCommand Clone()
    {
        // Copy has an empty body, so the clone starts with an empty strip list.
        var action = new ClearSelectionCommand();
        action.Copy(this);

        return action;
    }

    public override bool CopyOrigValue(IEditCommand action)
    {
        // CompareProperty returns false for every input, so this check always returns false before
        // the list is touched.
        if (!CompareProperty(action))
            return false;

        var unselectAllStrips = action as ClearSelectionCommand;

        _strips.Clear();

        foreach (var val in unselectAllStrips!._strips)
            _strips.Add(val);

        return true;
    }

    public override bool CompareProperty(IEditCommand action)
    {
        return false;
    }
}
