/*
 * Undoable edit that replaces the example workspace object's text. RememberOrigValue captures the
 * current text, Execute writes the new text and InvExecute writes the captured one back, and each
 * of those two then refreshes the mapping window's example panel. Copy, Clone and CopyOrigValue
 * move the strings between instances of this command.
 */
using LSS.GUI.Mapping;

public sealed class ChangeExampleTextAction : IEditCommand
{
    private string _newText;
    private string _origText;

    public override string TypeName
    {
        get { return "ChangeExampleText"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(ActionContext context)
    {
        return "Set example text \"" + _newText + "\"";
    }

    /// <summary>
    /// After Clear both strings are empty, so GenerateDescription then shows Set example text "".
    /// </summary>
    public override void Clear()
    {
        _newText = "";
        _origText = "";
    }

    public override void Copy(IEditCommand other)
    {
        Clear();
        var source = (ChangeExampleTextAction) other;
        _newText = source._newText;
        _origText = source._origText;
    }

    public override IEditCommand Clone()
    {
        var copy = new ChangeExampleTextAction();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(ActionContext context)
    {
        context.WEExamples.ExampleWorkspaceObject.ExampleText = _newText;
        var mappingWindow = context.hxi(typeof(MappingWindow)) as MappingWindow;

        var exampleUC = mappingWindow.ExampleDockWindow.UC;
        exampleUC.UpdateControls();
    }

    public override void InvExecute(ActionContext context)
    {
        context.WEExamples.ExampleWorkspaceObject.ExampleText = _origText;
        var mappingWindow = context.hxi(typeof(MappingWindow)) as MappingWindow;

        var exampleUC = mappingWindow.ExampleDockWindow.UC;
        exampleUC.UpdateControls();
    }

    public override void RememberOrigValue(ActionContext context)
    {
        _origText = context.WEExamples.ExampleWorkspaceObject.ExampleText;
    }

    /// <summary>
    /// Takes only the original text from other and leaves this command's new text in place; the
    /// cast throws InvalidCastException if other is a different command type.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand other)
    {
        var source = (ChangeExampleTextAction) other;
        _origText = source._origText;
        return true;
    }

    /// <summary>
    /// Two commands match whenever they share a TypeName, whatever text either holds.
    /// </summary>
    public override bool CompareProperty(IEditCommand other)
    {
        if (other.TypeName != TypeName)
        {
            return false;
        }

        return true;
    }
}
