/*
 * Panel that edits one video element's color adjustments: contrast, hue, saturation, brightness,
 * per-channel R/G/B intensity, an RGBW color and color balance. Each control handler takes the
 * global write lock, clones the ColorAdjustments held by the nested Context_, changes one field on
 * the clone and passes the clone to WindowContext.ExecuteCommand inside a VideoAdjustmentsAction
 * addressed by Context.VideoElemAddr. The handlers never write to the held object itself. If the
 * clone already holds the incoming value, the handler issues no command. Context_ also derives
 * layout values from the scroll content's width, and these are re-announced on every layout pass.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using LSS.GUI.Tools;
using FenbeRa.GUIUtils;
using ReactiveUI;
using System.Drawing;
using Color = System.Drawing.Color;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.MarkupExtensions;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;

#pragma warning disable CS0168
#pragma warning disable CS0219

#nullable enable
namespace LSS.GUI.VideoScenes;

public partial class VideoAdjustmentsUC : DockWidget
{
    /// <summary>
    /// The context is created before InitializeComponent, so it exists while the XAML loads. Its
    /// Orientation and ControlWidth getters handle scrollViewContent still being null during that
    /// time.
    /// </summary>
    public VideoAdjustmentsUC()
    {
        context = new Context_(this);
        InitializeComponent();
    }

    public override bool IsHelpVisible => true;

    /// <summary>
    /// Forwards to Context. Setting it there also recomputes the element address that every command
    /// is sent to.
    /// </summary>
    public ColorAdjustments VideoAdjustments
    {
        get => Context.VideoAdjustments;
        set => Context.VideoAdjustments = value;
    }

    /// <summary>
    /// The path is relative, and ParentWindow is asserted non-null when the help page is opened.
    /// </summary>
    public override void OnHelp()
    {
        const string url = "docs/videoscene/adjustments/index.html";
        GUIUtils.OpenUrl(url, ParentWindow!);
    }

    public override void UpdateControls()
    {
    }

    #region Contrast
    /// <summary>
    /// Enables contrast through a command rather than by changing the held adjustments in place.
    /// </summary>
    private void contrastCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        // The lock is held until the method returns, so it covers the clone, the comparison and
        // ExecuteCommand as one step.
        using var _ = LockManager.Instance.WriteLock();

        // Working on a clone leaves the held adjustments untouched; the command receives the
        // complete new state.
        var _adjustments = Context.VideoAdjustments.Clone();

        // An event that reports a state the adjustments already have, for example Checked while
        // ApplyContrast is already true, produces no command.
        if (_adjustments.ApplyContrast)
            return;

        _adjustments.ApplyContrast = true;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments));
    }

    private void contrastCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (!_adjustments.ApplyContrast)
            return;

        _adjustments.ApplyContrast = false;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments));
    }

    /// <summary>
    /// Unlike the checkbox handlers, this passes e.Finished as a second argument to ExecuteCommand,
    /// so it forwards whether the slider reports the change as complete.
    /// </summary>
    private void contrastSlider_ValueChanged(object? sender,
        LSSColorizedSlider.EventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        // Equal values are skipped. If Contrast is already 0.5 and the slider reports 0.5, nothing
        // is executed.
        if (_adjustments.Contrast == contrastSlider.Value)
            return;

        _adjustments.Contrast = contrastSlider.Value;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments), e.Finished);
    }

    /// <summary>
    /// The dialog is given the slider itself rather than a number, and it opens while this handler
    /// still holds the write lock.
    /// </summary>
    private void contrastEditButton_OnClick(object? sender,
        RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        ShowDialogForEditSliderValue("Contrast", contrastSlider);
    }
    #endregion

    #region Hue
    /// <summary>
    /// Same toggle pattern as contrast, applied to ApplyHue.
    /// </summary>
    private void hueCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.ApplyHue)
            return;

        _adjustments.ApplyHue = true;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
           _adjustments));
    }

    private void hueCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (!_adjustments.ApplyHue)
            return;

        _adjustments.ApplyHue = false;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
           _adjustments));
    }

    /// <summary>
    /// Same slider pattern as contrast. Only Hue on the clone changes before the command is issued.
    /// </summary>
    private void hueSlider_ValueChanged(object? sender, LSSColorizedSlider.EventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.Hue == hueSlider.Value)
            return;

        _adjustments.Hue = hueSlider.Value;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
           _adjustments), e.Finished);
    }

    private void hueEditButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        ShowDialogForEditSliderValue("Hue", hueSlider);
    }
    #endregion

    #region Saturation
    /// <summary>
    /// Same toggle pattern, applied to ApplySaturation.
    /// </summary>
    private void saturationCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.ApplySaturation)
            return;

        _adjustments.ApplySaturation = true;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments));
    }

    private void saturationCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (!_adjustments.ApplySaturation)
            return;

        _adjustments.ApplySaturation = false;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments));
    }

    /// <summary>
    /// Copies the saturation slider into the clone, forwarding e.Finished like the other sliders.
    /// </summary>
    private void saturationSlider_ValueChanged(object? sender,
        LSSColorizedSlider.EventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.Saturation == saturationSlider.Value)
            return;

        _adjustments.Saturation = saturationSlider.Value;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments), e.Finished);
    }

    private void saturationEditButton_OnClick(object? sender,
        RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        ShowDialogForEditSliderValue("Saturation", saturationSlider);
    }
    #endregion

    #region Brightness
    /// <summary>
    /// Same toggle pattern, applied to ApplyBrightness.
    /// </summary>
    private void brightnessCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.ApplyBrightness)
            return;

        _adjustments.ApplyBrightness = true;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments));
    }

    private void brightnessCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (!_adjustments.ApplyBrightness)
            return;

        _adjustments.ApplyBrightness = false;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments));
    }

    /// <summary>
    /// Copies the brightness slider into the clone, forwarding e.Finished like the other sliders.
    /// </summary>
    private void brightnessSlider_ValueChanged(object? sender,
        LSSColorizedSlider.EventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.Brightness == brightnessSlider.Value)
            return;

        _adjustments.Brightness = brightnessSlider.Value;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments), e.Finished);
    }

    private void brightnessEditButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        ShowDialogForEditSliderValue("Brightness", brightnessSlider);
    }
    #endregion

    #region ColorChannelsIntensity

    /// <summary>
    /// A single flag, ApplyColorChannel, governs all three channel sliders. This checkbox has no
    /// per-channel variant.
    /// </summary>
    private void colorChannelsIntensityCheckbox_Checked(object? sender,
        RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.ApplyColorChannel)
            return;

        _adjustments.ApplyColorChannel = true;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments));
    }

    private void colorChannelsIntensityCheckbox_Unchecked(object? sender,
        RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (!_adjustments.ApplyColorChannel)
            return;

        _adjustments.ApplyColorChannel = false;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments));
    }

    #region R
    /// <summary>
    /// Changes only RChannel on the clone. G and B keep whatever values the held adjustments
    /// already had.
    /// </summary>
    private void colorChannelsIntensitySliderRSlider_ValueChanged(object? sender,
        LSSColorizedSlider.EventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.RChannel == colorChannelsIntensityRSlider.Value)
            return;

        _adjustments.RChannel = colorChannelsIntensityRSlider.Value;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments), e.Finished);
    }

    /// <summary>
    /// Opens the numeric editor for the R channel slider.
    /// </summary>
    private void colorChanIntenREditButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        ShowDialogForEditSliderValue("Color channel R intensity",
            colorChannelsIntensityRSlider);
    }
    #endregion

    #region G
    /// <summary>
    /// Same as the R handler, but for GChannel.
    /// </summary>
    private void colorChannelsIntensitySliderGSlider_ValueChanged(object? sender,
        LSSColorizedSlider.EventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.GChannel == colorChannelsIntensityGSlider.Value)
            return;

        _adjustments.GChannel = colorChannelsIntensityGSlider.Value;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments), e.Finished);
    }

    private void colorChanIntenGEditButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        ShowDialogForEditSliderValue("Color channel G intensity",
            colorChannelsIntensityGSlider);
    }
    #endregion

    #region B
    /// <summary>
    /// Same as the R handler, but for BChannel.
    /// </summary>
    private void colorChannelsIntensitySliderBSlider_ValueChanged(object? sender,
        LSSColorizedSlider.EventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.BChannel == colorChannelsIntensityBSlider.Value)
            return;

        _adjustments.BChannel = colorChannelsIntensityBSlider.Value;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments), e.Finished);
    }

    private void colorChanIntenBEditButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        ShowDialogForEditSliderValue("Color channel B intensity",
            colorChannelsIntensityBSlider);
    }
    #endregion
    #endregion

    #region RGBW
    /// <summary>
    /// Toggles ApplyRGB, which is the flag behind the RGBW picker section.
    /// </summary>
    private void rgbwCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.ApplyRGB)
            return;

        _adjustments.ApplyRGB = true;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments));
    }

    private void rgbwCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (!_adjustments.ApplyRGB)
            return;

        _adjustments.ApplyRGB = false;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments));
    }

    /// <summary>
    /// Unlike the sliders, this always passes false as the second argument to ExecuteCommand,
    /// whatever the picker reports.
    /// </summary>
    private void rgbwPickerButton_ColorChanged(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.ColorRGBW == rgbwColorPicker.ColorRGBW)
            return;

        _adjustments.RGB = rgbwColorPicker.ColorRGBW;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments), false);
    }

    /// <summary>
    /// Calls Undo first and then RemoveLastCommand, both inside one write lock. The most recent
    /// command is reverted before it is taken out of the history.
    /// </summary>
    private void rgbwPickerButton_DiscardChanges(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        WindowContext.Undo();
        WindowContext.RemoveLastCommand();
    }
    #endregion

    #region ColorBalance
    /// <summary>
    /// Same toggle pattern, applied to ApplyColorBalance.
    /// </summary>
    private void colorBalanceCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (_adjustments.ApplyColorBalance)
            return;

        _adjustments.ApplyColorBalance = true;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments));
    }

    private void colorBalanceCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        var _adjustments = Context.VideoAdjustments.Clone();

        if (!_adjustments.ApplyColorBalance)
            return;

        _adjustments.ApplyColorBalance = false;

        WindowContext.ExecuteCommand(new VideoAdjustmentsAction(Context.VideoElemAddr,
            _adjustments));
    }
    #endregion

    /// <summary>
    /// Takes no lock here. The window receives the shared color balance collection and the element
    /// address looked up from the workspace. Any command it produces comes back through Saved.
    /// </summary>
    private async void colorBalanceButton_OnClick(object? sender, RoutedEventArgs e)
    {
        var _colorBalances = AppContext.VideoColorBalances;

        var _window = new ColorBalanceWindow(_colorBalances, 
            AppContext.Workspace.GetElemAddr(Context.VideoAdjustments));

        _window.Saved += colorBalancesWindow_Saved;

        // The dialog is opened on the previously opened window and only centered afterwards, once
        // it has a size to center.
        _window.OpenDialog(ApplicationHost.GetInstance().Context.PrevLastOpenedWindow, true);

        CenterDialogInParent(_window);
    }

    /// <summary>
    /// Runs the command built by the color balance window under the same write lock that the other
    /// handlers use.
    /// </summary>
    private void colorBalancesWindow_Saved(CommandBase2 cmd)
    {
        using var _ = LockManager.Instance.WriteLock();

        WindowContext.ExecuteCommand(cmd);
    }

    /// <summary>
    /// The dialog is parented to the last opened window. Every caller in this class ignores the
    /// returned dialog.
    /// </summary>
    private EditNumberDialog ShowDialogForEditSliderValue(string title,
        LSSColorizedSlider slider)
    {
        var _parent = AppContext.LastOpenedWindow;
        var _dlg = new EditNumberDialog(title, slider, true);

        _dlg.ShowDialogCentered(_parent);

        return _dlg;
    }

    /// <summary>
    /// Orientation and ControlWidth have no backing fields and are computed from
    /// scrollViewContent.Bounds. Raising change notifications on every layout pass makes bindings
    /// re-read them after each resize.
    /// </summary>
    private void scrollViewContent_LayoutUpdated(object? sender, EventArgs e)
    {
        Context.RaisePropertyChanged("Orientation");
        Context.RaisePropertyChanged("ControlWidth");
    }

    /// <summary>
    /// Holds the adjustments being edited and the element address that matches them, and derives
    /// the layout values used by this panel's bindings.
    /// </summary>
    class Context_ : ReactiveObject
    {
        #region Construction

        public Context_(VideoAdjustmentsUC videoAdjustmentsUC)
        {
            this.videoAdjustmentsUC = videoAdjustmentsUC;   
        }

        #endregion

        #region Public Properties

        public ColorAdjustments VideoAdjustments
        {
            get => videoAdjustments;
            set
            {
                // Setting the value the property already holds does nothing: no address lookup and
                // no notifications.
                if (videoAdjustments == value)
                    return;

                // Both the object and its address are updated before either notification fires, so
                // a listener reacting to either one sees a matching pair.
                videoAdjustments = value;

                videoElemAddr = ApplicationHost.GetInstance().Context.Workspace
                    .GetElemAddr(videoAdjustments);

                this.RaisePropertyChanged(nameof(VideoElemAddr));
                this.RaisePropertyChanged(nameof(VideoAdjustments));
            }
        }

        public ElementAddress VideoElemAddr => videoElemAddr;

        /// <summary>
        /// Content wider than lineMinWidth lays out horizontally. A width of 300 gives Horizontal,
        /// while exactly 270 gives Vertical because the comparison is strict.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                if (videoAdjustmentsUC.scrollViewContent == null)
                    return Orientation.Horizontal;

                return lineMinWidth < videoAdjustmentsUC.scrollViewContent.Bounds.Width
                    ? Orientation.Horizontal : Orientation.Vertical;
            }
        }

        /// <summary>
        /// In horizontal layout the control gets the content width minus the 120 difference between
        /// the two minimums, and never less than 150. A width of 300 gives 180, and 260 would give
        /// 150. In vertical layout it takes the full width with the same floor: 200 gives 200, 100
        /// gives 150.
        /// </summary>
        public double ControlWidth
        {
            get
            {
                if (videoAdjustmentsUC.scrollViewContent == null)
                    return controlMinWidth;

                return Orientation == Orientation.Horizontal ?
                    Math.Max(controlMinWidth, videoAdjustmentsUC.scrollViewContent.Bounds.Width - (lineMinWidth - controlMinWidth)) :
                    Math.Max(controlMinWidth, videoAdjustmentsUC.scrollViewContent.Bounds.Width);
            }
        }
        #endregion

        #region Private Fields/Types
        private ColorAdjustments videoAdjustments;
        private VideoAdjustmentsUC videoAdjustmentsUC;
        /// <summary>
        /// Stays Unset until VideoAdjustments is first assigned, so commands built before that
        /// point carry the Unset address.
        /// </summary>
        private ElementAddress videoElemAddr = ElementAddress.Unset;
        /// <summary>
        /// Lower bound for ControlWidth in both orientations. It is also returned before
        /// scrollViewContent exists.
        /// </summary>
        private double controlMinWidth = 150;
        /// <summary>
        /// The width threshold that separates horizontal from vertical layout. Its excess over
        /// controlMinWidth is subtracted in the horizontal width formula.
        /// </summary>
        private double lineMinWidth = 270;
        #endregion
    }

    /// <summary>
    /// Created once in the constructor. All handlers reach it through the Context property.
    /// </summary>
    private readonly Context_ context;

    private Context_ Context => context;
}
