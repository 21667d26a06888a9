/*
 * Closes the SD card window without losing unsaved edits by accident. Under the shared write lock
 * it checks whether there are unsaved changes, then asks the user Yes/No/Cancel. Cancel keeps the
 * window open. No puts back the original cards, and Yes marks the edits as saved. A saved state
 * then runs the saved callback under the lock. The file also builds a new dock manager.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using LSS;
using LSS.GUI;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using NP.Ava.UniDock;

namespace LSS.GUI.SDCards;

public partial class SDCardWindow : LSSWindow
{
    /// <summary>
    /// Returns false only when the user cancels. The dialog is awaited outside the lock, so the
    /// lock is not held while the user decides.
    /// </summary>
    public async Task<bool> OnWindowClosingAsync()
    {
        bool flag = false;
        using (LockManager.Instance.WriteLock())
        {
            _ = ApplicationController.GetInstance().Context.WESDCards;
            if (!saved && WindowContext.ChangesDetected)
            {
                flag = true;
            }
        }
        if (flag)
        {
            ButtonResult buttonResult = await ShowMsgBoxOfSceneHasBeenChanged();
            ButtonResult buttonResult2 = buttonResult;
            if (buttonResult2 == ButtonResult.Cancel)
            {
                return false;
            }
            if (buttonResult2 == ButtonResult.Yes)
            {
                // Yes sets saved so the callback below runs. No leaves saved false, because the
                // dialog method has already restored the store.
                saved = true;
            }
        }
        using (LockManager.Instance.WriteLock())
        {
            if (saved && savedHandler != null)
            {
                savedHandler();
            }
        }
        return true;
    }

    public async Task<ButtonResult> ShowMsgBoxOfSceneHasBeenChanged()
    {
        IMsBox<ButtonResult> msBox = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
        {
            ContentTitle = "",
            ContentMessage = "Something has been changed.\nDo you really want to save it?",
            ButtonDefinitions = ButtonEnum.YesNoCancel,
            Icon = MsBox.Avalonia.Enums.Icon.None,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
        });
        ButtonResult result = await msBox.ShowWindowDialogAsync(this);
        using (LockManager.Instance.WriteLock())
        {
            // On No, the edits are thrown away: the working store is cleared and refilled with a
            // clone of each original card.
            if (result == ButtonResult.No)
            {
                SDCardStore wESDCards = ApplicationController.GetInstance().Context.WESDCards;
                wESDCards.Clear();
                foreach (SdCard item in origSDCards)
                {
                    wESDCards.Add(item.Clone());
                }
            }
        }
        return result;
    }

    private static object BuildDockManager(IServiceProvider serviceProvider)
    {
        return new DockManager();
    }
}
