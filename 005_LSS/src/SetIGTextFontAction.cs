/*
 * An undoable edit that sets the font of the text image generator of one element in the scene
 * being edited. The constructor stores the element index and the new font. RememberOrigValue must
 * run before InvExecute, because InvExecute puts back whatever font it captured. Execute and
 * InvExecute both assign a font, then refresh the active video scene view when a shell window
 * exists, or otherwise update the last opened window. CompareProperty and CopyOrigValue let this
 * action take its original font from another action on the same element.
 */
global using SetFontCommand = SetIGTextFontAction;
using NP.Ava.UniDock;
using LSS;
using LSS.GUI;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;

using LSS.GUI.NewDesign.VideoSceneWindow;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class SetIGTextFontAction : CommandBase2
{
    //fields
    TextFontStyle fontNew;
    TextFontStyle fontOld;

    /// <summary>
    /// -1 marks no element chosen; Clear resets the index to it but leaves both fonts as they are.
    /// </summary>
    int editedElementInd = -1;
    //properties

    public override string TypeName
    {
        get { return "SetIGTextFont"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    //constructors
    public SetIGTextFontAction() : base() { }

    public SetIGTextFontAction(int editedElementInd,
        TextFontStyle fontNew)
        : base()
    {
        this.editedElementInd =
            editedElementInd;
        this.fontNew = fontNew;
        
    }

    //methods

    public override string GenerateDescription(MainViewModel ssc)
    {
        return "Set font";
    }

    public override void Clear()
    {
        editedElementInd = -1;
    }

    public override void Copy(CommandBase2 There)
    {
        this.Clear();
        // This cast throws if There is a different command type.
        SetIGTextFontAction WorkThere = (SetIGTextFontAction)There;

        this.editedElementInd =
            WorkThere.editedElementInd;
        this.fontNew = WorkThere.fontNew;
        this.fontOld = WorkThere.fontOld;
    }

    public override CommandBase2 Clone()
    {
        SetIGTextFontAction ret = new SetIGTextFontAction();

        ret.Copy(this);

        return ret;
    }

    public override void Execute(MainViewModel ssc)
    {
        var scene = ssc.VideoSceneForEdit;
        // The as cast gives null when the element's generator is not an IGText, and the assignment
        // below then throws.
        IGText editedIGText =
            scene.Elements[editedElementInd].IG as IGText;

        editedIGText.Font = fontNew;

        var shell = ssc.NewShellWindow;
        if (shell != null)
        {
            var videoSceneView =
                shell.ActiveView as VideoSceneView;
            if (videoSceneView != null)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            LSSWindow window =
                ssc.LastOpenedWindow;
            if (window != null)
            {
                window.UpdateControls();
            }
        }
    }

    public override void InvExecute(MainViewModel ssc)
    {
        var scene = ssc.VideoSceneForEdit;
        IGText editedIGText =
            scene.Elements[editedElementInd].IG as IGText;

        editedIGText.Font = fontOld;

        var shell = ssc.NewShellWindow;
        if (shell != null)
        {
            var videoSceneView =
                shell.ActiveView as VideoSceneView;
            if (videoSceneView != null)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            LSSWindow window =
                ssc.LastOpenedWindow;
            if (window != null)
            {
                window.UpdateControls();
            }
        }
    }

    /// <summary>
    /// Captures the element's current font into fontOld, so it must be called while the old font is
    /// still in place.
    /// </summary>
    public override void RememberOrigValue(MainViewModel ssc)
    {
        var scene = ssc.VideoSceneForEdit;
        IGText editedIGText =
            scene.Elements[editedElementInd].IG as IGText;

        fontOld = editedIGText.Font;
    }

    /// <summary>
    /// Returns false and leaves fontOld unchanged unless actionSrc passes CompareProperty.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 actionSrc)
    {
        if (!CompareProperty(actionSrc))
        {
            return false;
        }

        SetIGTextFontAction WorkThere = actionSrc as SetIGTextFontAction;
        fontOld = WorkThere.fontOld;

        return true;

    }

    /// <summary>
    /// Two actions match when they have the same TypeName and edit the same element index; the
    /// fonts are not compared.
    /// </summary>
    public override bool CompareProperty(CommandBase2 actionSrc)
    {
        if (actionSrc.TypeName != this.TypeName)
        {
            return false;
        }
        
        SetIGTextFontAction WorkThere = actionSrc as SetIGTextFontAction;

        return this.editedElementInd
            == WorkThere.editedElementInd;
    }
}
