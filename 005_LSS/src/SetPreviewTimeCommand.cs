/*
 * Undoable edit that sets the PreviewTime of the MJPEG image generator at a given element index in
 * the video scene being edited. RememberOrigValue captures the current PreviewTime into
 * _origPreviewTime, and InvExecute restores that value. CompareProperty and CopyOrigValue treat
 * two commands as the same edit when their type name and element index match. Either direction
 * then refreshes the active VideoSceneView, or, when there is no shell window, asks the last
 * opened window to update its controls.
 */
global using SetPreviewTimeEffect = SetPreviewTimeCommand;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using LSS.Data.Scenes.VideoScenes;

public sealed class SetPreviewTimeCommand : IEditCommand
{
    #region Constructor
    public SetPreviewTimeCommand() { }
    public SetPreviewTimeCommand(int imageGeneratorIndex, PositionValue previewTime)
    {
        _imageGeneratorIndex = imageGeneratorIndex;
        _previewTime = previewTime;
    }
    #endregion // Constructor

    #region Properties
    public override string TypeName
    { 
        get { return "SetIGMjpegPreviewTime"; } 
    }
    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }
    #endregion // Properties

    #region Methods
    public override string GenerateDescription(ActionContext context)
    {
        VideoScene videoSceneForEdit = context.VideoSceneForEdit;
        _ = videoSceneForEdit.Elements[_imageGeneratorIndex];
        // Integer arithmetic: micros times 100 divided by one million, so 2,500,000 gives 250 and
        // 9,999 gives 0.
        int percents = _previewTime.GetMicros() * 100 / 1000000;

        return $"Set preview time: {percents}";
    }
    public override void Clear()
    {
        // Only the index is reset; both preview times keep their values.
        _imageGeneratorIndex = -1;
    }
    public override void Copy(IEditCommand other)
    {
        Clear();

        SetPreviewTimeCommand actionTyped = (SetPreviewTimeCommand)other;

        _imageGeneratorIndex = actionTyped._imageGeneratorIndex;
        _previewTime = actionTyped._previewTime;
        _origPreviewTime = actionTyped._origPreviewTime;
    }
    public override IEditCommand Clone()
    {
        SetPreviewTimeCommand result = new SetPreviewTimeCommand();
        result.Copy(this);
        return result;
    }
    public override void Execute(ActionContext context)
    {
        VideoScene videoSceneForEdit = context.VideoSceneForEdit;
        // The element's IG is cast with as, so it is expected to be an MjpegImageGenerator.
        MjpegImageGenerator igMjpeg = videoSceneForEdit.Elements[_imageGeneratorIndex].IG as MjpegImageGenerator;

        igMjpeg.PreviewTime = _previewTime;
        ShellWindow shellWindow = context.NewShellWindow;

        // With a shell window present, only an active VideoSceneView is refreshed;
        // LastOpenedWindow is used only when there is no shell window.
        if (shellWindow != null)
        {
            VideoSceneView videoSceneView = shellWindow.ActiveView as VideoSceneView;
            if (videoSceneView != null)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            LSSWindow win = context.LastOpenedWindow;
            if (win != null)
            {
                win.UpdateControls();
            }
        }
    }
    public override void InvExecute(ActionContext context)
    {
        VideoScene videoSceneForEdit = context.VideoSceneForEdit;
        MjpegImageGenerator igMjpeg = videoSceneForEdit.Elements[_imageGeneratorIndex].IG as MjpegImageGenerator;

        igMjpeg.PreviewTime = _origPreviewTime;
        ShellWindow shellWindow = context.NewShellWindow;

        if (shellWindow != null)
        {
            VideoSceneView videoSceneView = shellWindow.ActiveView as VideoSceneView;
            if (videoSceneView != null)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            LSSWindow win = context.LastOpenedWindow;
            if (win != null)
            {
                win.UpdateControls();
            }
        }
    }
    public override void RememberOrigValue(ActionContext context)
    {
        VideoScene videoSceneForEdit = context.VideoSceneForEdit;
        MjpegImageGenerator igMjpeg = videoSceneForEdit.Elements[_imageGeneratorIndex].IG as MjpegImageGenerator;

        _origPreviewTime = igMjpeg.PreviewTime;
    }
    public override bool CopyOrigValue(IEditCommand other)
    {
        // Copies nothing unless CompareProperty matches. On success this command takes the other's
        // original value and keeps its own _previewTime.
        if (!CompareProperty(other))
            return false;

        SetPreviewTimeCommand actionTyped = other as SetPreviewTimeCommand;

        _origPreviewTime = actionTyped._origPreviewTime;

        return true;
    }
    public override bool CompareProperty(IEditCommand other)
    {
        // Commands match on type name and element index; the preview times are not compared.
        if (other.TypeName != TypeName)
            return false;

        SetPreviewTimeCommand actionTyped = other as SetPreviewTimeCommand;

        return _imageGeneratorIndex == actionTyped._imageGeneratorIndex;
    }
    #endregion // Methods

    #region Private Data Members
    private int _imageGeneratorIndex = -1;
    private PositionValue _previewTime = new PositionValue();
    private PositionValue _origPreviewTime = new PositionValue();
    #endregion // Private Data Members
}
