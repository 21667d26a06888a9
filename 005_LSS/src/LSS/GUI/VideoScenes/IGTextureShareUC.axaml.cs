/*
 * Provides the editing panel for a texture-share image generator. Each handler takes the
 * application-wide write lock and reads the generator through IG. When a control's value differs
 * from the stored one, it builds a ChangeTextureShareCommand that carries the new value, copies
 * the other three settings from the generator unchanged, and runs it through WindowContext. A
 * handler that sees an unchanged value returns without issuing a command. The refresh button
 * instead refreshes the shared texture server registry under the same lock.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using FenbeRa.SystemUtils;

namespace LSS.GUI.VideoScenes
{
    public partial class IGTextureShareUC : IGUC
    {
        public IGTextureShareUC()
        {
            this.InitializeComponent();
        }

        public override Type AcceptedIGType => typeof(IGTextureShare);

        public IGTextureShare IGTextureShare
        {
            get
            {
                // The as-cast yields null when no generator is bound or it is of another type,
                // which is why every edit handler checks for null first.
                return this.IG as IGTextureShare;
            }
        }

        TextureServerRegistry serverManager
        {
            get
            {
                // Looked up from the application singleton on each access instead of being cached
                // in a field.
                return ApplicationController.GetInstance().TextureServerManager;
            }
        }

        void refreshButton_Click(object sender, RoutedEventArgs e)
        {
            // The using block releases the write lock even if Refresh throws.
            using (LockManager.Instance.WriteLock())
            {

                this.serverManager.Refresh();
            }
        }

        void samplingWindowSizeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (this.IGTextureShare == null)
                {
                    return;
                }

                // A null selection or an item that is not a ComboBoxItem ends the handler here.
                var comboBoxItem = this.samplingWindowSizeComboBox.SelectedItem as ComboBoxItem;

                if (comboBoxItem == null)
                {
                    return;
                }

                if (this.samplingWindowSizeComboBox.SelectedIndex < 0)
                {
                    return;
                }

                // For example, item content "16" parses to 16, while null content or non-numeric
                // text makes TryParse fail and the change is ignored.
                var comboBoxText = comboBoxItem.Content?.ToString();

                if (!int.TryParse(comboBoxText, out int windowSize))
                {
                    return;
                }

                // Returning on an equal value keeps a selection that matches the stored size from
                // issuing a redundant command.
                if (this.IGTextureShare.SamplingWindowSize == windowSize)
                {
                    return;
                }

                // Only the sampling window size is new; the server key, processing mode and FPS
                // override are taken from the current generator.
                var command = new ChangeTextureShareCommand(
                    this.IGIndex,
                    this.IGTextureShare.ServerKey,
                    this.IGTextureShare.ProcessingMode,
                    this.IGTextureShare.PhaseLockSourceFpsOverride,
                    windowSize);

                this.WindowContext.ExecuteCommand(command, true);
            }
        }

        void availableServersComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (this.IGTextureShare == null)
                {
                    return;
                }

                // The as-cast gives null when the selected item is not a string.
                var serverKey = this.availableServersComboBox.SelectedItem as string;

                if (serverKey == "")
                {
                    return;
                }

                // No command is built when the selected key already matches the generator's
                // server.
                if (this.IGTextureShare.ServerKey == serverKey)
                {
                    return;
                }

                var command = new ChangeTextureShareCommand(
                    this.IGIndex,
                    serverKey,
                    this.IGTextureShare.ProcessingMode,
                    this.IGTextureShare.PhaseLockSourceFpsOverride,
                    this.IGTextureShare.SamplingWindowSize);

                this.WindowContext.ExecuteCommand(command, true);
            }
        }

        void phaseLockFpsNumericUpDown_ValueChanged(object sender, Avalonia.Controls.NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (this.IGTextureShare == null)
                {
                    return;
                }

                if (e.NewValue == null)
                {
                    return;
                }

                // Converts the control's value to double, the type the stored override is compared
                // against and passed on as.
                var newValue = (double)e.NewValue.Value;

                // The comparison is exact, so any numeric difference in the override produces a
                // command.
                if (this.IGTextureShare.PhaseLockSourceFpsOverride == newValue)
                {
                    return;
                }

                var command = new ChangeTextureShareCommand(
                    this.IGIndex,
                    this.IGTextureShare.ServerKey,
                    this.IGTextureShare.ProcessingMode,
                    newValue,
                    this.IGTextureShare.SamplingWindowSize);

                this.WindowContext.ExecuteCommand(command, true);
            }
        }
    }
}
