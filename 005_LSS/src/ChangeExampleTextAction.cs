/*
 * Undoable edit that sets the example workspace's text. RememberOrigValue records the current
 * text, Execute writes the new text, and InvExecute writes the recorded text back. After writing,
 * both refresh the example panel of an open MappingWindow. Clone and Copy carry both texts, and
 * CompareProperty with CopyOrigValue let one action take over another's original text.
 */
using System;

public sealed class ChangeExampleTextAction : CommandBase2
{
    private String newText;
    private String origText;
    public ChangeExampleTextAction() { }
    /// <summary>
    /// Clear leaves origText empty, so undo restores an empty text unless RememberOrigValue runs
    /// before Execute.
    /// </summary>
    public ChangeExampleTextAction(String newText)
    {
        Clear();
        this.newText = newText;
    }
    public override String TypeName => "ChangeExampleText";
    public override ActionKind ActionType => ActionKind.Edit;
    public override String GenerateDescription(MainViewModel main)
    {
        // For example, newText abc gives: Set example text "abc".
        var result = "Set example text \"" + newText + 
            "\"";
        return result;
    }
    public override void Clear()
    {
        newText = "";
        origText = "";
    }
    public override void Copy(CommandBase2 a)
    {
        Clear();
        // The cast throws InvalidCastException if a is another action type.
        ChangeExampleTextAction b = (ChangeExampleTextAction)a;
        newText = b.newText;
        origText = b.origText;
    }
    public override CommandBase2 Clone()
    {
        var result = new ChangeExampleTextAction();
        result.Copy(this);
        return result;
    }

    public override void Execute(MainViewModel main)
    {
        var workspace = main.WEExamples.ExampleWorkspaceObject;
        workspace.ExampleText = newText;
        // The workspace text is set even when no MappingWindow is open; only the panel refresh is
        // skipped then.
        var examplesWindow = main.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        if (examplesWindow != null)
        {
            var exampleData = examplesWindow.ExampleDockWindow.UC;
            exampleData.UpdateControls();
        }
    }

    public override void InvExecute(MainViewModel main)
    {
        var workspace = main.WEExamples.ExampleWorkspaceObject;
        workspace.ExampleText = origText;
        var examplesWindow = main.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        if (examplesWindow != null)
        {
            var exampleData = examplesWindow.ExampleDockWindow.UC;
            exampleData.UpdateControls();
        }
    }

    public override bool CopyOrigValue(CommandBase2 a)
    {
        // Only the original text is taken from r; this action keeps its own newText.
        var r = (ChangeExampleTextAction)a;
        origText = r.origText;
        return true;
    }

    public override void RememberOrigValue(MainViewModel main)
    {
        origText = main.WEExamples.ExampleWorkspaceObject.ExampleText;
    }

    /// <summary>
    /// Matches any action of this type whatever its text, so two example-text changes count as the
    /// same property.
    /// </summary>
    public override bool CompareProperty(CommandBase2 a)
    {
        return a.TypeName == TypeName;
    }
}
