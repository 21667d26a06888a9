/*
 * Sets the image file path of an IGImages generator at a given element index of a video scene,
 * with undo. RememberOrigValue reads the current path before Execute writes the new one, and
 * InvExecute writes the remembered path back. After either write the editor is refreshed: the new
 * shell's video scene view if the shell is open, otherwise the last opened old-style window.
 * Commands on the same element index count as the same property, which lets CopyOrigValue carry an
 * earlier original path into a later command.
 */
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class SetImagePathCommand : CommandBase2
{
  public override string TypeName { get { return "SetIGImagesFilePath"; } }
  public override ActionKind ActionType { get { return ActionKind.Edit; } }
  private SceneKey _videoSceneGuid;
  private int _elemIndex;
  private string _filePath = null;
  /// <summary>
  /// The path InvExecute restores; it is filled by RememberOrigValue or taken over by
  /// CopyOrigValue.
  /// </summary>
  private string _origFilePath;

  public override string GenerateDescription(MainViewModel parameters)
  {
    return "Open image: " + _filePath;
  }

  public override void Clear()
  {
    _elemIndex = -1;
  }
  public override void Copy(CommandBase2 src)
  {
    Clear();
    SetImagePathCommand action = (SetImagePathCommand)src;
    _videoSceneGuid = action._videoSceneGuid;
    _elemIndex = action._elemIndex;
    _filePath = action._filePath;
    _origFilePath = action._origFilePath;
  }
  public override CommandBase2 Clone()
  {
    SetImagePathCommand clone = new SetImagePathCommand();
    clone.Copy(this);
    return clone;
  }
  public override void Execute(MainViewModel parameters)
  {
    VideoScene videoScene = parameters.Workspace.FindScene(_videoSceneGuid) as VideoScene;
    // Expects the scene to be a VideoScene and the element's generator to be IGImages; the as
    // casts yield null otherwise.
    IGImages igInput = videoScene.Elements[_elemIndex].ImageGenerator as IGImages;
    igInput.ImagePath = _filePath;

    // 1. New shell window editor
    var newShell = parameters.NewShellWindow as ShellWindow;
    // With the new shell open, only its active VideoSceneView is refreshed. The old window branch
    // runs only when there is no ShellWindow.
    if (newShell != null)
    {
      // Refresh video scene view
      if (newShell.ActiveView is VideoSceneView videoSceneView)
        videoSceneView.Refresh();
    }
    else
    {
      // 2. Old main window editor
      LSSWindow lssWindow = parameters.LastOpenedWindow;
      if (lssWindow != null)
      {
        lssWindow.UpdateControls();
        // The old main window also previews the edited scene again.
        if (lssWindow is LSS.GUI.MainWindow.MainWindow)
          lssWindow.OnScenePreview(_videoSceneGuid);
      }
    }
  }
  public override void InvExecute(MainViewModel parameters)
  {
    VideoScene videoScene = parameters.Workspace.FindScene(_videoSceneGuid) as VideoScene;
    IGImages igInput = videoScene.Elements[_elemIndex].ImageGenerator as IGImages;
    igInput.ImagePath = _origFilePath;

    // 1. New shell window editor
    var newShell = parameters.NewShellWindow as ShellWindow;
    if (newShell != null)
    {
      // Refresh video scene view
      if (newShell.ActiveView is VideoSceneView videoSceneView)
        videoSceneView.Refresh();
    }
    else
    {
      // 2. Old main window editor
      LSSWindow lssWindow = parameters.LastOpenedWindow;
      if (lssWindow != null)
      {
        lssWindow.UpdateControls();
        if (lssWindow is LSS.GUI.MainWindow.MainWindow)
          lssWindow.OnScenePreview(_videoSceneGuid);
      }
    }
  }
  /// <summary>
  /// Must run before Execute so that the saved path is the one being replaced.
  /// </summary>
  public override void RememberOrigValue(MainViewModel parameters)
  {
    VideoScene videoScene = parameters.Workspace.FindScene(_videoSceneGuid) as VideoScene;
    IGImages igInput = videoScene.Elements[_elemIndex].ImageGenerator as IGImages;
    _origFilePath = igInput.ImagePath;
  }

  public override bool CopyOrigValue(CommandBase2 actionToCopyFrom)
  {
    if (!CompareProperty(actionToCopyFrom))
      return false;

    SetImagePathCommand other = actionToCopyFrom as SetImagePathCommand;
    // Example: A changes a.png to b.png, and B changes b.png to c.png. After B copies from A, B's
    // original path is a.png, so undoing B restores a.png.
    _origFilePath = other._origFilePath;
    return true;
  }
  public override bool CompareProperty(CommandBase2 actionToCompare)
  {
    if (actionToCompare.TypeName != this.TypeName)
      return false;

    SetImagePathCommand other = actionToCompare as SetImagePathCommand;
    // Only the element index is compared; the scene key is not.
    return (_elemIndex == other._elemIndex);
  }
}
