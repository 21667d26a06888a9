/*
 * An undoable edit that sets the end frame of the IGMjpeg image generator on one element of the
 * scene being edited. RememberOrigValue reads the current end frame into prevFrameEndVal, Execute
 * writes the new value, and InvExecute writes the saved one back. Both then refresh whichever
 * window is open. Two instances count as the same property when they target the same element
 * index, and CopyOrigValue carries the saved value from one to the other.
 */
global using SetEndFrameCommand = SetIGMjpegEndFrameAction;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class SetIGMjpegEndFrameAction : CommandBase2
{

    /// <summary>
    /// Index into VideoSceneForEdit.Elements; -1 means it has not been set.
    /// </summary>
    int sceneIndex = -1;

    int frameEndVal = -1;

    /// <summary>
    /// Filled by RememberOrigValue or CopyOrigValue; InvExecute writes this value back.
    /// </summary>
    int prevFrameEndVal = -1;


    public override string TypeName
    {
        get
        {
            return "SetIGMjpegEndFrame";
        }
    }


    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }


    public SetIGMjpegEndFrameAction()
    {
    }

    public SetIGMjpegEndFrameAction(int sceneIndex,
        int frameEndVal)
    {
        this.sceneIndex = sceneIndex;

        this.frameEndVal = frameEndVal;
    }

    

    public override string GenerateDescription(MainViewModel histRec)
    {
        var scene = histRec.VideoSceneForEdit;
        var scene_el = scene.Elements[this.sceneIndex];
       

        return $"Set end frame: {this.frameEndVal}";
    }

    public override void Clear()
    {
        this.sceneIndex = -1;
    }

    public override void Copy(CommandBase2 rec)
    {
        Clear();

        SetIGMjpegEndFrameAction source =
            (SetIGMjpegEndFrameAction)rec;

        this.sceneIndex = source.sceneIndex;
        this.frameEndVal = source.frameEndVal;

        this.prevFrameEndVal = source.prevFrameEndVal;
    }

    public override CommandBase2 Clone()
    {
        SetIGMjpegEndFrameAction clone = new SetIGMjpegEndFrameAction();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel histRec)
    {
        var scene = histRec.VideoSceneForEdit;
        // The element's generator must be an IGMjpeg, because for any other type the as cast
        // yields null.
        IGMjpeg ig = scene.Elements[this.sceneIndex].IG as IGMjpeg;

        ig.EndFrame = this.frameEndVal;

        // When the new shell window exists, only its VideoSceneView is refreshed, and the older
        // window path below is skipped even if the active view is of another kind.
        var shellWindow = histRec.NewShellWindow;
        if (shellWindow != null)
        {
            if (shellWindow.ActiveView is VideoSceneView vw)
            {
                vw.Refresh();
            }

            return;
        }

        var window = histRec.LastOpenedWindow;
        if (window != null)
        {
            window.UpdateControls();
        }


    }

    public override void InvExecute(MainViewModel histRec)
    {

        var scene = histRec.VideoSceneForEdit;
        IGMjpeg ig = scene.Elements[this.sceneIndex].IG as IGMjpeg;

        ig.EndFrame = this.prevFrameEndVal;            
       

        var shellWindow = histRec.NewShellWindow;
        if (shellWindow != null)
        {
            if (shellWindow.ActiveView is VideoSceneView vw)
            {
                vw.Refresh();
            }

            return;
        }

        var window = histRec.LastOpenedWindow;
        if (window != null)
        {
            window.UpdateControls();
        }
    }

    public override void RememberOrigValue(MainViewModel histRec)
    {
        var scene = histRec.VideoSceneForEdit;
        IGMjpeg ig = scene.Elements[this.sceneIndex].IG as IGMjpeg;

        this.prevFrameEndVal = ig.EndFrame;            
    }

    public override bool CopyOrigValue(CommandBase2 act)
    {
        // This rejects values from another command type or another element, so the saved end frame
        // only ever comes from an edit of the same element.
        if (!CompareProperty(act))
            return false;

        SetIGMjpegEndFrameAction source = act as SetIGMjpegEndFrameAction;

        this.prevFrameEndVal = source.prevFrameEndVal;

        return true;
    }

    public override bool CompareProperty(CommandBase2 act)
    {
        if (act.TypeName != this.TypeName)
            return false;

        SetIGMjpegEndFrameAction source = act as SetIGMjpegEndFrameAction;

        // Only the element index decides a match and the end frame values are ignored, so edits
        // that set 40 and then 55 on element 2 match.
        bool match = this.sceneIndex == source.sceneIndex;

        return match;

    }

}
