/*
 * Changes the duration of a text image generator in the video scene being edited, as an undoable
 * edit. The constructor takes the element index and the duration that Execute applies.
 * RememberOrigValue reads the element's current duration into NewDur, which InvExecute writes
 * back. Both directions then refresh the video scene view in the new shell, or update the last
 * opened window when there is no shell. CompareProperty and CopyOrigValue let commands on the same
 * element share one remembered duration.
 */
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class SetTextDurationAction : IEditCommand
{
  private int VideoSceneItemIndex = -1;
  private long OldDuration = -1;
  private long NewDur = -1;

  public SetTextDurationAction()
  {
  }

  public SetTextDurationAction(int aVideoSceneItemIndex, long aDuration)
  {
    VideoSceneItemIndex = aVideoSceneItemIndex;
    OldDuration = aDuration;
  }

  public override string TypeName => "SetIGTextDuration";

  public override ActionKind ActionType => ActionKind.Edit;

  public override string GenerateDescription(ActionContext aTarget)
  {
    VideoScene scene = aTarget.VideoSceneForEdit;
    _ = scene.Elements[VideoSceneItemIndex];

    // Reports NewDur, the duration remembered by RememberOrigValue or CopyOrigValue, which is -1
    // until one of them runs.
    return $"Set duration: {NewDur}";
  }

  public override void Clear()
  {
    VideoSceneItemIndex = -1;
  }

  public override void Copy(IEditCommand aAction)
  {
    Clear();

    SetTextDurationAction action = (SetTextDurationAction)aAction;

    VideoSceneItemIndex = action.VideoSceneItemIndex;
    OldDuration = action.OldDuration;
    NewDur = action.NewDur;
  }
  public override IEditCommand Clone()
  {
    SetTextDurationAction command = new SetTextDurationAction();
    command.Copy(this);
    return command;
  }

  public override void Execute(ActionContext aTarget)
  {
    VideoScene scene = aTarget.VideoSceneForEdit;

    // The element's generator must be a text generator, because the cast yields null for any other
    // kind.
    IGText ig = scene.Elements[VideoSceneItemIndex].IG as IGText;
    ig.DurationMs = OldDuration;

    // The new shell takes precedence: when it exists, the old window is not updated, even if the
    // active view is not a video scene view.
    if (aTarget.NewShellWindow != null)
    {
      if (aTarget.NewShellWindow.ActiveView is VideoSceneView vsv)
      {
        vsv.Refresh();
      }
    }
    else
    {
      LSSWindow w = aTarget.LastOpenedWindow;
      if (w != null)
      {
        w.UpdateControls();
      }
    }
  }

  public override void InvExecute(ActionContext aTarget)
  {
    VideoScene scene = aTarget.VideoSceneForEdit;

    IGText ig = scene.Elements[VideoSceneItemIndex].IG as IGText;
    ig.DurationMs = NewDur;

    if (aTarget.NewShellWindow != null)
    {
      if (aTarget.NewShellWindow.ActiveView is VideoSceneView vsv)
      {
        vsv.Refresh();
      }
    }
    else
    {
      LSSWindow w = aTarget.LastOpenedWindow;
      if (w != null)
      {
        w.UpdateControls();
      }
    }
  }

  public override void RememberOrigValue(ActionContext aTarget)
  {
    VideoScene scene = aTarget.VideoSceneForEdit;

    IGText ig = scene.Elements[VideoSceneItemIndex].IG as IGText;

    NewDur = ig.DurationMs;
  }

  public override bool CopyOrigValue(IEditCommand source)
  {
    // Only a command of the same type on the same element may hand over its remembered duration.
    if (!CompareProperty(source))
      return false;

    SetTextDurationAction sourceTyped = (SetTextDurationAction)source;

    NewDur = sourceTyped.NewDur;

    return true;
  }

  public override bool CompareProperty(IEditCommand source)
  {
    if (source.TypeName != TypeName)
      return false;

    SetTextDurationAction typedSource = (SetTextDurationAction)source;

    // Matching uses the element index alone, so two edits on the same element compare equal
    // whatever durations they set.
    return VideoSceneItemIndex == typedSource.VideoSceneItemIndex;
  }
}
