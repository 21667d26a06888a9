/*
 * Closes the video scene editor, deciding whether the edited scene is kept or rolled back.
 * HandleClosing checks the saved flag and detected changes under a write lock, and asks the user
 * with a Yes/No/Cancel dialog when unsaved changes exist. ShowMsgBoxOfSceneHasBeenChanged applies
 * the answer by regenerating the preview on Yes or rolling back to origScene on No. Once closing
 * goes ahead, the element selection is cleared, edit focus is returned to a previous multi-scene
 * window if there was one, the saved callbacks run, and the default render context's visibility is
 * reset.
 */
#region Using Directives

using System;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using Avalonia.Platform;

using MsBox;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Dto;

using LSS;
using LSS.GUI.MainWindowNS;

using LSSClientServices;

using FenbeRa;
using FenbeRa.SystemUtils;

using LSS.GUI.MultiScenes;


#endregion // Using Directives

namespace LSS.GUI.VideoScenes
{
    public partial class VideoSceneWindow : LSSWindow
    {
        /// <summary>
        /// Returns false only when the prompt is cancelled or dismissed, and true in every other
        /// case.
        /// </summary>
        private async Task<bool> HandleClosing()
        {
            bool promptForSave = false;

            {
            // This lock's scope ends before the dialog is awaited, so the write lock is not held
            // while the user answers.
            using var _ = LockManager.Instance.WriteLock();

            Scene sceneRef = this.AppContext.SceneForEdit;

            if(this.saved)
                {
                if(sceneRef.PreviewImage != null)
                    {
                    sceneRef.DeletePreviewImage();
                    }
                }
            else if(this.WindowContext.ChangesDetected)
                {
                promptForSave = true;
                }
            else
                {
                // An unsaved, unchanged scene is rolled back to origScene directly, with no
                // prompt.
                sceneRef.EnsureRollback(origScene);
                }
            }

            if(promptForSave)
                {
                ButtonResult result = await ShowMsgBoxOfSceneHasBeenChanged();
                // On Cancel or None the dialog method has changed nothing, so the scene stays as
                // edited.
                if(result == ButtonResult.Cancel || result == ButtonResult.None)
                    {
                    return false;
                    }

                // A No answer needs nothing more here, because ShowMsgBoxOfSceneHasBeenChanged has
                // already rolled the scene back.
                if(result == ButtonResult.Yes)
                    {
                    saved = true;
                    }
                }

            // This second lock is held until the method returns, covering every step below.
            using var __ = LockManager.Instance.WriteLock();
            ApplicationHost.GetInstance().ExecuteCommand(new SelectVideoElementAction(-1), ActionKind.None, true, false);

            if (saved)
            {
                // The scene is captured before SceneForEdit is reassigned below, so both handlers
                // receive the edited scene rather than the multi-scene.
                Scene scene = this.AppContext.SceneForEdit;
                if (scene.PreviewImage != null)
                {
                    scene.DeletePreviewImage();
                }

                scene.UpdateScenePreview(true);

                ApplicationHost.GetInstance().ExecuteCommand(
                    new MultiCommand2(new SelectVideoElementAction(-1), new SetGlobalPreviewTimeAction(-1L), false, ""),
                    ActionKind.None,
                    true,
                    false);

                // Edit focus goes back to the previous multi-scene window's scene if there was
                // one, otherwise it is cleared.
                if (AppContext.PrevLastOpenedWindow is MultiSceneWindow)
                {
                    MultiSceneWindow multiSceneWindow = AppContext.PrevLastOpenedWindow as MultiSceneWindow;
                    AppContext.SceneForEdit = multiSceneWindow.MultiScene;
                }
                else
                {
                    AppContext.SceneForEdit = null;
                }

                if (this.savedHandler != null)
                {
                    this.savedHandler.Invoke();
                }


                if (this.sceneSavedHandler != null)
                {
                    SceneKey parentBin = this.AppContext.Workspace.FindParentBinForScene(scene);

                    // The parent bin is looked up whenever sceneSavedHandler exists, but the
                    // handler runs only when changes were detected.
                    if (this.WindowContext.ChangesDetected)
                    {
                        this.sceneSavedHandler.Invoke(parentBin, origScene, scene);
                    }
                }
            }

            // The default render context is cloned, changed and reassigned instead of being edited
            // in place. It is visible only when the main window's video preview and its dock
            // window exist and the dock is open.
            var rc = this.AppContext.RenderingMachine.DefaultRC.CloneState();
            rc.isVisible = this.AppContext.MainWindow.VideoPreviewUC != null && 
                           this.AppContext.MainWindow.VideoPreviewUC.ParentDockWindow != null &&
                           this.AppContext.MainWindow.VideoPreviewUC.ParentDockWindow.IsOpened;

            this.AppContext.RenderingMachine.DefaultRC = rc;

            return true;
        }

        async Task<ButtonResult> ShowMsgBoxOfSceneHasBeenChanged()
        {
            var box = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            { 
                ContentTitle = "",
                ContentMessage = "Video scene has been changed.\nDo you really want to save it?",
                ButtonDefinitions = ButtonEnum.YesNoCancel,
                Icon = MsBox.Avalonia.Enums.Icon.None,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico"), null))
            });

            // The dialog is modal, with this window as its owner.
            var result = await box.ShowWindowDialogAsync(this);

            {
            using var __ = LockManager.Instance.WriteLock();
            Scene scene = this.AppContext.SceneForEdit;
            if (result == ButtonResult.Yes)
            {

                if (scene.PreviewImage != null)
                {
                    scene.DeletePreviewImage();
                }

                scene.UpdateScenePreview(true);

            }
            else if (result == ButtonResult.No)
            {
                // No restores the scene from origScene; Cancel and None fall through with no
                // change.
                scene.EnsureRollback(this.origScene);
            }


            }

            return result;
        }
    }
}
