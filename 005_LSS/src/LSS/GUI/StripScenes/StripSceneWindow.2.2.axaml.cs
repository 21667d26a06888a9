/*
 * Shows a modal Yes/No/Cancel box, centred on the given window, that asks whether to save the
 * changed strip scene. It then applies the answer to window.AppContext.SceneForEdit while holding
 * the LockManager write lock.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

namespace LSS.GUI.StripScenes;

public partial class StripSceneWindow : LSSWindow
{
    public async Task<ButtonResult> SaveSceneDialog(StripSceneWindow window)
    {
        var messageBoxStandardWindow = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
        {
            ContentTitle = "",
            ContentMessage = "Strip scene has been changed.\nDo you really want to save it?",
            ButtonDefinitions = ButtonEnum.YesNoCancel,
            Icon = MsBox.Avalonia.Enums.Icon.None,
            WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
            WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
        });

        // The dialog is awaited before the lock is taken, so the lock is not held while the user
        // decides.
        var res = await messageBoxStandardWindow.ShowWindowDialogAsync(window);

        using (var __ = LockManager.Instance.WriteLock())
        {
            var scene = window.AppContext.SceneForEdit;

            // Yes rebuilds the preview: any existing preview image is cleared first, then
            // UpdateScenePreview(true) regenerates it.
            if (res == ButtonResult.Yes)
            {
                if (scene.PreviewImage != null)
                    scene.ClearPreviews();
                scene.UpdateScenePreview(true);
            }
            else if(res == ButtonResult.No)
            {
                // No discards the edits by copying state back from window.origScene; Cancel leaves
                // the scene as it is.
                scene.CopyFrom(window.origScene);
            }
        }

        // The result is returned unchanged, so a caller still sees Cancel even though no scene
        // change was made for it.
        return res;

    }
}
