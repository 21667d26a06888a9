/*
 * Finishes editing a video scene. SaveVideoScene first decides, under the shared write lock,
 * whether the edited scene is kept, reverted from origScene, or needs the user to confirm the
 * change. When confirmation is needed, the lock is released before the Yes/No/Cancel dialog is
 * awaited. ShowMsgBoxOfSceneHasBeenChanged then applies the user's choice to the scene under a new
 * lock. A false result means the prompt was cancelled or dismissed, and nothing after it ran.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using LSS4.Scene;
using FenbeRa.SystemUtils;
using LSS4.Scene.Kmls;
using SkiaSharp;
using System;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

namespace LSS.GUI.VideoScenes {
    // No localization support
    public partial class VideoSceneWindow : LSSWindow {
        public async Task<bool> SaveVideoScene() {
            // This flag is set inside the lock but acted on after it, so the dialog is never
            // awaited while the write lock is held.
            bool showMsgBox = false;
            {
                using (DisposableLock2 wl = LockManager.Instance.WriteLock()) {
                    SceneItem scene = AppContext.SceneForEdit;
                    // A scene already marked saved only drops its stale previews. An unsaved scene
                    // with no detected changes is restored from origScene. An unsaved scene with
                    // changes needs the prompt.
                    if (saved) {
                        if (scene.PreviewImage != null) {
                            scene.ClearPreviews();
                        }
                    } else {
                        if (WindowContext.ChangesDetected == false) {
                            scene.CopyFrom(origScene);
                        } else {
                            showMsgBox = true;
                        }
                    }
                }
            }
            if (showMsgBox) {
                ButtonResult mbResult = await ShowMsgBoxOfSceneHasBeenChanged();
                // No falls through here: the dialog method has already restored the scene from
                // origScene, so saved stays false and only the shared cleanup below runs.
                switch (mbResult) {
                    case ButtonResult.Yes:
                        saved = true;
                        break;
                    case ButtonResult.Cancel:
                    case ButtonResult.None:
                        return false;
                }
            }
            using (DisposableLock2 wl = LockManager.Instance.WriteLock()) {
                ApplicationController.GetInstance().ExecuteCommand(new ElementIndexOperand(-1), ActionKind.None, true, false);
                SceneItem scene = AppContext.SceneForEdit;

                if (saved) {
                    if (scene.PreviewImage != null) {
                        scene.ClearPreviews();
                    }
                    // The preview is rebuilt after clearing, so the stored image matches the final
                    // scene state.
                    scene.UpdateScenePreview(true);

                    ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(new ElementIndexOperand(-1), new AddressEdit(-1L), false, ""), ActionKind.None, true, false);
                    // Editing goes back to the multi-scene shown in the previous window; otherwise
                    // no scene is left in edit.
                    if (AppContext.PrevLastOpenedWindow is MultiScenes.MultiSceneWindow) {
                        MultiScenes.MultiSceneWindow parent = (MultiScenes.MultiSceneWindow)AppContext.PrevLastOpenedWindow;
                        AppContext.SceneForEdit = parent.MultiScene;
                    }
                    else {
                        AppContext.SceneForEdit = null;
                    }
                    updateSceneControl?.Invoke();
                    if (createVideoScene != null) {
                        // scene still refers to the edited item, read before SceneForEdit was
                        // reassigned. It is added whenever the callback exists, but the callback
                        // fires only if changes were detected.
                        SceneAddress newVideoScene = AppContext.Workspace.AddVideoScene(scene);
                        if (WindowContext.ChangesDetected) {
                            createVideoScene(newVideoScene, origScene, scene);
                        }
                    }
                }
                // The default render state is replaced with a modified clone, not edited in place.
                // It is frozen only while the video preview's dock window exists and is open, so a
                // missing or closed preview leaves it unfrozen.
                RenderState2 rc = AppContext.RenderingMachine.DefaultRC.Clone();
                rc.IsFrozen = AppContext.MainWindow.VideoPreviewUC != null
                    && AppContext.MainWindow.VideoPreviewUC.ParentDockWindow != null
                    && AppContext.MainWindow.VideoPreviewUC.ParentDockWindow.IsOpened;
                AppContext.RenderingMachine.DefaultRC = rc;
            }
            return true;
        }
        async Task<ButtonResult> ShowMsgBoxOfSceneHasBeenChanged() {
            var mbParams = new MessageBoxStandardParams {
                ContentTitle = "",
                ContentMessage = "Video scene has been changed.\nDo you really want to save it?",
                ButtonDefinitions = ButtonEnum.YesNoCancel,
                Icon = Icon.None,
                WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico"))),
            };

            var mb = MessageBoxManager.GetMessageBoxStandard(mbParams);
            // The dialog is modal to this window, and the lock is taken only after it closes.
            ButtonResult mbResult = await mb.ShowWindowDialogAsync(this);
            using (DisposableLock2 wl = LockManager.Instance.WriteLock()) {
                SceneItem scene = AppContext.SceneForEdit;
                // Cancel or None leaves the scene untouched, so the caller can stop without losing
                // the edits.
                switch (mbResult) {
                    case ButtonResult.Yes:
                        if (scene.PreviewImage != null) {
                            scene.ClearPreviews();
                        }
                        scene.UpdateScenePreview(true);
                        break;
                    case ButtonResult.No:
                        scene.CopyFrom(origScene);
                        break;
                }
                return mbResult;
            }
        }
    }
}
