/*
 * Handles the bank view's keyboard shortcuts and bank-tab selection. Every edit goes through
 * WindowContext.ExecuteCommand as a CompositeCommand that carries a display label. Each command
 * reads the current scene and bank indices from AppContext at the moment the shortcut is pressed.
 * Copy and cut keep a scene in WindowContext.CopiedScene, and paste inserts a duplicate of it.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using LSS.Commands;
using LSS.Commands.Controls;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;

namespace LSS.GUI.MainWindow;

public partial class BanksUC : DockWidget
{
    public BanksUC()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// The cast throws if the hosting window is not a MainWindow.
    /// </summary>
    public MainWindow MainWindow => (MainWindow)ParentWindow;

    /// <summary>
    /// Only the first matching branch runs, because each one returns. Shift is ignored.
    /// </summary>
    public void KeyDown(Key key, bool isCtrlPressed, bool isShiftPressed)
    {
        if (isCtrlPressed && key == Key.C)
        {
            // With no selected scene, copy does nothing.
            if (AppContext.SelectedScene == null)
                return;

            WindowContext!.CopyScene(AppContext.SelectedScene, true);
            UpdateControls();
            return;
        }

        if (isCtrlPressed && key == Key.X)
        {
            if (AppContext.SelectedScene == null)
                return;

            // Cut stores the scene as copy does, but passes false where copy passes true, and then
            // removes the scene with an undoable command.
            WindowContext!.CopyScene(AppContext.SelectedScene, false);
            UpdateControls();

            // The scene and bank indices are captured here, before the command runs and changes
            // the selection.
            WindowContext.ExecuteCommand(
                new CompositeCommand(
                    CommandFactory.SelectCurrentBank(),
                    CommandFactory.SelectSceneAt(new SceneAddress(AppContext.SelSceneIndex, AppContext.SelBankIndex)),
                    new SceneSelector(-1, 0, false, true, false),
                    CommandFactory.RemoveSceneAt(new SceneAddress(AppContext.SelSceneIndex, AppContext.SelBankIndex)),
                    new SceneIndexCommand(AppContext.SelSceneIndex),
                    true,
                    "Remove " + AppContext.SelectedBank!.Scenes[AppContext.SelSceneIndex].Name
                    ), true);

            return;
        }

        if (isCtrlPressed && key == Key.V)
        {
            if (WindowContext!.CopiedScene == null)
                return;

            // Duplicating keeps CopiedScene itself unchanged, so later pastes still have a source.
            var scene = WindowContext.CopiedScene.Duplicate();

            var selScene = AppContext.SelSceneIndex;

            CompositeCommand command;

            // When a scene is selected in an unchanged bank, the paste goes at that scene's index.
            // Otherwise it is appended.
            if (selScene != -1 && !AppContext.SelBankWasChanged)
            {
                command = new CompositeCommand(
                    CommandFactory.SelectCurrentBank(),
                    CommandFactory.SelectLineAt(new SceneAddress(selScene, AppContext.SelBankIndex)),
                    CommandFactory.InsertLineAt(new SceneAddress(selScene, AppContext.SelBankIndex)),
                    new SceneSelector(-1, 0, false, true, false),
                    new InsertSceneCommand(new SceneAddress(selScene, AppContext.SelBankIndex), scene),
                    new SceneSelector(selScene + 1, 0, false, true, false),
                    new SceneSelector(selScene, 0, false, true, false),
                    true,
                    "Paste " + scene.Name
                );
            }
            else
            {
                // For example, a bank with 4 scenes gives appendIndex 4. The scene is inserted at
                // (4, bank), and the selectors use 5 and 4.
                var appendIndex = AppContext.SelectedBank.Scenes.Count;

                command = new CompositeCommand(
                    CommandFactory.SelectCurrentBank(),
                    new SceneSelector(-1, 0, false, true, false),
                    new InsertSceneCommand(new SceneAddress(appendIndex, AppContext.SelBankIndex), scene),
                    new SceneSelector(appendIndex + 1, 0, false, true, false),
                    new SceneSelector(appendIndex, 0, false, true, false),
                    true,
                    "Paste " + scene.Name
                );
            }

            WindowContext.ExecuteCommand(command, true);

            return;
        }

        // Delete removes the selected scene with the same command sequence as cut, but without
        // copying it first.
        if (key == Key.Delete)
        {
            if (AppContext.SelectedScene == null)
                return;

            WindowContext!.ExecuteCommand(
                new CompositeCommand(
                    CommandFactory.SelectCurrentBank(),
                    CommandFactory.SelectSceneAt(new SceneAddress(AppContext.SelSceneIndex, AppContext.SelBankIndex)),
                    new SceneSelector(-1, 0, false, true, false),
                    CommandFactory.RemoveSceneAt(new SceneAddress(AppContext.SelSceneIndex, AppContext.SelBankIndex)),
                    new SceneIndexCommand(AppContext.SelSceneIndex),
                    true,
                    "Cut " + AppContext.SelectedBank!.Scenes[AppContext.SelSceneIndex].Name
                    ), true);
        }
    }

    /// <summary>
    /// Key releases need no handling.
    /// </summary>
    public void KeyUp(Key key, bool isCtrlPressed, bool isShiftPressed)
    {
    }

    internal void banksTabs_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // The write lock stays held until the method returns, including on every early return.
        using var banksLock = LockManager.Instance.WriteLock();

        if (WindowContext == null)
            return;

        // Tab changes raised while a command is running do not start another command.
        if (WindowContext.IsCommandProcessing())
            return;


        if (banksTabs == null)
            return;

        // This filters out selection events that come from any source other than banksTabs itself.
        if (e.Source != banksTabs)
            return;

        // With no added item, the index is -1.
        int newIndex = e.AddedItems.Count > 0 ? banksTabs.Items.IndexOf(e.AddedItems[0]) : -1;

        // Reselecting the current bank issues no command.
        if (newIndex == AppContext.SelBankIndex)
            return;

        WindowContext.ExecuteCommand(
                   new CompositeCommand(
                       CommandFactory.SelectCurrentBank(),
                       new SelectBank(newIndex),
                       true,
                       "Remove bank"
                    ), false);

    }
}
