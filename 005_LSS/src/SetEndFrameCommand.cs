/// <summary>
/// Undoable edit that sets the end frame of the MJPEG image generator on one element of the video
/// scene being edited. RememberOrigValue saves the current end frame, Execute writes _Value, and
/// InvExecute writes the saved value back. Both then refresh the video scene view in the new shell
/// window, or else update the controls of the last opened window. CompareProperty and CopyOrigValue
/// recognise commands on the same element, so one command can take over the other's saved original.
/// </summary>
[ByteTag(1)]
public sealed class SetEndFrameCommand : IEditCommand
{
    public override string TypeName => "SetIGMjpegEndFrame";

    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// All three fields start at -1, which means not set; the element index picks the entry in the
    /// scene's Elements list.
    /// </summary>
    int _ElementIndex = -1;
    int _Value = -1;
    int _OrigValue = -1;

    public SetEndFrameCommand()
    {
    }

    public SetEndFrameCommand(int element_index, int val)
    {
        _ElementIndex = element_index;
        _Value = val;
    }

    public override string GenerateDescription(ActionContext oper_data)
    {
        var video_scene = oper_data.VideoSceneForEdit;
        var el = video_scene.Elements[_ElementIndex];

        return $"Set start frame: {_Value}";
    }

    public override void Clear()
    {
        // Only the element index is reset here; Copy overwrites the value and the original right
        // after this call.
        _ElementIndex = -1;
    }

    public override void Copy(IEditCommand action)
    {
        Clear();
        var v = (SetEndFrameCommand)action;
        _ElementIndex = v._ElementIndex;
        _Value = v._Value;
        _OrigValue = v._OrigValue;
    }

    public override IEditCommand Clone()
    {
        var v = new SetEndFrameCommand();
        v.Copy(this);

        return v;
    }

    public override void Execute(ActionContext oper_data)
    {
        var video_scene = oper_data.VideoSceneForEdit;
        var el = video_scene.Elements[_ElementIndex];
        var ig = el.IG as LSS.Data.Scenes.VideoScenes.ImageGenerators.MjpegImageGenerator;

        ig.EndFrame = _Value;

        var shell_window = oper_data.NewShellWindow;
        if (shell_window is not null)
        {
            if (shell_window.ActiveView is LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView videoSceneView)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            var lss_window = oper_data.LastOpenedWindow;
            lss_window?.UpdateControls();
        }
    }

    public override void InvExecute(ActionContext oper_data)
    {
        var video_scene = oper_data.VideoSceneForEdit;
        var el = video_scene.Elements[_ElementIndex];
        var ig = el.IG as LSS.Data.Scenes.VideoScenes.ImageGenerators.MjpegImageGenerator;

        ig.EndFrame = _OrigValue;

        var shell_window = oper_data.NewShellWindow;
        if (shell_window is not null)
        {
            if (shell_window.ActiveView is LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView videoSceneView)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            var lss_window = oper_data.LastOpenedWindow;
            lss_window?.UpdateControls();
        }
    }

    public override void RememberOrigValue(ActionContext oper_data)
    {
        var video_scene = oper_data.VideoSceneForEdit;
        var el = video_scene.Elements[_ElementIndex];
        var ig = el.IG as LSS.Data.Scenes.VideoScenes.ImageGenerators.MjpegImageGenerator;

        // Must run before Execute. With the end frame at 120 and a value of 200, this saves 120,
        // Execute writes 200, and undo writes 120 back; if this step is skipped, undo writes -1.
        _OrigValue = ig.EndFrame;
    }


    public override bool CopyOrigValue(IEditCommand action)
    {
        if (!CompareProperty(action))
            return false;

        var v = action as SetEndFrameCommand;

        // Reached only when the other command targets the same element, so its saved original
        // replaces this one's; on a mismatch false is returned and nothing changes.
        _OrigValue = v._OrigValue;

        return true;
    }

    public override bool CompareProperty(IEditCommand action)
    {
        if (action.TypeName != TypeName)
            return false;

        var v = action as SetEndFrameCommand;

        // Only the element is compared, not the target values.
        return _ElementIndex == v._ElementIndex;
    }

}
