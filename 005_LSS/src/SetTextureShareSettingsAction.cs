/*
 * Sets and restores the texture-share settings of one element of the video scene being edited;
 * ChangeTextureShareCommand is an alias for this class. RememberOrigValue must run before
 * InvExecute, since it snapshots the four current values that InvExecute writes back, while
 * Execute writes the four values given to the constructor. The processing mode lives in the static
 * TextureShare.Mode rather than on the element, so applying or undoing it changes that shared
 * value. After each change the new-design video scene view is refreshed when it is the active
 * view, or else the last opened classic window updates its controls.
 */
global using ChangeTextureShareCommand = SetTextureShareSettingsAction;
/// <summary>
/// Command class for making edits to the Textureshare Image Generator on the Image Generator Tab.
/// </summary>
public sealed class SetTextureShareSettingsAction : CommandBase2
{
    /// <summary>
    /// Parameterless form used by Clone, which then fills every field through Copy.
    /// </summary>
    public SetTextureShareSettingsAction()
    {
    }

    /// <summary>
    /// Sets the texture-share element at the index to the server, processing mode, source rate
    /// override and sampling window.
    /// </summary>
    public SetTextureShareSettingsAction(int elementIndex, string serverKey, Spectra.Capture.TextureShare.TextureShareProcessingMode processingMode, double phaseLockFps, int samplingWindowSize)
    {
        this.elementIndex = elementIndex;
        this.serverKey = serverKey;
        this.processingMode = processingMode;
        this.phaseLockFps = phaseLockFps;
        this.samplingWindowSize = samplingWindowSize;
    }

    /// <summary>
    /// Index into parent.VideoSceneForEdit.Elements; CompareProperty uses it to decide whether two
    /// commands refer to the same element.
    /// </summary>
    private int elementIndex;
    private string serverKey;
    private Spectra.Capture.TextureShare.TextureShareProcessingMode processingMode;
    private double phaseLockFps;
    private int samplingWindowSize;
    /// <summary>
    /// Values captured by RememberOrigValue or adopted by CopyOrigValue, and written back by
    /// InvExecute.
    /// </summary>
    private string origServerKey;
    private Spectra.Capture.TextureShare.TextureShareProcessingMode origProcessingMode;
    private double origPhaseLockFps;
    private int origSamplingWindowSize;

    public override string TypeName => "SetIGTextureShareSettings";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel parent)
    {
        // The element is read and discarded; the description text comes only from this command's
        // new values.
        _ = parent.VideoSceneForEdit.Elements[elementIndex];

        return $"Set texture share settings: ServerKey='{serverKey}', Mode={processingMode}, PhaseLockFPS={phaseLockFps}, WindowSize={samplingWindowSize}";
    }

    public override void Clear()
    {
        // Only the index is reset; Copy then overwrites every field.
        elementIndex = -1;
    }

    public override void Copy(CommandBase2 source)
    {
        Clear();
        SetTextureShareSettingsAction other = (SetTextureShareSettingsAction)source;
        elementIndex = other.elementIndex;
        serverKey = other.serverKey;
        processingMode = other.processingMode;
        phaseLockFps = other.phaseLockFps;
        samplingWindowSize = other.samplingWindowSize;
        origServerKey = other.origServerKey;
        origProcessingMode = other.origProcessingMode;
        origPhaseLockFps = other.origPhaseLockFps;
        origSamplingWindowSize = other.origSamplingWindowSize;
    }

    public override CommandBase2 Clone()
    {
        SetTextureShareSettingsAction action = new SetTextureShareSettingsAction();
        action.Copy(this);
        return action;
    }

    public override void Execute(MainViewModel parent)
    {
        var scene = parent.VideoSceneForEdit;
        // The element's generator must be an IGTextureShare. The as cast yields null otherwise,
        // and the next assignment throws NullReferenceException.
        var textureShare = scene.Elements[elementIndex].IG as LSS.Data.Scenes.VideoScenes.ImageGenerators.IGTextureShare;

        textureShare.ServerKey = serverKey;
        // Mode is static, so this sets the mode for texture sharing as a whole, not just for this
        // element.
        Spectra.Capture.TextureShare.TextureShare.Mode = processingMode;
        textureShare.PhaseLockSourceFpsOverride = phaseLockFps;
        textureShare.SamplingWindowSize = samplingWindowSize;

        // When the new shell exists, only an active VideoSceneView is refreshed. The classic
        // window path is taken only when there is no new shell.
        if (parent.NewShellWindow is LSS.GUI.NewDesign.Shell.ShellWindow shell)
        {
            if (shell.ActiveView is LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView view)
                view.Refresh();
        }
        else if (parent.LastOpenedWindow is LSS.GUI.LSSWindow window)
            window.UpdateControls();
    }

    public override void InvExecute(MainViewModel parent)
    {
        var scene = parent.VideoSceneForEdit;
        var textureShare = scene.Elements[elementIndex].IG as LSS.Data.Scenes.VideoScenes.ImageGenerators.IGTextureShare;

        textureShare.ServerKey = origServerKey;
        Spectra.Capture.TextureShare.TextureShare.Mode = origProcessingMode;
        textureShare.PhaseLockSourceFpsOverride = origPhaseLockFps;
        textureShare.SamplingWindowSize = origSamplingWindowSize;

        if (parent.NewShellWindow is LSS.GUI.NewDesign.Shell.ShellWindow shell)
        {
            if (shell.ActiveView is LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView view)
                view.Refresh();
        }
        else if (parent.LastOpenedWindow is LSS.GUI.LSSWindow window)
            window.UpdateControls();
    }

    public override void RememberOrigValue(MainViewModel parent)
    {
        var scene = parent.VideoSceneForEdit;
        var textureShare = scene.Elements[elementIndex].IG as LSS.Data.Scenes.VideoScenes.ImageGenerators.IGTextureShare;
        origServerKey = textureShare.ServerKey;
        // The mode is captured from the same static property that Execute and InvExecute write.
        origProcessingMode = Spectra.Capture.TextureShare.TextureShare.Mode;
        origPhaseLockFps = textureShare.PhaseLockSourceFpsOverride;
        origSamplingWindowSize = textureShare.SamplingWindowSize;
    }

    public override bool CopyOrigValue(CommandBase2 source)
    {
        // Returns false without changing anything unless the source is the same command type on
        // the same element.
        if (!CompareProperty(source))
            return false;

        SetTextureShareSettingsAction other = source as SetTextureShareSettingsAction;
        origServerKey = other.origServerKey;
        origProcessingMode = other.origProcessingMode;
        origPhaseLockFps = other.origPhaseLockFps;
        origSamplingWindowSize = other.origSamplingWindowSize;

        return true;
    }

    /// <summary>
    /// Two commands match when their type names and element indexes agree. Settings values are not
    /// compared, so two edits to element 3 with different server keys still match.
    /// </summary>
    public override bool CompareProperty(CommandBase2 source)
    {
        if (source.TypeName != TypeName)
            return false;

        SetTextureShareSettingsAction other = source as SetTextureShareSettingsAction;

        bool ret = elementIndex == other.elementIndex;

        return ret;
    }
}
