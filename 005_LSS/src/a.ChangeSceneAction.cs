using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using DynamicData;
using LSS.GUI;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.SceneCommands;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Scenes;
using FenbeRa.LEDNET3.VisualRepresentation;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;

public sealed class ChangeSceneAction : CommandBase2
{
    private CommandListKind listKind;

    private CommandBinding command;

    private SceneKey sceneKey = SceneKey.Unset;

    private int commandIndex = -1;

    public ChangeSceneAction()
    {
    }

    public ChangeSceneAction(SceneKey sceneKey, CommandListKind listKind, int commandIndex, CommandBinding command)
    {
        this.sceneKey = sceneKey;
        this.listKind = listKind;
        this.commandIndex = commandIndex;
        this.command = command;
    }

    public override string TypeName
    {
        get
        {
            return "ChangeSceneCommand";
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }

    public override void Clear()
    {
        this.sceneKey = SceneKey.Unset;
        this.listKind = default(CommandListKind);
        this.commandIndex = -1;
        this.command = null;
    }

    public override void Copy(CommandBase2 other)
    {
        this.Clear();
        ChangeSceneAction changeSceneAction = (ChangeSceneAction)other;
        this.sceneKey = changeSceneAction.sceneKey;
        this.listKind = changeSceneAction.listKind;
        this.commandIndex = changeSceneAction.commandIndex;
        // The command is duplicated so that clones never share one mutable command with the
        // original.
        this.command = ((changeSceneAction.command != null) ? changeSceneAction.command.Duplicate() : null);
    }

    public override CommandBase2 Clone()
    {
        ChangeSceneAction changeSceneAction = new ChangeSceneAction();
        changeSceneAction.Copy(this);
        return changeSceneAction;
    }

    public override void Execute(MainViewModel viewModel)
    {
        // The scene found for sceneKey is used without a null check.
        Scene scene = viewModel.WEBanks.kbc(this.sceneKey);
        switch (this.listKind)
        {
            case CommandListKind.Start:
                // This overwrites the existing entry at commandIndex in place through CopyFrom, so
                // references to that command object stay valid.
                scene.StartCommands[this.commandIndex].CopyFrom(this.command);
                LSSWindow sceneStartCommandsWindow = viewModel.FindOpenedWindowOfType(typeof(SceneStartCommandsWindow));
                if (sceneStartCommandsWindow != null)
                {
                    sceneStartCommandsWindow.UpdateControls();
                }
                if (viewModel.NewMainWindow is MainView mainView)
                {
                    ShellWindow shellWindow = mainView.OwnerWindow as ShellWindow;
                    shellWindow?.ActiveView?.RefreshAllDockWidgets();
                    // The command list binding is refreshed only while the view shows start
                    // commands. The stop branch checks the opposite mode.
                    if (shellWindow?.ActiveView is SceneCommandsView sceneCommandsView && sceneCommandsView.IsStartMode)
                    {
                        sceneCommandsView.UpdateCommandListBinding();
                        return;
                    }
                }
                break;
            case CommandListKind.Stop:
                scene.StopCommands[this.commandIndex].CopyFrom(this.command);
                LSSWindow sceneEndCommandsWindow = viewModel.FindOpenedWindowOfType(typeof(SceneEndCommandsWindow));
                if (sceneEndCommandsWindow != null)
                {
                    sceneEndCommandsWindow.UpdateControls();
                }
                if (viewModel.NewMainWindow is MainView mainView2)
                {
                    ShellWindow shellWindow2 = mainView2.OwnerWindow as ShellWindow;
                    shellWindow2?.ActiveView?.RefreshAllDockWidgets();
                    if (shellWindow2?.ActiveView is SceneCommandsView sceneCommandsView2 && !sceneCommandsView2.IsStartMode)
                    {
                        sceneCommandsView2.UpdateCommandListBinding();
                    }
                }
                break;
            // Any other list kind changes nothing and refreshes nothing.
            default:
                return;
        }
    }
}
