/*
 * A settings dialog that loads preferences into its controls, writes them into the shared
 * AppContext when OK is pressed, and can restore defaults for each section or run a factory reset.
 * Every handler except cancel runs its work under the LockManager write lock. The three Reset
 * helpers change only control values, so nothing they set takes effect until OK copies the
 * controls into AppContext; cancel closes without copying. Factory reset deletes the docking
 * layout directory and settings.xml from disk, then refills the controls through the same Reset
 * helpers.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using LSS.GUI.Timelines;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using NP.Ava.UniDock;
using System;
using System.IO;
using System.Threading.Tasks;
using LSS;

namespace LSS.GUI.Others
{
    public partial class SoftwareSettingsWindow : LSSWindow
    {
        public SoftwareSettingsWindow()
        {
            Init();
            this.InitializeComponent();
        }

        /// <summary>
        /// This window's size and position are not saved, it hosts no dock group, and closing is
        /// always allowed without a prompt.
        /// </summary>
        public override bool AllowSavingWindowsGeometries => false;
        public override RootDockGroup? RootDockGroup => null;

        protected override Task<bool> OnClosing()
        {
            return Task.FromResult(true);
        }

        private void helpButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                FenbeRa.GUIUtils.GUIUtils.OpenUrl("docs/misc/softwaresettings/index.html", this);
            }
        }

        /// <summary>
        /// The section reset buttons only refill controls with defaults; the user must still press
        /// OK to apply them, and Cancel discards them.
        /// </summary>
        private void resetGeneralButton_OnClick(object? sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                ResetGeneralSettings();
            }
        }

        private void resetRenderingButton_OnClick(object? sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                ResetRenderingSettings();
            }
        }

        private void resetShowButton_OnClick(object? sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                ResetShowSettings();
            }
        }

        private void ResetGeneralSettings()
        {
            showTopBarsCheckbox.IsChecked = ActionContext.DefaultIsMainTopBarsVisible;
            showsGridCheckbox.IsChecked = ActionContext.DefaultShowsGrid;
            prioritizeTopLayersCheckbox.IsChecked = ActionContext.DefaultPrioritizeTopLayers;
            editModeCheckbox.IsChecked = ActionContext.DefaultEditMode;
        }

        private void ResetRenderingSettings()
        {
            outputFPSNumberUpDown.Value = ActionContext.DefaultOutputFPS;
            videoPreviewSizeNumberUpDown.Value = ActionContext.DefaultVideoPreviewSize;
            videoPreviewFPSNumberUpDown.Value = ActionContext.DefaultVideoPreviewFPS;
        }

        private void ResetShowSettings()
        {
            displayScenePreviewInShowCheckbox.IsChecked = ActionContext.DefaultDisplayScenePreviewInShow;
            effectForegroundColorColorButton.ColorRGBW = ActionContext.DefaultEffectForegroundColor;
            effectBackgroundColorColorButton.ColorRGBW = ActionContext.DefaultEffectBackgroundColor;
            selectedEffectColorButton.ColorRGBW = ActionContext.DefaultSelectedEffectColor;
            waveColorButton.ColorRGBW = ActionContext.DefaultWaveColor;
            isEnabledMusicPreviewCheckbox.IsChecked = ActionContext.DefaultIsEnabledMusicPreview;
            // The latency default depends on the platform; on an OS that is neither Windows nor
            // macOS the latency field keeps whatever value it already shows.
            if (OperatingSystem.IsWindows())
            {
                musicPlaybackLatencyMsNumberUpDown.Value = WavePlayerWindows.DefaultLatencyMs;
                return;
            }

            if (OperatingSystem.IsMacOS())
            {
                musicPlaybackLatencyMsNumberUpDown.Value = WavePlayerMacOS.DefaultLatencyMs;
            }
        }

        private void okButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Values are read with the null-forgiving operator, so a cleared numeric field or
                // an indeterminate checkbox makes .Value throw before any setting is written.
                // Casting the decimal to int truncates, e.g. 29.9 becomes 29.
                decimal? outputFPSDecimal = outputFPSNumberUpDown.Value;
                int outputFPS = (int)outputFPSDecimal!.Value;
                decimal? videoPreviewSizeDecimal = videoPreviewSizeNumberUpDown.Value;
                int videoPreviewSize = (int)videoPreviewSizeDecimal!.Value;
                decimal? videoPreviewFPSDecimal = videoPreviewFPSNumberUpDown.Value;
                int videoPreviewFPS = (int)videoPreviewFPSDecimal!.Value;
                bool displayScenePreviewInShow = displayScenePreviewInShowCheckbox.IsChecked!.Value;
                var effectForegroundColor = effectForegroundColorColorButton.ColorRGBW;
                var effectBackgroundColor = effectBackgroundColorColorButton.ColorRGBW;
                var selectedEffectColor = selectedEffectColorButton.ColorRGBW;
                var waveColor = waveColorButton.ColorRGBW;
                bool isEnabledMusicPreview = isEnabledMusicPreviewCheckbox.IsChecked!.Value;
                decimal? musicLatencyDecimal = musicPlaybackLatencyMsNumberUpDown.Value;
                int musicPlaybackLatencyMs = (int)musicLatencyDecimal!.Value;
                bool prioritizeTopLayers = prioritizeTopLayersCheckbox.IsChecked!.Value;
                bool isMainTopBarsVisible = showTopBarsCheckbox.IsChecked!.Value;
                bool showsGrid = showsGridCheckbox.IsChecked!.Value;
                bool editMode = editModeCheckbox.IsChecked!.Value;

                // The comparison must happen before MusicPlaybackLatencyMs is overwritten below;
                // otherwise the new and stored values would always match and players would never
                // be updated.
                bool latencyChanged = AppContext.MusicPlaybackLatencyMs != musicPlaybackLatencyMs;

                _ = AppContext.WESettings;

                // Each control value is copied into AppContext in turn; these assignments are the
                // only place this window changes application settings.
                AppContext.OutputFPS = outputFPS;
                AppContext.VideoPreviewSize = videoPreviewSize;
                AppContext.VideoPreviewFPS = videoPreviewFPS;
                AppContext.DisplayScenePreviewInShow = displayScenePreviewInShow;
                AppContext.EffectForegroundColor = effectForegroundColor;
                AppContext.EffectBackgroundColor = effectBackgroundColor;
                AppContext.SelectedEffectColor = selectedEffectColor;
                AppContext.WaveColor = waveColor;
                AppContext.PrioritizeTopLayers = prioritizeTopLayers;
                AppContext.IsEnabledMusicPreview = isEnabledMusicPreview;
                AppContext.MusicPlaybackLatencyMs = musicPlaybackLatencyMs;
                AppContext.IsMainTopBarsVisible = isMainTopBarsVisible;
                AppContext.ShowsGrid = showsGrid;
                AppContext.EditMode = editMode;

                // Only when the grid option is on, each show drops any cached preview image and
                // renders a fresh one, so previews reflect the colors and options just saved.
                if (showsGrid)
                {
                    var shows = AppContext.WEShows;
                    foreach (var show in shows.Shows)
                    {
                        if (show.PreviewImage != null)
                        {
                            show.ClearPreviewImage();
                        }

                        show.RenderPreview(true);
                    }
                }

                // The default render configuration is cloned, edited and assigned back rather than
                // modified in place. Both FirstPixel and LastPixel receive the preview size and
                // Repeat receives the preview FPS, e.g. size 64 and FPS 25 give FirstPixel=64,
                // LastPixel=64, Repeat=25.
                var newContext = ApplicationController.GetInstance().Context;
                var rc = newContext.RenderingMachine.DefaultRC.Clone();
                rc.FirstPixel = videoPreviewSize;
                rc.LastPixel = videoPreviewSize;
                rc.Repeat = videoPreviewFPS;
                newContext.RenderingMachine.DefaultRC = rc;

                // Among the timeline players, only MusicPlayer instances receive the new latency;
                // other player types are skipped.
                if (latencyChanged)
                {
                    foreach (var player in AppContext.TimelinePlayers.Values)
                    {
                        if (player is MusicPlayer music)
                        {
                            music.PlaybackLatencyMs = musicPlaybackLatencyMs;
                        }
                    }
                }
            }

            // The saved notice is issued after the write lock is released, and then the window
            // closes.
            ApplicationController.GetInstance().ExecuteCommand(new ChangesSavedNotice(), ActionKind.None, true, false);
            Close();
        }

        private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
        {
            Close();
        }

        /// <summary>
        /// An async void handler: the confirmation dialog is awaited without holding the lock, and
        /// the lock is taken only around the reset itself.
        /// </summary>
        private async void factoryResetButton_OnClick(object? sender, RoutedEventArgs args)
        {
            var msgBox = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = "",
                ContentMessage = "This will reset ALL application settings, including docking/window layouts.\n\nThe application may need to be restarted.\n\nDo you want to continue?",
                ButtonDefinitions = ButtonEnum.YesNo,
                Icon = Icon.None,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
            });

            var result = await msgBox.ShowWindowDialogAsync(this);
            // Any answer other than Yes, including dismissing the dialog, leaves files and
            // controls untouched.
            if (result != ButtonResult.Yes)
            {
                return;
            }

            bool success = false;
            using (LockManager.Instance.WriteLock())
            {
                success = TryFactoryResetAllSettings();
            }

            // The result dialog reports success or failure based only on the boolean returned by
            // the reset; no exception details are shown.
            var doneBox = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = "",
                ContentMessage = success ? "Settings were reset.\n\nPlease restart the application." : "Failed to reset settings.\n\nPlease try again or contact support.",
                ButtonDefinitions = ButtonEnum.Ok,
                Icon = Icon.None,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
            });
            await doneBox.ShowWindowDialogAsync(this);
        }

        /// <summary>
        /// Deletes the docking directory recursively and then settings.xml, skipping either one if
        /// it is missing, and finally refills the controls with defaults. Any exception, for
        /// example a file still in use, returns false; steps already completed stay done.
        /// AppContext values are not written here.
        /// </summary>
        private bool TryFactoryResetAllSettings()
        {
            try
            {
                string dockingSystemDirectory = ApplicationController.GetInstance().Context.Paths.DockingSystemDirectory;
                if (!string.IsNullOrWhiteSpace(dockingSystemDirectory))
                {
                    if (Directory.Exists(dockingSystemDirectory))
                    {
                        // The recursive flag removes the directory together with all files and
                        // subdirectories inside it.
                        Directory.Delete(dockingSystemDirectory, true);
                    }
                }

                // The settings file path is built from the configured ini directory plus the fixed
                // file name.
                string settingsIni = Path.Combine(ApplicationController.GetInstance().Context.Paths.IniDirectory, "settings.xml");
                if (!string.IsNullOrWhiteSpace(settingsIni))
                {
                    if (File.Exists(settingsIni))
                    {
                        File.Delete(settingsIni);
                    }
                }

                ResetGeneralSettings();
                ResetRenderingSettings();
                ResetShowSettings();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
