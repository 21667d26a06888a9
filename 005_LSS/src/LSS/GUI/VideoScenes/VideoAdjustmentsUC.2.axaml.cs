/*
 * Hosts the dock panel that edits one video element's color adjustments: contrast, hue,
 * saturation, brightness, R/G/B channel intensity, an RGBW color and color balance. The nested
 * Context_ object holds the ColorAdjustment being edited and the element reference looked up from
 * the workspace whenever it is assigned. It also derives layout values from the scroll content's
 * width, which the layout handler re-announces after each pass. Each control handler takes the
 * global write lock, clones the current adjustments, changes one field and submits an
 * ApplyAdjustmentsCommand through WindowContext, returning early when nothing would change.
 * VideoAdjustments must be assigned before any handler fires, because every handler dereferences
 * it with the null-forgiving operator.
 */
using Avalonia.Layout;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System;
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenbeRa;
using FenbeRa.Compatibility;
using FenbeRa.Workspace;
using FenbeRa.GUIUtils;
using LSS.GUI.Tools;

namespace LSS.GUI.VideoScenes
{

    public partial class VideoAdjustmentsUC : DockWidget
    {
        /// <summary>
        /// Forwards to Context, so assigning it also resolves the element reference and raises
        /// change notifications; the handlers below throw NullReferenceException if they run while
        /// it is null.
        /// </summary>
        public ColorAdjustment? VideoAdjustments
        {
            get => Context.VideoAdjustments;
            set => Context.VideoAdjustments = value;
        }

        #region Context

        /// <summary>
        /// Reactive state behind the panel: the edited adjustments, their workspace address and two
        /// width-driven layout values that bindings can observe.
        /// </summary>
        private class Context_ : ReactiveUI.ReactiveObject
        {
            private ColorAdjustment? videoAdjustments;
            private VideoAdjustmentsUC videoAdjustmentsUC;
            /// <summary>
            /// Stays Unset until VideoAdjustments is first assigned a value that differs from the
            /// current one.
            /// </summary>
            private VideoElementRef videoElemAddr = VideoElementRef.Unset;
            public Context_(VideoAdjustmentsUC videoAdjustmentsUC)
            {
                this.videoAdjustmentsUC = videoAdjustmentsUC;
            }

            public ColorAdjustment? VideoAdjustments
            {
                get => videoAdjustments;
                set
                {
                    // When == reports no change, the workspace lookup and both notifications are
                    // skipped.
                    if (videoAdjustments == value)
                        return;
                    videoAdjustments = value;
                    // The address is looked up again from the workspace on every assignment, so it
                    // always belongs to the current adjustments object.
                    videoElemAddr = ApplicationController.GetInstance().Context.Workspace.GetElemAddrByAggregate(videoAdjustments);
                    // Both fields are updated before either notification is raised, so a listener
                    // on either property reads a matching pair.
                    this.RaisePropertyChanged(nameof(VideoElemAddr));
                    this.RaisePropertyChanged(nameof(VideoAdjustments));
                }
            }

            public VideoElementRef VideoElemAddr => videoElemAddr;

            /// <summary>
            /// The 120 between the two minimums is the space a horizontal line reserves beside the
            /// control; ControlWidth subtracts it.
            /// </summary>
            private double controlMinWidth = 150;
            private double lineMinWidth = 270;

            /// <summary>
            /// Horizontal before the scroll content exists or while it is wider than 270, vertical
            /// otherwise. Example: width 300 gives Horizontal, while width 270 exactly gives
            /// Vertical because the comparison is strict.
            /// </summary>
            public Avalonia.Layout.Orientation Orientation
            {
                get
                {
                    if (videoAdjustmentsUC.scrollViewContent == null)
                        return Orientation.Horizontal;

                    if (lineMinWidth < videoAdjustmentsUC.scrollViewContent.Bounds.Width)
                        return Orientation.Horizontal;
                    else
                        return Orientation.Vertical;
                }
            }

            /// <summary>
            /// Width for each control, never below 150. Horizontal takes the content width minus
            /// 120, vertical takes the full width. Example: width 400 is horizontal, so 400 − 120 =
            /// 280; width 200 is vertical, so 200; width 100 is vertical, so max(150, 100) = 150.
            /// </summary>
            public double ControlWidth
            {
                get
                {
                    if (videoAdjustmentsUC.scrollViewContent == null)
                        return controlMinWidth;

                    if (Orientation == Orientation.Horizontal)
                        return Math.Max(controlMinWidth, videoAdjustmentsUC.scrollViewContent.Bounds.Width - (lineMinWidth - controlMinWidth));
                    else
                        return Math.Max(controlMinWidth, videoAdjustmentsUC.scrollViewContent.Bounds.Width);
                }
            }
        }

        #endregion

        /// <summary>
        /// Created in the constructor and never replaced, so the handlers and bindings all share
        /// one state object.
        /// </summary>
        private readonly Context_ Context;

        public VideoAdjustmentsUC()
        {
            // Assigned before InitializeComponent so Context is already non-null if anything
            // reached during component loading reads it.
            Context = new (this);

            InitializeComponent(true);
        }

        #region DockWidget

        /// <summary>
        /// Enables the help action for this panel, which OnHelp serves.
        /// </summary>
        public override bool IsHelpVisible => true;

        public override void OnHelp()
        {
            // Relative documentation path handed to GUIUtils.OpenUrl together with the owning
            // window.
            string url = "docs/videoscene/adjustments/index.html";
            GUIUtils.OpenUrl(url, ParentWindow);
        }

        /// <summary>
        /// Intentionally empty: the controls get their state through Context's notifications
        /// instead.
        /// </summary>
        public override void UpdateControls()
        {
        }

        #endregion

        #region Events

        /// <summary>
        /// The checkbox handlers share one shape: lock, clone, compare, set, submit. Comparing
        /// first skips a command when the model already holds the state, such as when the checkbox
        /// is being synced from the model.
        /// </summary>
        private void contrastCheckbox_Checked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            // The lock covers the read, the change and the command together; an early return
            // inside the using block still releases it through Dispose.
            using (LockManager.Instance.WriteLock())
            {
                // Edits go on the result of Clone() rather than the instance Context holds; the
                // command then carries the new state to the element at VideoElemAddr.
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.ApplyContrast)
                    return;

                videoAdj.ApplyContrast = true;

                // Checkbox toggles always pass true as the second argument, unlike the sliders,
                // which pass e.Finished.
                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// Mirror of the checked handler; it only submits when contrast is currently applied.
        /// </summary>
        private void contrastCheckbox_Unchecked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (!videoAdj.ApplyContrast)
                    return;

                videoAdj.ApplyContrast = false;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// The slider handlers pass e.Finished, so updates raised during a drag and the final one
        /// reach ExecuteCommand with different flags.
        /// </summary>
        private void contrastSlider_ValueChanged(object? sender, LSSColorizedSlider.EventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                // The comparison is an exact double comparison, so a repeated event carrying the
                // same value sends no command.
                if (videoAdj.Contrast == contrastSlider.Value)
                    return;

                videoAdj.Contrast = contrastSlider.Value;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    e.Finished);
            }
        }

        /// <summary>
        /// Opens a numeric editor bound to the contrast slider. A confirmed value reaches the model
        /// through the slider's ValueChanged handler, and the dialog returned by the helper is
        /// discarded here.
        /// </summary>
        private void contrastEditButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                this.ShowDialogForEditSliderValue("Contrast",
                    this.contrastSlider);
            }
        }

        /// <summary>
        /// Same shape as the contrast toggle, acting on ApplyHue.
        /// </summary>
        private void hueCheckbox_Checked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.ApplyHue)
                    return;

                videoAdj.ApplyHue = true;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// Submits only when hue is currently applied.
        /// </summary>
        private void hueCheckbox_Unchecked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (!videoAdj.ApplyHue)
                    return;

                videoAdj.ApplyHue = false;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// Copies hueSlider.Value into Hue, skipping an unchanged value, and forwards the drag
        /// state through e.Finished.
        /// </summary>
        private void hueSlider_ValueChanged(object? sender, LSSColorizedSlider.EventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.Hue == hueSlider.Value)
                    return;

                videoAdj.Hue = hueSlider.Value;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    e.Finished);
            }
        }

        /// <summary>
        /// Numeric editor for the hue slider.
        /// </summary>
        private void hueEditButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                this.ShowDialogForEditSliderValue("Hue",
                    this.hueSlider);
            }
        }

        /// <summary>
        /// Same shape as the contrast toggle, acting on ApplySaturation.
        /// </summary>
        private void saturationCheckbox_Checked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.ApplySaturation)
                    return;

                videoAdj.ApplySaturation = true;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// Submits only when saturation is currently applied.
        /// </summary>
        private void saturationCheckbox_Unchecked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (!videoAdj.ApplySaturation)
                    return;

                videoAdj.ApplySaturation = false;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// Copies saturationSlider.Value into Saturation and forwards e.Finished.
        /// </summary>
        private void saturationSlider_ValueChanged(object? sender, LSSColorizedSlider.EventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.Saturation == saturationSlider.Value)
                    return;

                videoAdj.Saturation = saturationSlider.Value;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    e.Finished);
            }
        }

        /// <summary>
        /// Numeric editor for the saturation slider.
        /// </summary>
        private void saturationEditButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                this.ShowDialogForEditSliderValue("Saturation",
                    this.saturationSlider);
            }
        }

        /// <summary>
        /// Same shape as the contrast toggle, acting on ApplyBrightness.
        /// </summary>
        private void brightnessCheckbox_Checked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.ApplyBrightness)
                    return;

                videoAdj.ApplyBrightness = true;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// Submits only when brightness is currently applied.
        /// </summary>
        private void brightnessCheckbox_Unchecked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (!videoAdj.ApplyBrightness)
                    return;

                videoAdj.ApplyBrightness = false;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// Copies brightnessSlider.Value into Brightness and forwards e.Finished.
        /// </summary>
        private void brightnessSlider_ValueChanged(object? sender, LSSColorizedSlider.EventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.Brightness == brightnessSlider.Value)
                    return;

                videoAdj.Brightness = brightnessSlider.Value;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    e.Finished);
            }
        }
        
        /// <summary>
        /// Numeric editor for the brightness slider.
        /// </summary>
        private void brightnessEditButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                this.ShowDialogForEditSliderValue("Brightness",
                    this.brightnessSlider);
            }
        }

        /// <summary>
        /// One ApplyColorChannel flag enables all three channel sliders at once; there is no flag
        /// per channel.
        /// </summary>
        private void colorChannelsIntensityCheckbox_Checked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.ApplyColorChannel)
                    return;

                videoAdj.ApplyColorChannel = true;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// Submits only when channel intensity is currently applied.
        /// </summary>
        private void colorChannelsIntensityCheckbox_Unchecked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (!videoAdj.ApplyColorChannel)
                    return;

                videoAdj.ApplyColorChannel = false;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// Writes the R slider's value into RChannel; the G and B handlers below follow the same
        /// pattern on their own fields.
        /// </summary>
        private void colorChannelsIntensitySliderRSlider_ValueChanged(object? sender, LSSColorizedSlider.EventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.RChannel == colorChannelsIntensityRSlider.Value)
                    return;

                videoAdj.RChannel = colorChannelsIntensityRSlider.Value;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    e.Finished);
            }
        }

        /// <summary>
        /// Numeric editor for the R channel slider.
        /// </summary>
        private void colorChanIntenREditButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                this.ShowDialogForEditSliderValue("Color channel R intensity",
                    this.colorChannelsIntensityRSlider);
            }
        }

        /// <summary>
        /// Writes colorChannelsIntensityGSlider.Value into GChannel and forwards e.Finished.
        /// </summary>
        private void colorChannelsIntensitySliderGSlider_ValueChanged(object? sender, LSSColorizedSlider.EventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.GChannel == colorChannelsIntensityGSlider.Value)
                    return;

                videoAdj.GChannel = colorChannelsIntensityGSlider.Value;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    e.Finished);
            }
        }

        /// <summary>
        /// Numeric editor for the G channel slider.
        /// </summary>
        private void colorChanIntenGEditButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                this.ShowDialogForEditSliderValue("Color channel G intensity",
                    this.colorChannelsIntensityGSlider);
            }
        }

        /// <summary>
        /// Writes colorChannelsIntensityBSlider.Value into BChannel and forwards e.Finished.
        /// </summary>
        private void colorChannelsIntensitySliderBSlider_ValueChanged(object? sender, LSSColorizedSlider.EventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.BChannel == colorChannelsIntensityBSlider.Value)
                    return;

                videoAdj.BChannel = colorChannelsIntensityBSlider.Value;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    e.Finished);
            }
        }

        /// <summary>
        /// Numeric editor for the B channel slider.
        /// </summary>
        private void colorChanIntenBEditButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                this.ShowDialogForEditSliderValue("Color channel B intensity",
                    this.colorChannelsIntensityBSlider);
            }
        }

        /// <summary>
        /// Same shape as the other toggles, acting on ApplyRGB.
        /// </summary>
        private void rgbwCheckbox_Checked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.ApplyRGB)
                    return;

                videoAdj.ApplyRGB = true;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// Submits only when the RGBW color is currently applied.
        /// </summary>
        private void rgbwCheckbox_Unchecked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (!videoAdj.ApplyRGB)
                    return;

                videoAdj.ApplyRGB = false;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// Runs on each picker change. It compares the picker's color with the model's ColorRGBW,
        /// writes the picker's value into RGB and passes false as the command flag.
        /// </summary>
        private void rgbwPickerButton_ColorChanged(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.ColorRGBW == rgbwColorPicker.ColorRGBW)
                    return;

                videoAdj.RGB = rgbwColorPicker.ColorRGBW;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    false);
            }
        }

        /// <summary>
        /// Discard path of the picker: it steps the window's command history back by one command.
        /// </summary>
        private void rgbwPickerButton_DiscardChanges(object? sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Undo runs first, while the command to revert is still the last one, and only
                // then is that command removed from the list.
                WindowContext.Undo();
                WindowContext.RemoveLastCommand();
            }
        }

        /// <summary>
        /// Same shape as the other toggles, acting on ApplyColorBalance.
        /// </summary>
        private void colorBalanceCheckbox_Checked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (videoAdj.ApplyColorBalance)
                    return;

                videoAdj.ApplyColorBalance = true;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }

        /// <summary>
        /// Submits only when color balance is currently applied.
        /// </summary>
        private void colorBalanceCheckbox_Unchecked(object? sender, RoutedEventArgs e)
        {
            ColorAdjustment? videoAdj;
            using (LockManager.Instance.WriteLock())
            {
                videoAdj = Context.VideoAdjustments!.Clone();

                if (!videoAdj.ApplyColorBalance)
                    return;

                videoAdj.ApplyColorBalance = false;

                WindowContext.ExecuteCommand(
                    new ApplyAdjustmentsCommand(Context.VideoElemAddr, videoAdj),
                    true);
            }
        }
        
        /// <summary>
        /// Opens the color balance editor for this element. The window returns its edit as a
        /// command through the Saved event rather than changing the model directly.
        /// </summary>
        private async void colorBalanceButton_OnClick(object? sender, RoutedEventArgs e)
        {
            // The cast throws InvalidCastException if AppContext.VideoColorBalances holds any
            // other type.
            ColorBalanceSet colorBalane = (ColorBalanceSet)AppContext.VideoColorBalances;

            // The element address is looked up again from the workspace here instead of being read
            // from Context.VideoElemAddr.
            ColorBalanceWindow colorBalancesWindow = new (colorBalane,
                AppContext.Workspace.GetElemAddrByAggregate(Context.VideoAdjustments));

            // Subscribed before the dialog opens, so a save made at any point while it is open
            // reaches colorBalancesWindow_Saved.
            colorBalancesWindow.Saved += this.colorBalancesWindow_Saved;

            // The dialog is parented to PrevLastOpenedWindow, and only afterwards centered on this
            // panel.
            colorBalancesWindow.OpenDialog(ApplicationController.GetInstance().Context.PrevLastOpenedWindow);
            this.CenterDialogInParent(colorBalancesWindow);
        }

        /// <summary>
        /// Runs the command built by the color balance window under the write lock, flagged true
        /// like the checkbox toggles.
        /// </summary>
        private void colorBalancesWindow_Saved(IEditCommand cmd)
        {
            using (LockManager.Instance.WriteLock())
            {
                WindowContext.ExecuteCommand(cmd, true);
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Opens an EditNumberDialog tied to the given slider, owned by the last opened window, and
        /// returns the dialog to the caller.
        /// </summary>
        private EditNumberDialog ShowDialogForEditSliderValue(string title,
            LSSColorizedSlider slider)
        {
            var wnd = AppContext.LastOpenedWindow;
            // The dialog receives the slider itself, so the value it edits is the slider's value,
            // not the model's.
            var editDialog = new EditNumberDialog(title, slider, true);
            editDialog.ShowDialogCentered(wnd);
            return editDialog;
        }

        #endregion

        /// <summary>
        /// Orientation and ControlWidth are computed getters with no setter to raise notifications,
        /// so this re-announces them after every layout pass so that bindings read the new width.
        /// </summary>
        private void scrollViewContent_LayoutUpdated(object? sender, EventArgs e)
        {
            Context.RaisePropertyChanged(nameof(Context.Orientation));
            Context.RaisePropertyChanged(nameof(Context.ControlWidth));
        }
    }
}
