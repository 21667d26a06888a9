/*
 * Editing panel for the settings of the selected LED strips: name, glow size, preview density,
 * maximum brightness and LED count. Every handler takes the LockManager write lock, returns while
 * ApplicationController reports a command is processing, checks for a selection, and compares the
 * incoming value with the strip's current one. Only when all of these pass does it send a command
 * through WindowContext.ExecuteCommand, always with false as the second argument. A value equal to
 * the stored one therefore never produces a command.
 */
using Avalonia.Controls;
using FenbeRa;
using FenbeRa.GUIUtils;
using Avalonia.Collections;
using FenbeRa.SystemUtils;
using Avalonia.Controls.Shapes;
using System.Runtime.CompilerServices;
using Avalonia.Markup.Xaml;
using Avalonia;
using System.Reactive;
using System;
using Avalonia.Controls.Primitives;
using System.Reactive.Disposables;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.LogicalTree;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Spectra;
using Avalonia.Media;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using SkiaSharp;

namespace LSS.GUI.Mapping
{
    public partial class LEDStripsSettingsUC : DockWidget
    {
        public LEDStripsSettingsUC()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Shows the help button; OnHelp opens a relative path into the mapping documentation,
        /// passing the parent window to GUIUtils.OpenUrl.
        /// </summary>
        public override bool IsHelpVisible => true;

        public override void OnHelp()
        {
            var url = "docs/mapping/drawing/index.html#led-strip-settings";
            GUIUtils.OpenUrl(url, this.ParentWindow);
        }

        private void nameTextBox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            // This handler receives every Avalonia property change on the text box, so anything
            // other than Text is ignored.
            if (e.Property.Name != "Text")
                return;

            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                {
                    return;
                }

                // Renaming needs exactly one selected strip; with none or several selected, typed
                // text sends no command.
                if (AppContext.SelStripIndexes.Count != 1)
                {
                    return;
                }

                // Text that already matches the strip's name is ignored, so no rename command is
                // sent.
                if (AppContext.SelectedStrip.Name == nameTextBox.Text)
                {
                    return;
                }

                WindowContext.ExecuteCommand(
                    new RenameStripCommand(
                        AppContext.SelStripIndexes[0],
                        nameTextBox.Text),
                    false);
            }
        }

        private void glowSizeNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                {
                    return;
                }

                if (AppContext.SelStripIndexes.Count == 0)
                {
                    return;
                }

                // Only SelectedStrip's value is compared, but the command receives the whole
                // SelStripIndexes list.
                var currentGlowSize = AppContext.SelectedStrip.GlowSize;
                // NewValue is null when the box holds no number. The decimal is cast to float for
                // both the comparison and the command, so 2.5 entered against a stored 2.5 sends
                // nothing.
                decimal? newValue = e.NewValue;
                if (newValue == null || currentGlowSize == (float)newValue.Value)
                {
                    return;
                }

                WindowContext.ExecuteCommand(
                    new GlowSizeAction(
                        AppContext.SelStripIndexes,
                        (float)newValue.Value),
                    false);
            }
        }
        private void stripPreviewDensityNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                {
                    return;
                }

                if (AppContext.SelStripIndexes.Count == 0)
                {
                    return;
                }

                // Same compare-then-command pattern as glow size, checked against the selected
                // strip's PreviewDensity.
                var currentDensity = AppContext.SelectedStrip.PreviewDensity;
                decimal? newValue = e.NewValue;
                if (newValue == null ||
                    currentDensity == (float)newValue.Value)
                {
                    return;
                }

                WindowContext.ExecuteCommand(
                    new SetPreviewDensityCommand(
                        AppContext.SelStripIndexes,
                        (float)newValue.Value),
                    false);
            }
        }

        private void maxBrightnessNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                {
                    return;
                }

                if (AppContext.SelStripIndexes.Count == 0)
                {
                    return;
                }

                // Same pattern again, checked against the selected strip's MaxBrightness.
                var currentMaxBrightness = AppContext.SelectedStrip.MaxBrightness;
                decimal? newValue = e.NewValue;
                if (newValue == null || currentMaxBrightness == (float)newValue.Value)
                {
                    return;
                }

                WindowContext.ExecuteCommand(
                    new SetMaxBrightnessAction(
                        AppContext.SelStripIndexes,
                        (float)newValue.Value),
                    false);
            }
        }

        private void numberOfLEDSNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                {
                    return;
                }

                // The LED count is read from segments rather than strips, and an empty segment
                // list means nothing to change.
                var ss = AppContext.GetSelectedFirstSegments();
                if (ss.Count == 0)
                {
                    return;
                }
                decimal? newValue = e.NewValue;
                if (newValue == null)
                    return;

                // The decimal-to-int cast drops any fraction, so 12.7 becomes 12 before the
                // comparison with the first segment's NumOfLEDs.
                int newNumOfLEDs = (int)newValue.Value;
                int currentValue = ss[0].NumOfLEDs;
                if (currentValue == newNumOfLEDs)
                    return;


                // The target comes from the controller context's SelSegAddresses, while the
                // current value was read only from the first entry of the ss list.
                this.WindowContext.ExecuteCommand(
                    new SetCurveLedsAction(
                        ApplicationController.GetInstance().Context.SelSegAddresses,
                        newNumOfLEDs), false);
            }
        }
    }
}
