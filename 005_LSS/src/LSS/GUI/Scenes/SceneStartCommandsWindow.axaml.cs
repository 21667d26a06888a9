/*
 * Shows and edits the start commands of one scene. The constructor stores the scene in the shared
 * application context, and Scene and SceneAddress read it back from there on each access. Adding,
 * removing and clearing the selection each run under the global write lock and go through
 * ApplicationController as commands rather than editing the list directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Avalonia.Interactivity;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using NP.Ava.UniDock;

using LSS;
using LSS.GUI.Others;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;



namespace LSS.GUI.Scenes;

public partial class SceneStartCommandsWindow : LSSWindow
{
    public SceneStartCommandsWindow(SceneItem scene)
    {
        // Set before Init and InitializeComponent so that Scene already returns this scene during
        // initialization.
        ApplicationController.GetInstance().Context.SceneForEdit = scene;
        this.Init();
        this.InitializeComponent();
    }

    public override string DefaultTitle => "Start Scene Commands";
    public override RootDockGroup? RootDockGroup => null;

    public SceneItem Scene => ApplicationController.GetInstance().Context.SceneForEdit;
    /// <summary>
    /// Recomputed on every access from the current Scene.
    /// </summary>
    public SceneAddress SceneAddress => ApplicationController.GetInstance().Context.WEBanks.ieu(Scene);

    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            string url = "docs/misc/scenecommands/index.html";
            GUIUtils.OpenUrl(url, this);
        }
    }

    protected override async Task<bool> OnClosing()
    {
        // Closing is always allowed.
        return true;
    }
    private void addCommand_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            var commandsDesc = this.AppContext.WEBanks.SupportedSceneCommands;

            // Needs at least one supported command; the new entry is a clone of the first.
            var sceneCommand = commandsDesc[0].Clone();

            // Count is read before the command runs, so it is the index the new command gets if it
            // is appended, e.g. 3 for a list of three.
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(new AddSceneCommands(this.SceneAddress, ChannelKind.StartCommands, sceneCommand), new SelectSceneCommand(this.SceneAddress, ChannelKind.StartCommands, Scene.StartCommands.Count, true), true, "Add scene commands"), ActionKind.None, true, false);

        }
    }

    private void removeCommand_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            var items = Scene.StartCommands;

            List<int> itemIndicesToRemove = new List<int>();

            foreach (var item in this.WindowContext.SelectedSceneCommands)
            {
                // IndexOf gives -1 for a selected item not found in the list, and that value is
                // kept as it is.
                var itemIndex = items.IndexOf(item);

                itemIndicesToRemove.Add(itemIndex);
            }

            // The selection is cleared before the removal, and both run as one composite command.
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(new SelectSceneCommand(SceneAddress, ChannelKind.StartCommands, new List<int>(), true), new RemoveSceneCommand2(this.SceneAddress, ChannelKind.StartCommands, itemIndicesToRemove), true, "Remove scene commands"), ActionKind.None, true, false);

        }
    }
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {

        base.OnPointerPressed(e);

        using (LockManager.Instance.WriteLock())
        {
            // A command is only issued when something is selected; the click is marked handled
            // either way.
            if (WindowContext.SelectedSceneCommands.Count != 0)
            {
                ApplicationController.GetInstance().ExecuteCommand(new SelectSceneCommand(SceneAddress, ChannelKind.StartCommands, new List<int>(), true), ActionKind.None, true, false);
            }

            e.Handled = true;
        }

    }
}
