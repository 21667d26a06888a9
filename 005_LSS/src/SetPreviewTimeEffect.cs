/*
 * Sets the preview time of the MJPEG image generator on one element of the video scene being
 * edited, as an undoable edit. RememberOrigValue saves the generator's current time for
 * InvExecute, and CopyOrigValue lets a later change to the same element keep the earliest saved
 * time. Execute and InvExecute differ only in which time they write. Both then refresh the shell
 * window's video scene view or update the last opened window's controls.
 */
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class SetPreviewTimeEffect : CommandBase2
{
    int _index = -1;
    PreviewContext _newTime = default;
    PreviewContext _origTime = default;

    public SetPreviewTimeEffect(){
    }
    public SetPreviewTimeEffect(int index, PreviewContext newTime){
        _index = index;
        _newTime = newTime;
    }

    public override string TypeName => "SetIGMjpegPreviewTime";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel actionManager)
    {
        VideoScene vs = actionManager.VideoSceneForEdit;
        var el = vs.Elements[_index];
        // Scales the stored value for the description using integer division, so a value of
        // 2,500,000 gives 250.
        int val = _newTime.GetValue() * 100 / 1000000;
        return $"Set preview time: {val}";
    }

    public override void Clear()
    {
        _index = -1;
    }

    public override void Copy(CommandBase2 action)
    {
        Clear();
        SetPreviewTimeEffect actionRemove = (SetPreviewTimeEffect)action;
        _index = actionRemove._index;
        _newTime = actionRemove._newTime;
        _origTime = actionRemove._origTime;
    }

    public override CommandBase2 Clone()
    {
        SetPreviewTimeEffect action = new SetPreviewTimeEffect();
        action.Copy(this);
        return action;
    }

    //Execute
    public override void Execute(MainViewModel manager)
    {
        VideoScene vs = manager.VideoSceneForEdit;
        var el = vs.Elements[_index];
        
        IGMjpeg mjpeg = el.IG as IGMjpeg;
        mjpeg.PreviewTime = _newTime;

         var sw = manager.NewShellWindow;
        if (sw != null)
        {
            if (sw.ActiveView is VideoSceneView vsw)
            {
                vsw.Refresh();
            }
        }
        else
        {
            LSSWindow win = manager.LastOpenedWindow;
            win?.UpdateControls();
        }
    }

    //InvExecute
    public override void InvExecute(MainViewModel manager)
    {
        VideoScene vs = manager.VideoSceneForEdit;
        var el = vs.Elements[_index];
           
        IGMjpeg mjpeg = el.IG as IGMjpeg;
        mjpeg.PreviewTime = _origTime;

        var sw = manager.NewShellWindow;
        if (sw != null)
        {
            if (sw.ActiveView is VideoSceneView vsw)
            {
                vsw.Refresh();
            }
        }
        else
        {
            LSSWindow win = manager.LastOpenedWindow;
            win?.UpdateControls();
        }
    }

    public override void RememberOrigValue(MainViewModel manager)
    {
        VideoScene vs = manager.VideoSceneForEdit;
        var el = vs.Elements[_index];
            
        IGMjpeg mjpeg = el.IG as IGMjpeg;
        _origTime = mjpeg.PreviewTime;
    }

    /// <summary>
    /// Only the other command's original time is taken over and its new time is ignored, so undoing
    /// the merged command restores the value from before the first change.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 action)
    {
        if (!CompareProperty(action))
        {
            return false;
        }
        
        var act = action as SetPreviewTimeEffect;
        _origTime = act._origTime;

        return true;
    }

    /// <summary>
    /// Matching uses TypeName and the element index, so two changes to the same element merge
    /// whatever their times.
    /// </summary>
    public override bool CompareProperty(CommandBase2 action)
    {
        if (action.TypeName != this.TypeName)
        {
            return false;
        }

        var act = action as SetPreviewTimeEffect;

        return _index == act._index;
    }
}
