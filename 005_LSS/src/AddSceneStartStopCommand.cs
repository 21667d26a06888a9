/*
 * Records a command to append to a scene's start or stop list. On execution it adds a fresh clone
 * of that command to the list and refreshes the editor windows that show it. Copy and Clone give
 * each instance its own clone of the stored command.
 */
using LSS.GUI.Scenes;

public sealed class AddSceneStartStopCommand : CommandBase2
{
  CommandListKind _cmdType;
  CommandBase2 _cmd;
  SceneKey _sceneGuid = SceneKey.Unset;

  public AddSceneStartStopCommand() { }
  public AddSceneStartStopCommand(SceneKey Sg, CommandListKind ACt, CommandBase2 Cd)
  {
    _sceneGuid = Sg;
    _cmdType = ACt;
    _cmd = Cd;
  }

  public override string TypeName { get { return "AddSceneCommand"; } }
  public override ActionKind ActionType { get { return ActionKind.Edit; } }

  public override void Clear()
  {
    _sceneGuid = SceneKey.Unset;
    _cmdType = CommandListKind.Unknown;
    _cmd = null;
  }
  public override void Copy(CommandBase2 other)
  {
    Clear();
    AddSceneStartStopCommand addSceneCommand = (AddSceneStartStopCommand)other;
    _sceneGuid = addSceneCommand._sceneGuid;
    _cmdType = addSceneCommand._cmdType;
    // Cloning rather than sharing keeps a copied instance from using the same command object as
    // the original.
    _cmd = addSceneCommand._cmd != null ? addSceneCommand._cmd.Clone() : null;
  }
  public override CommandBase2 Clone()
  {
    AddSceneStartStopCommand clone = new AddSceneStartStopCommand();
    clone.Copy(this);
    return clone;
  }

  /// <summary>
  /// Only StartScene and StopScene change anything; any other list kind leaves the scene untouched.
  /// Each run wraps a new clone of _cmd, so executing twice adds two separate entries.
  /// </summary>
  public override void Execute(MainViewModel parameters)
  {
    Scene sceneBank = parameters.WEBanks.GetSceneBank(_sceneGuid);
    if (_cmdType == CommandListKind.StartScene)
    {
      sceneBank.StartCommands.Add(new CommandBinding(_cmd.Clone()));
      var window = parameters.FindOpenedWindowOfType(typeof(SceneStartCommandsWindow));
      if (window != null)
        window.UpdateControls();

      // The new shell's active view also redraws all of its dock widgets. The null-conditional
      // chain skips this when the owner is not a ShellWindow or has no active view.
      var tempNewWindow = parameters.NewMainWindow;
      if (tempNewWindow != null)
        (tempNewWindow.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
    }
    else if (_cmdType == CommandListKind.StopScene)
    {
      sceneBank.StopCommands.Add(new CommandBinding(_cmd.Clone()));
      var window = parameters.FindOpenedWindowOfType(typeof(SceneEndCommandsWindow));
      if (window != null)
        window.UpdateControls();

      var tempNewWindow = parameters.NewMainWindow;
      if (tempNewWindow != null)
        (tempNewWindow.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
    }
  }
}
