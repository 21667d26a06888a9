/*
 * Backs a settings dialog that copies edits from its controls into the shared AppContext when OK
 * is pressed, and discards them on Cancel. Reset buttons refill groups of controls from
 * MainViewModel and platform defaults without touching AppContext. The OK handler writes every
 * value while holding the LockManager write lock, then pushes side effects to show previews, the
 * rendering machine and music players. Only after the lock is released does it save settings,
 * restart the MCP server if it is enabled, and close. Factory reset deletes the docking directory
 * and settings.xml, then refills the controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using LSS.GUI.Timelines;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.GUIUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using Spectra;

namespace LSS.GUI.Others;

public partial class SoftwareSettingsWindow : LSSWindow
{
    public SoftwareSettingsWindow()
    {
        // Init runs before InitializeComponent, so the named controls used below exist only after
        // the second call.
        Init();
        InitializeComponent();

        // When MCP is off at startup, the whole MCP tab is removed, but its controls stay in
        // memory and OK still reads them.
        if (!AppContext.McpEnabled)
        {
            settingsTabControl.Items.Remove(mcpTabItem);
        }

        // Index 1 means LAN and index 0 means Localhost, the same mapping that okButton_OnClick
        // uses in reverse.
        mcpBindModeCombo.SelectedIndex = AppContext.McpBindMode == McpBindMode2.LAN ? 1 : 0;
        // Fills the listening text and the security warning before the window is first shown.
        UpdateMcpBindUi();
    }

    public override bool AllowSavingWindowsGeometries => false;
    
    public override NP.Ava.UniDock.RootDockGroup? RootDockGroup => null;
    
    protected override async Task<bool> OnClosing()
    {
        return true;
    }

    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            GUIUtils.OpenUrl("docs/misc/softwaresettings/index.html", this);
        }
    }

    /// <summary>
    /// Each reset handler takes the write lock and only refills controls; nothing reaches
    /// AppContext until OK is pressed.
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

    /// <summary>
    /// Each checkbox takes its value from the MainViewModel property on the same line.
    /// </summary>
    private void ResetGeneralSettings()
    {
        showTopBarsCheckbox.IsChecked = MainViewModel.ShowStatusBar;
        showsGridCheckbox.IsChecked = MainViewModel.ShowHints;
        prioritizeTopLayersCheckbox.IsChecked = MainViewModel.EnableAnimations;
        editModeCheckbox.IsChecked = MainViewModel.AllowGridSnap;
    }
    
    private void ResetRenderingSettings()
    {
        outputFPSNumberUpDown.Value = MainViewModel.DefaultFrameRate;
        videoPreviewSizeNumberUpDown.Value = MainViewModel.DefaultTimelineLength;
        videoPreviewFPSNumberUpDown.Value = MainViewModel.DefaultPreviewRate;
    }
    
    private void ResetShowSettings()
    {
        displayScenePreviewInShowCheckbox.IsChecked = MainViewModel.ShowRulers;
        effectForegroundColorColorButton.ColorRGBW = MainViewModel.DefaultAccentColor;
        effectBackgroundColorColorButton.ColorRGBW = MainViewModel.DefaultDarkColor;
        selectedEffectColorButton.ColorRGBW = MainViewModel.DefaultHighlightColor;
        waveColorButton.ColorRGBW = MainViewModel.DefaultSelectionColor;
        isEnabledMusicPreviewCheckbox.IsChecked = MainViewModel.ShowGuides;
        // On any platform other than Windows or macOS the latency control keeps its current value.
        if (OperatingSystem.IsWindows())
        {
            musicPlaybackLatencyMsNumberUpDown.Value = WavePlayerWindows.DefaultLatencyMs;
        }
        else if (OperatingSystem.IsMacOS())
        {
            musicPlaybackLatencyMsNumberUpDown.Value = WavePlayerMacOS.DefaultLatencyMs;
        }
    }

    private void resetMCPButton_OnClick(object? sender, RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            ResetMcpSettings();
        }
    }

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, and the new key clears the LAN warning
    /// through UpdateMcpBindUi.
    /// </summary>
    private void mcpGenerateKeyButton_OnClick(object? sender, RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            mcpTokenBox.Text = Guid.NewGuid().ToString("N");
            UpdateMcpBindUi();
        }
    }

    private void mcpBindModeCombo_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        UpdateMcpBindUi();
    }

    /// <summary>
    /// Rebuilds the listening address and the warning from the current combo, port and key values,
    /// so it runs after any of them changes.
    /// </summary>
    private void UpdateMcpBindUi()
    {
        string host = mcpBindModeCombo.SelectedIndex == 1
            ? MainViewModel.GetLocalIpAddress()
            : "127.0.0.1";
        // The port control must hold a value, because the ! operator followed by .Value throws
        // when it is empty, and the cast drops any fraction.
        var port = (int)mcpPortNumberUpDown.Value!.Value;
        mcpListeningText.Text = $"Listening on: {host}:{port}";

        var hasToken = !string.IsNullOrEmpty(mcpTokenBox.Text);
        // The warning appears only in LAN mode with an empty key; localhost mode never shows it.
        if (mcpBindModeCombo.SelectedIndex == 1 && !hasToken)
        {
            mcpSecurityWarning.Text =
                "No API key set — any computer on this network can control this app. Set a key to protect it.";
        }
        else
        {
            mcpSecurityWarning.Text = "";
        }
    }

    /// <summary>
    /// Restores the MCP controls to their default values, including port 47650, then refreshes the
    /// derived text.
    /// </summary>
    private void ResetMcpSettings()
    {
        mcpEnabledCheck.IsChecked = false;
        mcpPortNumberUpDown.Value = 47650;
        mcpBindModeCombo.SelectedIndex = 0;
        mcpTokenBox.Text = "";
        mcpReadOnlyCheck.IsChecked = true;
        mcpControlCheck.IsChecked = true;
        mcpExitCheck.IsChecked = false;
        UpdateMcpBindUi();
    }
    
    /// <summary>
    /// Reads every control first, then writes AppContext, so the comparison with the old latency
    /// sees the value from before this change.
    /// </summary>
    private void okButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            // Each numeric value is cast to int, which cuts off any fraction toward zero, and an
            // empty control throws here while the lock is held.
            int outputFPS = (int) outputFPSNumberUpDown.Value!.Value;
            int previewSize = (int) videoPreviewSizeNumberUpDown.Value!.Value;
            int videoPreviewFPS = (int) videoPreviewFPSNumberUpDown.Value!.Value;
            bool displayScenePreviewInShow = displayScenePreviewInShowCheckbox.IsChecked!.Value;
            ColorRGBW effectForegroundColor = effectForegroundColorColorButton.ColorRGBW;
            ColorRGBW effectBackgroundColor = effectBackgroundColorColorButton.ColorRGBW;
            ColorRGBW selectedEffectForegroundColor = selectedEffectColorButton.ColorRGBW;
            ColorRGBW waveColor = waveColorButton.ColorRGBW;
            bool isEnabledMusicPreview = isEnabledMusicPreviewCheckbox.IsChecked!.Value;
            var musicPlaybackLatencyMs = (int) musicPlaybackLatencyMsNumberUpDown.Value!.Value;
            bool prioritizeTopLayers = prioritizeTopLayersCheckbox.IsChecked!.Value;
            bool showTopBars = showTopBarsCheckbox.IsChecked!.Value;
            bool showsGrid = showsGridCheckbox.IsChecked!.Value;
            bool editMode = editModeCheckbox.IsChecked!.Value;
            // This must be computed before the assignment to MusicPlaybackLatencyMs below, or it
            // would always be false.
            var musicLatencyChanged = AppContext.MusicPlaybackLatencyMs != musicPlaybackLatencyMs;

            AppContext.OutputFPS = outputFPS;
            AppContext.VideoPreviewSize = previewSize;
            AppContext.VideoPreviewFPS = videoPreviewFPS;
            AppContext.DisplayScenePreviewInShow = displayScenePreviewInShow;
            AppContext.EffectForegroundColor = effectForegroundColor;
            AppContext.EffectBackgroundColor = effectBackgroundColor;
            AppContext.SelectedEffectColor = selectedEffectForegroundColor;
            AppContext.WaveColor = waveColor;
            AppContext.PrioritizeTopLayers = prioritizeTopLayers;
            AppContext.IsEnabledMusicPreview = isEnabledMusicPreview;
            AppContext.MusicPlaybackLatencyMs = musicPlaybackLatencyMs;
            AppContext.IsMainTopBarsVisible = showTopBars;
            AppContext.ShowsGrid = showsGrid;
            AppContext.EditMode = editMode;

            var mcpEnabled = mcpEnabledCheck.IsChecked!.Value;
            var mcpPort = (int) mcpPortNumberUpDown.Value!.Value;
            // Any index other than 1 counts as Localhost.
            var mcpBindMode = mcpBindModeCombo.SelectedIndex == 1
                ? McpBindMode2.LAN
                : McpBindMode2.Localhost;
            // A null key is stored as an empty string.
            var mcpToken = mcpTokenBox.Text ?? "";
            var mcpReadOnly = mcpReadOnlyCheck.IsChecked!.Value;
            var mcpControl = mcpControlCheck.IsChecked!.Value;
            var mcpExit = mcpExitCheck.IsChecked!.Value;

            AppContext.McpEnabled = mcpEnabled;
            AppContext.McpPort = mcpPort;
            AppContext.McpBindMode = mcpBindMode;
            AppContext.McpToken = mcpToken;
            AppContext.McpAllowReadOnly = mcpReadOnly;
            AppContext.McpAllowControl = mcpControl;
            AppContext.McpAllowApplicationExit = mcpExit;

            // Previews are rebuilt only when the grid option is on; any existing image is cleared
            // before RenderPreview(true) runs for each show.
            if (showsGrid)
            {
                foreach (ScenePreview show in AppContext.WEShows.Shows)
                {
                    if (show.PreviewImage is not null)
                    {
                        show.ClearPreviewImage();
                    }

                    show.RenderPreview(true);
                }
            }

            var context = ApplicationHost.GetInstance().Context;

            RenderingMachine rm = context.RenderingMachine;
            // Edits a clone and assigns it back, so the rendering machine receives a whole new
            // state object instead of in-place changes to DefaultRC.
            var settings = rm.DefaultRC.CloneState();

            // The preview size is written to both source fields, and the preview FPS is written to
            // zoomLevel.
            settings.sourceIndex = previewSize;
            settings.sourceSubIndex = previewSize;
            settings.zoomLevel = videoPreviewFPS;

            rm.DefaultRC = settings;

            // Only MusicPlayer instances among the timeline players get the new latency, and only
            // when it actually changed.
            if (musicLatencyChanged)
            {
                foreach (var player in AppContext.TimelinePlayers.Values)
                {
                    if (player is MusicPlayer mp)
                    {
                        mp.PlaybackLatencyMs = musicPlaybackLatencyMs;
                    }
                }
            }
        }

        // Saving and the MCP restart run after the write lock has been released.
        ApplicationHost.GetInstance().ExecuteCommand(new SaveSettingsAction(), ActionKind.None, true, false);

        // Reads the value just stored, so turning MCP off skips the restart and turning it on, or
        // changing its settings, restarts it.
        if (AppContext.McpEnabled)
        {
            McpServer.Instance().Restart();
        }

        Close();
    }

    /// <summary>
    /// Closes without writing anything, so all edits made in the controls are lost.
    /// </summary>
    private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
    {
        Close();
    }

    /// <summary>
    /// Async void event handler; nothing happens unless the user presses Yes in the confirmation
    /// dialog.
    /// </summary>
    private async void factoryResetButton_OnClick(object? sender, RoutedEventArgs args)
    {
        var box = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
        {
            ButtonDefinitions = ButtonEnum.YesNo,
            ContentTitle = "Factory Reset Settings",
            ContentMessage = ("Are you sure you want to reset all application settings to factory defaults? " +
                              "This will delete all custom color palettes and settings you have created and restart the application UI. " +
                              "This action cannot be undone."),
            Icon = MsBox.Avalonia.Enums.Icon.Warning,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        });

        var result = await box.ShowWindowDialogAsync(this);
        
        if (result != ButtonResult.Yes)
            return;

        // After a successful reset the window stays open and AppContext keeps its values; only the
        // files and the controls have changed.
        bool success = TryFactoryResetAllSettings();

        if (!success)
        {
            await MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ButtonDefinitions = ButtonEnum.Ok,
                ContentTitle = "Error",
                ContentMessage = "Failed to delete settings files. Please ensure the program has permission to write configurations.",
                Icon = MsBox.Avalonia.Enums.Icon.Error,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }).ShowWindowDialogAsync(this);
        }
    }

    /// <summary>
    /// Returns false when any step throws, including a failure partway through the deletes, so
    /// earlier deletions are not undone.
    /// </summary>
    private bool TryFactoryResetAllSettings()
    {
        try
        {
            // Delete the entire docking system directory
            string dockingSystemDir = ApplicationHost.GetInstance().Context.Paths.DockingSystemDirectory;
            // An empty or missing directory is skipped, and the recursive delete removes
            // everything beneath it.
            if (!string.IsNullOrWhiteSpace(dockingSystemDir) && Directory.Exists(dockingSystemDir))
            {
                Directory.Delete(dockingSystemDir, true);
            }

            // Delete the main application settings file (settings.xml)
            string settingsFile = Path.Combine(ApplicationHost.GetInstance().Context.Paths.IniDirectory, "settings.xml");
            // Path.Combine always adds the file name, so the blank check passes, and the
            // File.Exists check decides whether to delete.
            if (!string.IsNullOrWhiteSpace(settingsFile) && File.Exists(settingsFile))
            {
                File.Delete(settingsFile);
            }

            // Reset the UI view elements back to factory standard default values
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
