/*
 * Undoable command that sets the selected video-scene element index and then refreshes the UI. It
 * refreshes the new shell's active VideoSceneView when there is one, and otherwise the last opened
 * window. RememberOrigValue must run before InvExecute so the previous index is there to restore.
 * CopyOrigValue lets one command take the original index of another with the same type name.
 */
global using SelectVideoElementAction = ElementIndexOperand;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LSS.Data.Scenes.VideoScenes;

public sealed class ElementIndexOperand : IEditCommand
{
  /// <summary>
  /// -1 means no element is selected. GenerateDescription reports it as unselecting, and Clear
  /// returns both fields to -1.
  /// </summary>
  int _SelIndex = -1;
  int _OrigSelIndex = -1;
  public ElementIndexOperand()
  {
  }

  public ElementIndexOperand(int selIndex)
  {
    _SelIndex = selIndex;
  }

  public override string TypeName { get { return "SelectVideoElement"; } }
  public override ActionKind ActionType { get { return ActionKind.Select; } }

  public override string GenerateDescription(ActionContext proj)
  {
    if (_SelIndex == -1)
      return "Unselect layer";

    LSS.Data.Scenes.VideoScenes.VideoScene vidScene = proj.VideoSceneForEdit;
    // Any index other than -1 is used directly on Elements, so it must lie in range for the scene
    // being edited.
    SceneElement vidEl = vidScene.Elements[_SelIndex];

    return "Select layer " + vidEl.Generator.DisplayName;
  }

  public override void Clear()
  {
    _SelIndex = -1;
    _OrigSelIndex = -1;
  }
  
  public override void Copy(IEditCommand action)
  {
    Clear();

    var videoAction = action as ElementIndexOperand;
    _SelIndex = videoAction._SelIndex;
    _OrigSelIndex = videoAction._OrigSelIndex;
  }

  public override IEditCommand Clone()
  {
    ElementIndexOperand actClone = new ElementIndexOperand();
    actClone.Copy(this);

    return actClone;
  }
  
  public override void Execute(ActionContext proj)
  {
    proj.SelVideoElementIndex = _SelIndex;

    var shell = proj.NewShellWindow;
    if (shell != null)
    {
      var videoView = shell.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView;
      if (videoView != null)
      {
        videoView.Refresh();
      }
    }
    else
    {
      // The last opened window is updated only when there is no shell. A shell whose active view
      // is not a video scene view gets no refresh at all.
      var lastWindow = proj.LastOpenedWindow;
      if (lastWindow != null)
      {
        lastWindow.UpdateControls();
      }
    }
    
    
  }

  public override void InvExecute(ActionContext proj)
  {
    proj.SelVideoElementIndex = _OrigSelIndex;
    
    var shell = proj.NewShellWindow;
    if (shell != null)
    {
      var videoView = shell.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView;
      if (videoView != null)
      {
        videoView.Refresh();
      }
    }
    else
    {
      var lastWindow = proj.LastOpenedWindow;
      if (lastWindow != null)
      {
        lastWindow.UpdateControls();
      }
    }
  }

  public override void RememberOrigValue(ActionContext proj)
  {
    _OrigSelIndex = proj.SelVideoElementIndex;
  }

  public override bool CopyOrigValue(IEditCommand action)
  {
    if (!CompareProperty(action))
      return false;

    var curVideoAction = action as ElementIndexOperand;

    _OrigSelIndex = curVideoAction._OrigSelIndex;

    return true;
  }

  /// <summary>
  /// Matching is by TypeName alone, so any two commands of this type compare equal whatever their
  /// indices are.
  /// </summary>
  public override bool CompareProperty(IEditCommand action)
  {
    return action.TypeName == this.TypeName;
  }
}
