/*
 * Undoable command that sets the Antialiasing flag of the text generator in one element of the
 * scene being edited. The element is identified by index only, so Execute, InvExecute and
 * RememberOrigValue each resolve it again from context.VideoSceneForEdit when called.
 * RememberOrigValue, or CopyOrigValue from a command on the same element, must capture the old
 * flag before InvExecute can restore it.
 */
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class SetTextAntialiasingAction : CommandBase2
{
  private bool antialiasing;

  private bool origAntialiasing;

  /// <summary>
  /// -1 marks that no element is set; Clear resets only this field and leaves both flags as they
  /// were.
  /// </summary>
  private int elementIndex = -1;

  public SetTextAntialiasingAction()
  { }

  public SetTextAntialiasingAction(int index, bool value)
  {
    elementIndex = index;
    antialiasing = value;
  }

  public override string TypeName => "SetIGTextAntialiasing";

  public override ActionKind ActionType => ActionKind.Edit;

  public override string GenerateDescription(MainViewModel context)
  {
    VideoScene scene
      = context.VideoSceneForEdit;

    // The element lookup's result is discarded; the description text depends only on the new flag.
    _ = scene.Elements[elementIndex];

    return $"Set antialiasing: {antialiasing}";
  }

  public override void Clear()
  {
    elementIndex = -1;
  }

  public override void Copy(CommandBase2 source)
  {
    Clear();

    SetTextAntialiasingAction other =
      (SetTextAntialiasingAction)source;

    elementIndex    = other.elementIndex;
    antialiasing  = other.antialiasing;
    origAntialiasing = other.origAntialiasing;
  }

  public override CommandBase2 Clone()
  {
    SetTextAntialiasingAction copy =
      new SetTextAntialiasingAction();

    copy.Copy(this);

    return copy;
  }


  /// <summary>
  /// After writing the flag, refreshes the active VideoSceneView when the new shell window exists,
  /// and returns even if the active view is of another kind. Only when there is no such shell does
  /// it update the last opened window's controls.
  /// </summary>
  public override void Execute(MainViewModel context)
  {
    VideoScene scene
      = context.VideoSceneForEdit;

    IGText textGenerator
      = scene.Elements[elementIndex].ImageGenerator
        as IGText;

    textGenerator.Antialiasing = antialiasing;

    ShellWindow shellWindow =
      context.NewShellWindow;

    if (shellWindow != null)
    {
      VideoSceneView videoSceneView
        = shellWindow.ActiveView as VideoSceneView;

      if (videoSceneView != null)
        videoSceneView.Refresh();

      return;
    }

    LSSWindow lastWindow
      = context.LastOpenedWindow;

    if (lastWindow != null)
      lastWindow.UpdateControls();
  }

  public override void InvExecute(MainViewModel context)
  {
    VideoScene scene
      = context.VideoSceneForEdit;

    IGText textGenerator
      = scene.Elements[elementIndex].ImageGenerator
        as IGText;

    textGenerator.Antialiasing = origAntialiasing;

    ShellWindow shellWindow =
      context.NewShellWindow;

    if (shellWindow != null)
    {
      VideoSceneView videoSceneView
        = shellWindow.ActiveView as VideoSceneView;

      if (videoSceneView != null)
        videoSceneView.Refresh();

      return;
    }

    LSSWindow lastWindow
      = context.LastOpenedWindow;

    if (lastWindow != null)
      lastWindow.UpdateControls();
  }

  public override void RememberOrigValue(MainViewModel context)
  {
    VideoScene scene
      = context.VideoSceneForEdit;

    IGText textGenerator
      = scene.Elements[elementIndex].ImageGenerator
        as IGText;

    origAntialiasing = textGenerator.Antialiasing;
  }

  /// <summary>
  /// CompareProperty has already checked TypeName, so the as cast yields a
  /// SetTextAntialiasingAction here.
  /// </summary>
  public override bool CopyOrigValue(CommandBase2 source)
  {
    if (!CompareProperty(source))
      return false;

    SetTextAntialiasingAction other =
      source as SetTextAntialiasingAction;

    origAntialiasing = other.origAntialiasing;

    return true;
  }

  /// <summary>
  /// Commands match on element index alone, so their new flag values may differ.
  /// </summary>
  public override bool CompareProperty(CommandBase2 command)
  {
    if (command.TypeName != TypeName)
      return false;

    SetTextAntialiasingAction other =
      command as SetTextAntialiasingAction;

    return elementIndex == other.elementIndex;
  }
}
