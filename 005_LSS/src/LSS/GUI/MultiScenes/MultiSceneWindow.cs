/*
 * Decides whether the scene being edited is kept with a rebuilt preview, reverted from origScene,
 * or left open because the user cancelled. CheckSceneChanges reads the saved flag and the window's
 * change detection under the LockManager write lock, and asks the user only when there are unsaved
 * changes. After that it completes a save by deselecting the scene, clearing the edit slot and
 * invoking the saved handlers. ShowMsgBoxOfSceneHasBeenChanged applies the Yes and No outcomes to
 * the scene itself, so the caller only maps the result onto saved.
 */
using Avalonia.Controls;
using Avalonia.Platform;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using NP.Ava.UniDock;
using System;
using System.Threading.Tasks;

namespace LSS.GUI.MultiScenes;

public partial class MultiSceneWindow : LSSWindow
{
    // Stores or reverts the edited scene; returns false when the user cancels.
    public async Task<bool> CheckSceneChanges()
    {
        // The decision is made under the lock but acted on after it, so the lock is not held while
        // the modal dialog waits for the user.
        bool showDialog = false;

        using (LockManager.Instance.WriteLock())
        {
            SceneItem scene = AppContext.SceneForEdit;

            // When nothing was saved and no change was detected, the scene is reverted silently; a
            // saved scene only drops its old preview here, and the preview is rebuilt in the
            // second locked block.
            if (!saved)
            {
                if (WindowContext.ChangesDetected)
                    showDialog = true;
                else
                    scene.CopyFrom(origScene);
            }
            else if (scene.PreviewImage != null)
            {
                scene.ClearPreviews();
            }
        }

        if (showDialog)
        {
            ButtonResult result = await ShowMsgBoxOfSceneHasBeenChanged();

            // Cancel and None leave the scene and saved untouched and return false to the caller.
            if (result == ButtonResult.Cancel || result == ButtonResult.None)
                return false;

            // No needs no further step here, because the dialog has already reverted the scene;
            // saved stays false, so the block below is skipped and SceneForEdit stays assigned.
            if (result == ButtonResult.Yes)
                saved = true;
        }

        using (LockManager.Instance.WriteLock())
        {
            if (saved)
            {
                SceneItem scene = AppContext.SceneForEdit;

                if (scene.PreviewImage != null)
                    scene.ClearPreviews();

                scene.UpdateScenePreview(true);

                ApplicationController.GetInstance().ExecuteCommand(new SelectSceneCommand2(-1), ActionKind.None, false, false);

                AppContext.SceneForEdit = null;

                savedHandlers?.Invoke();

                if (sceneSavedHandlers != null)
                {
                    SceneAddress address = AppContext.Workspace.GetSceneAddress(scene);

                    // The address is looked up from the captured scene reference, even though
                    // SceneForEdit was already cleared; the handler receives it only when
                    // ChangesDetected is set.
                    if (WindowContext.ChangesDetected && sceneSavedHandlers != null)
                        sceneSavedHandlers(address, origScene, scene);
                }
            }
        }

        return true;
    }

    public async Task<ButtonResult> ShowMsgBoxOfSceneHasBeenChanged()
    {
        var parameters = new MessageBoxStandardParams
        {
            ContentTitle = "",
            ContentMessage = "Multi scene has been changed.\nDo you really want to save it?",
            ButtonDefinitions = ButtonEnum.YesNoCancel,
            Icon = MsBox.Avalonia.Enums.Icon.None,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
        };

        var messageBox = MessageBoxManager.GetMessageBoxStandard(parameters);

        ButtonResult result = await messageBox.ShowWindowDialogAsync(this);

        using (LockManager.Instance.WriteLock())
        {
            SceneItem scene = AppContext.SceneForEdit;

            if (result == ButtonResult.Yes)
            {
                if (scene.PreviewImage != null)
                    scene.ClearPreviews();

                scene.UpdateScenePreview(true);
            }
            else if (result == ButtonResult.No)
            {
                scene.CopyFrom(origScene);
            }
        }

        return result;
    }

    private static DockManager CreateDockManager()
    {
        return new DockManager();
    }
}
