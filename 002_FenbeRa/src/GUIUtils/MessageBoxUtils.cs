/*
 * Shows modal message boxes through MsBox.Avalonia, each owned by and centred on a given window.
 * The three async helpers build the same standard parameters and differ only in their buttons and
 * default icon. Each awaits the dialog until the user dismisses it. The window icon is loaded from
 * an asset URI that defaults to one of two settable static properties, whose initial values come
 * from GetString.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using static FenbeRa.ProtectedStrings;

namespace FenbeRa.GUIUtils
{
    public static class MessageBoxUtils
    {
        /// <summary>
        /// Width passed to the message box when the caller gives none.
        /// </summary>
        private const int DefaultWidth = 300;

        /// <summary>
        /// Settable so the icon for the yes/no and OK boxes can be changed app-wide; the value is
        /// read each time a box is built and must be a URI that AssetLoader can open.
        /// </summary>
        public static string DefaultMessageIcon { get; set; } = GetString(-886318093);
        /// <summary>
        /// Default window icon used only by ShowErrorInfo.
        /// </summary>
        public static string ErrorMessageIcon { get; set; } = GetString(-886318118);
        /// <summary>
        /// 提供给Control进行选择
        /// </summary>
        public static async Task<bool> ShowYesNoQuestion(
            Window owner,
            string message,
            string title = "",
            int width = DefaultWidth,
            string? iconResource = null)
        {
            // Only null falls back to the default; any other string is handed to Uri unchanged.
            iconResource ??= DefaultMessageIcon;
            // Icon.None hides the library's built-in glyph, so the only icon shown is the window
            // icon loaded from the asset.
            var infoBox = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = title,
                ContentMessage = message,
                ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.YesNo,
                Icon = MsBox.Avalonia.Enums.Icon.None,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowIcon = new WindowIcon(AssetLoader.Open(new Uri(iconResource))),
                Width = width
            });
            // Completes only when the box closes; the owner window is blocked while it is open.
            var res = await infoBox.ShowWindowDialogAsync(owner);
            // Any result other than Yes returns false, including closing the box without pressing
            // a button.
            return res == MsBox.Avalonia.Enums.ButtonResult.Yes;
        }

        /// <summary>
        /// Single-button error box using the error icon by default; the returned task completes
        /// when it is dismissed.
        /// </summary>
        public static async Task ShowErrorInfo(
            Window owner,
            string message,
            string title = "",
            int width = DefaultWidth,
            string? iconResource = null)
        {
            iconResource ??= ErrorMessageIcon;
            var infoBox = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = title,
                ContentMessage = message,
                ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.Ok,
                Icon = MsBox.Avalonia.Enums.Icon.None,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowIcon = new WindowIcon(AssetLoader.Open(new Uri(iconResource))),
                Width = width
            });
            await infoBox.ShowWindowDialogAsync(owner);
        }

        /// <summary>
        /// Same as ShowErrorInfo except that it uses the default icon; nothing is returned.
        /// </summary>
        public static async Task ShowOKInfo(
            Window owner,
            string message,
            string title = "",
            int width = DefaultWidth,
            string? iconResource = null)
        {
            iconResource ??= DefaultMessageIcon;
            var infoBox = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = title,
                ContentMessage = message,
                ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.Ok,
                Icon = MsBox.Avalonia.Enums.Icon.None,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowIcon = new WindowIcon(AssetLoader.Open(new Uri(iconResource))),
                Width = width
            });
            await infoBox.ShowWindowDialogAsync(owner);
        }
    }

    
}
