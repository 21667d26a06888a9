/*
 * Hosts the SPI LED settings editor around a LSSSPISettingsWindowModel. The constructor creates
 * that model before the base Init and InitializeComponent run. The export button writes the
 * model's settings as a block of #define lines to a header file and then closes the window.
 * Closing asks the user to confirm with Yes or Cancel, and the tooltip handlers only open their
 * matching popups. Window geometry saving and docking are switched off for this window.
 */
namespace LSS.GUI.Others;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;


using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

using NP.Ava.UniDock;

using Spectra;

using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

public partial class LSSSPISettingsWindow : LSSWindow
{
    public LSSSPISettingsWindow()
    {
        // Assigned before Init and InitializeComponent, so both run with this model already in
        // place.
        model = new LSSSPISettingsWindowModel();

        Init();
        InitializeComponent();
    }

    public override string DefaultTitle => "SPI LED Settings";

    public override bool AllowSavingWindowsGeometries => false;

    public override RootDockGroup? RootDockGroup => null;

    /// <summary>
    /// Gets the model / view model.
    /// </summary>
    public LSSSPISettingsWindowModel? LSSSPISettingsModel => this.model as LSSSPISettingsWindowModel;

    /// <inheritdoc/>
    protected override async Task<bool> OnClosing()
    {
        // Prompt user ...
        IMsBox<ButtonResult> msgBox = MessageBoxManager.GetMessageBoxStandard(
            new MessageBoxStandardParams()
            {
                ContentTitle = "Close SPI LED Settings",
                ContentMessage = "Closing the SPI LED Settings window will apply all settings and export them to the Arduino Code."
                    + Environment.NewLine + Environment.NewLine
                    + "Do you want to continue?",
                ButtonDefinitions = ButtonEnum.YesCancel,
                SystemDecorations = SystemDecorations.BorderOnly,
            });
        // Waits for the user's choice; any result other than Yes keeps the window open.
        ButtonResult result = await msgBox.ShowAsync();

        // ... and close the window or not.
        return result == ButtonResult.Yes;
    }

    /// <summary>
    /// Export runs first, so if writing the file throws, Close is not reached and the window stays
    /// open.
    /// </summary>
    private async void exportButton_OnClick(object? sender, RoutedEventArgs args)
    {
        this.ExportSPILEDCode();

        this.Close();
    }

    /// <summary>
    /// Writes the settings as the settings block of the player's Arduino code (one #define a
    /// setting, numbers as the window shows them stored) to the text file last exported to, or to
    /// LSSSPISettings.h in the user's documents the first time.
    /// </summary>
    private void ExportSPILEDCode()
    {
        SettingsObject? settings = LSSSPISettingsModel?.LSSSPISett;
        // With no model or no settings object, nothing is written and the remembered path is left
        // unchanged.
        if (settings == null)
            return;

        // A null or empty remembered path falls back to LSSSPISettings.h in the Documents folder,
        // as on the first export.
        string path = string.IsNullOrEmpty(settings.LastUsedExportPath)
            ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "LSSSPISettings.h")
            : settings.LastUsedExportPath;

        var code = new System.Text.StringBuilder();
        code.AppendLine("// SPI LED player settings exported by LED Strip Studio");
        // Enums are cast to their numeric value; for example, a Mode of 1 gives "#define LSS_MODE
        // 1 // 0 = SD card, 1 = pixel".
        code.AppendLine($"#define LSS_MODE {(int)settings.Mode} // 0 = SD card, 1 = pixel");
        // Writes the numeric value, then the enum's name as a trailing C comment for readability.
        code.AppendLine($"#define LSS_STRIP_TYPE {(int)settings.StripType} // {settings.StripType}");
        code.AppendLine($"#define LSS_DMX_ADDRESS {settings.DmxAddr}");
        code.AppendLine($"#define LSS_FILE_TO_PLAY {settings.FileToPlay}");
        code.AppendLine($"#define LSS_BRIGHTNESS {settings.Brightness}");
        code.AppendLine($"#define LSS_SPEED {settings.Speed}");
        code.AppendLine($"#define LSS_FORCE_LED_COUNT {settings.ForceLEDCount}");
        // Booleans become 1 or 0 so the Arduino code can test them in preprocessor conditionals.
        code.AppendLine($"#define LSS_REPEAT {(settings.Repeat ? 1 : 0)}");
        code.AppendLine($"#define LSS_PLAY_DMX_FILE {(settings.PlayDMXFile ? 1 : 0)}");
        code.AppendLine($"#define LSS_DMX_PIXELS {settings.DmxPixels}");
        code.AppendLine($"#define LSS_LEDS_PER_PIXEL {settings.LedsPerPixel}");
        code.AppendLine($"#define LSS_DMX_ANIMATION_SWITCH_DELAY {(settings.DMXAnimationSwitchDelay ? 1 : 0)}");
        code.AppendLine($"#define LSS_SWITCH_DELAY_DURATION {settings.SwitchDelayDuration}");
        code.AppendLine($"#define LSS_DMX_SYNCHRONIZATION {(settings.DMXSynchronization ? 1 : 0)}");
        code.AppendLine($"#define LSS_DMX_STEP_SIZE {settings.DMXStepSize}");
        code.AppendLine($"#define LSS_HOLD_AFTER_DMX_LOST {(settings.HoldAfterDmxLost ? 1 : 0)}");

        // Replaces any existing file at the path completely. The path is remembered only after the
        // write succeeds, so a failed write keeps the previous path.
        System.IO.File.WriteAllText(path, code.ToString());
        settings.LastUsedExportPath = path;
    }

    private void closeButton_OnClick(object? sender, RoutedEventArgs args)
    {
        this.Close();
    }

    /// <summary>
    /// Each tooltip handler only sets its own popup open; pressing again while it is open leaves it
    /// open.
    /// </summary>
    private void tooltip1_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        this.tooltip1Popup.IsOpen = true;
    }

    private void tooltip3_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        this.tooltip3Popup.IsOpen = true;
    }

    private void tooltip4_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        this.tooltip4Popup.IsOpen = true;
    }

    private void tooltip5_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        this.tooltip5Popup.IsOpen = true;
    }

    private void tooltip6_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        this.tooltip6Popup.IsOpen = true;
    }

    private void tooltip7_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        this.tooltip7Popup.IsOpen = true;
    }
}
