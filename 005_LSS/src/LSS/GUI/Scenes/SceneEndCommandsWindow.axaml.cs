/*
 * Edits the stop commands of one scene. The constructor stores the scene in the shared application
 * context, and Scene and SceneAddress read it back from there, so every handler acts on whichever
 * scene is stored last. Each edit runs under the global write lock. Each one builds a command,
 * usually a CompositeCommand that pairs a change with a selection update, and passes it to
 * ExecuteCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Diagnostics;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using FenbeRa.GUIUtils;
using LSS.GUI.Others;
using NP.Ava.UniDock;
using Avalonia.Controls.Shapes;


namespace LSS.GUI.Scenes;

public partial class SceneEndCommandsWindow : LSSWindow
{
  public SceneEndCommandsWindow(SceneItem scene)
  {
    // Stored before Init and InitializeComponent so anything they reach through Scene already sees
    // this scene.
    ApplicationController.GetInstance().Context.SceneForEdit = scene;

    Init();

    InitializeComponent();
  }

  public override string DefaultTitle => "End Scene Commands";

  public override RootDockGroup? RootDockGroup => null;


  public SceneItem Scene => ApplicationController.GetInstance().Context.SceneForEdit;

  public SceneAddress SceneAddress => ApplicationController.GetInstance().Context.WEBanks.GetWindowsEngineSceneAddress(Scene);

  protected override async Task<bool> OnClosing()
  {
    return true;
  }

  private void helpButton_OnClick(object sender, RoutedEventArgs args)
  {
    using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
    {
      FenbeRa.GUIUtils.GUIUtils.OpenUrl("docs/misc/scenecommands/index.html", this);
    }
  }


  private void addCommand_OnClick(object sender, RoutedEventArgs args)
  {
    using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
    {
      var startupCommands = AppContext.WEStartupCommands;

      // Scene.StopCommands.Count is read before the add runs. If the clone is appended, that count
      // is its new index: with 3 commands, index 3 gets selected.
      var undo =
        new CompositeCommand(
          new AddSceneCommands(SceneAddress,
            ChannelKind.StopCommand,
            AppContext.WEBanks.SupportedSceneCommands[0].Clone()),
          new SelectSceneCommand(SceneAddress, ChannelKind.StopCommand, Scene.StopCommands.Count, true),
          true,
          "Add scene commands");

      ApplicationController.GetInstance().ExecuteCommand(undo, ActionKind.None, true, false);
    }
  }

  private void removeCommand_OnClick(object sender, RoutedEventArgs args)
  {
    using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
    {
      var commands = Scene.StopCommands;

      var commandIndexes = new List<int>();

      // Indexes follow selection order, not list order.
      foreach (var command in WindowContext.SelectedSceneCommands)
      {
        var index = commands.IndexOf(command);

        commandIndexes.Add(index);
      }


      // The selection is emptied before the removal, so it never refers to entries that are gone.
      var undo = new CompositeCommand(
        new SelectSceneCommand(SceneAddress, ChannelKind.StopCommand, new List<int>(), true),
        new RemoveSceneCommand2(SceneAddress, ChannelKind.StopCommand, commandIndexes),
        true,
        "Remove scene commands");

      ApplicationController.GetInstance().ExecuteCommand(undo, ActionKind.None, true, false);
    }
  }

  protected override void OnPointerPressed(PointerPressedEventArgs e)
  {
    base.OnPointerPressed(e);

    using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
    {
      // A press on the window itself clears the selection, and only issues a command when
      // something is selected.
      if (WindowContext.SelectedSceneCommands.Count != 0)
      {
        ApplicationController.GetInstance().ExecuteCommand(new SelectSceneCommand(SceneAddress, ChannelKind.StopCommand, new List<int>(), true), ActionKind.None, true, false);
      }

      e.Handled = true;
    }
  }



}
