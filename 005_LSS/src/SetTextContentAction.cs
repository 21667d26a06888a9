/*
 * Edit command that replaces the string rendered by the IGText generator of one element in
 * VideoSceneForEdit, with the element chosen by its index. RememberOrigValue stores the current
 * string, Execute writes the new one and InvExecute writes the stored one back. Afterwards both
 * refresh the shell's VideoSceneView or, without a shell window, update the last opened window.
 * CompareProperty treats commands of this type on the same element as matching, and CopyOrigValue
 * then adopts the other command's original text. The global alias lets the name EditActionCopy
 * refer to this class anywhere in the project.
 */
global using EditActionCopy = SetTextContentAction;
using LSS.GUI;

using LSS.GUI.NewDesign.VideoSceneWindow;

using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI.NewDesign.Shell;

public sealed class SetTextContentAction : IEditCommand
{
    public SetTextContentAction()
    {
    }

    public SetTextContentAction(int elementIndex, string text)
    {
        this.elementIndex = elementIndex;
        this.text = text;
    }

    private int elementIndex;
    private string text;
    private string origText;


    public override string TypeName => "SetIGTextContent";

    public override ActionKind ActionType => ActionKind.Edit;


    /// <summary>
    /// The element is looked up, but the result uses only the new text: text "Hello" yields "Set
    /// text: Hello".
    /// </summary>
    public override string GenerateDescription(ActionContext sWorkspace)
    {
        VideoScene FS = sWorkspace.VideoSceneForEdit;
        VideoSceneElement FT = FS.Elements[elementIndex];
        return "Set text: " + text;
    }


    /// <summary>
    /// Only the index is reset; text and origText keep their values until Copy or a setter
    /// overwrites them.
    /// </summary>
    public override void Clear()
    {
        elementIndex = -1;
    }


    public override void Copy(IEditCommand source)
    {
        Clear();
        SetTextContentAction AN = (SetTextContentAction)source;
        elementIndex = AN.elementIndex;
        text = AN.text;
        origText = AN.origText;
    }


    public override IEditCommand Clone()
    {
        SetTextContentAction AN = new SetTextContentAction();
        AN.Copy(this);
        return AN;
    }


    public override void Execute(ActionContext sWorkspace)
    {
        VideoScene FS = sWorkspace.VideoSceneForEdit;
        VideoSceneElement FT = FS.Elements[elementIndex];
        // The element's generator must be an IGText; otherwise the as cast yields null and the
        // next line throws NullReferenceException.
        var FU = FT.IG as IGText;
        FU.TextToRender = text;

        var MA = sWorkspace.NewShellWindow;

        // With a shell window present but a different active view, nothing is refreshed; the
        // fallback runs only when there is no shell window at all.
        if (MA != null)
        {
            var FV = MA.ActiveView as VideoSceneView;
            if (FV != null)
            {
                FV.Refresh();
            }
        }
        else
        {
            LSSWindow LT = sWorkspace.LastOpenedWindow;
            if (LT != null)
                LT.UpdateControls();
        }            
    }


    public override void InvExecute(ActionContext sWorkspace)
    {
        VideoScene FS = sWorkspace.VideoSceneForEdit;
        VideoSceneElement FT = FS.Elements[elementIndex];
        var FU = FT.IG as IGText;
        // origText must have been filled by RememberOrigValue or CopyOrigValue; otherwise it is
        // still null and null is written back.
        FU.TextToRender = origText;

        var MA = sWorkspace.NewShellWindow;

        if (MA != null)
        {
            var FV = MA.ActiveView as VideoSceneView;
            if (FV != null)
            {
                FV.Refresh();
            }
        }
        else
        {
            LSSWindow LT = sWorkspace.LastOpenedWindow;
            if (LT != null)
                LT.UpdateControls();
        }
    }


    public override void RememberOrigValue(ActionContext sWorkspace)
    {
        VideoScene FS = sWorkspace.VideoSceneForEdit;
        VideoSceneElement FT = FS.Elements[elementIndex];
        var FU = FT.IG as IGText;

        origText = FU.TextToRender;
    }


    /// <summary>
    /// Adopts the other command's original text only when CompareProperty matches, and reports
    /// whether it did.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand SourceAction)
    {
        if (CompareProperty(SourceAction))
        {
            SetTextContentAction SA = (SetTextContentAction)SourceAction;
            origText = SA.origText;
            return true;
        }
        return false;
    }


    public override bool CompareProperty(IEditCommand A)
    {
        if (A.TypeName != TypeName)
            return false;
        SetTextContentAction SA = (SetTextContentAction)A;
        // Same type is not enough; both commands must target the same element index.
        return (elementIndex == SA.elementIndex);
    }
}
