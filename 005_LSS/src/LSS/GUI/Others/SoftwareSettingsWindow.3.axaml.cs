/*
 * Asks the user to confirm a reset of all application settings and, on Yes, runs the reset under a
 * write lock. It then reports success or failure in a second message box. Both boxes are modal to
 * this window and centred on it.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using FenbeRa.SystemUtils;


namespace LSS.GUI.Others
{
    public partial class SoftwareSettingsWindow : LSSWindow
    {
        /// <summary>
        /// Being async void, callers cannot await it: control returns to them at the first await,
        /// and the rest runs after the user answers.
        /// </summary>
        async void MoveOnYesNoDialog()
        {
            string text = "This will reset ALL application settings, including docking/window layouts.\n\n" +
                "The application may need to be restarted.\n\n" +
                "Do you want to continue?";

            var box = MessageBoxManager
                .GetMessageBoxStandard(new MessageBoxStandardParams
                {
                    ContentTitle = "",
                    ContentMessage = text,
                    ButtonDefinitions = ButtonEnum.YesNo,
                    Icon = MsBox.Avalonia.Enums.Icon.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
                });

            var result = await box.ShowWindowDialogAsync(this);

            // Any result other than Yes skips the reset and the second box.
            if (result == ButtonResult.Yes)
            {
                bool resetSuccess = false;
                // The using block releases the write lock before the result box is awaited, so the
                // lock is not held while waiting on the user.
                using (LockManager.Instance.WriteLock())
                {
                    resetSuccess = TryFactoryResetAllSettings();
                }

                var value = new MessageBoxStandardParams
                {
                    ContentTitle = "",
                    ContentMessage = resetSuccess ? 
                        "Settings were reset.\n\nPlease restart the application." : 
                        "Failed to reset settings.\n\nPlease try again or contact support.",
                    ButtonDefinitions = ButtonEnum.Ok,
                    Icon = MsBox.Avalonia.Enums.Icon.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
                };

                var resultreset = MessageBoxManager.GetMessageBoxStandard(value);

                // Awaited so the method ends only after the user closes the result box.
                await resultreset.ShowWindowDialogAsync(this);
            }
        }
    }
}
