/*
 * Shows one SD card slot in the export window as a checkbox and a progress bar, and keeps both in
 * step with the slot's task error and with whether the window model is still waiting for the
 * export to start. ReactiveUI subscriptions watch those two values and call UpdateControls. When
 * the task has an error, UpdateControls marks the bar with the "failed" class and disables the
 * checkbox. Checking or unchecking the box sets the slot's IsActive under the shared write lock
 * and raises CanExport on the model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Mixins;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ReactiveUI;
using System;
using FenbeRa.SystemUtils;
using Avalonia.Input;

namespace LSS.GUI.SDCards
{
    public partial class SDCardDeviceUC : ChildWidget
    {
        DeviceSlot sdCardDevice;

        object pressedEventSender;

        PointerPressedEventArgs pressedEventArg;

        /// <summary>
        /// Bound one-way; the setter takes the global write lock before assigning, the same lock
        /// the checkbox handlers hold while changing IsActive.
        /// </summary>
        public static readonly DirectProperty<SDCardDeviceUC, DeviceSlot> SDCardDeviceProperty =
            AvaloniaProperty.RegisterDirect<
                SDCardDeviceUC, DeviceSlot>(
                nameof(SDCardDevice),
                o => o.SDCardDevice,
                (o, v) =>
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        o.SDCardDevice = v;
                    }
                },
                unsetValue: null,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public DeviceSlot SDCardDevice
        {
            get => sdCardDevice;

            set
            {
                // Returning on an equal value avoids a redundant change notification.
                if (sdCardDevice == value)
                    return;

                SetAndRaise(SDCardDeviceProperty, ref sdCardDevice, value);
                // Only the first non-null slot assigned gets an error subscription, because the
                // field stays set afterwards.
                if (value != null && lastErrorSubscription == null)
                    lastErrorSubscription = sdCardDevice.WhenAnyValue(x => x.Task.Error).Subscribe(x =>
                    {
                        UpdateControls();
                    });
            }
        }

        public ExportingToFilesWindow ExportingToFilesWindow =>
            ParentWindow as ExportingToFilesWindow;

        public ExportingToFilesWindowModel ExportingToFilesWindowModel =>
            ExportingToFilesWindow.ExportingToFilesWindowModel;

        IDisposable waitingExportSubscription;

        IDisposable lastErrorSubscription;

        public SDCardDeviceUC()
        {
            InitializeComponent();

            // Re-evaluates the checkbox whenever IsWaitingForStart changes, so it is enabled only
            // while the model waits for start.
            waitingExportSubscription = ExportingToFilesWindowModel.WhenAnyValue(x => x.IsWaitingForStart).Subscribe(x =>
            {
                UpdateControls();
            });
        }

        public override void UpdateControls()
        {
            var wm = ExportingToFilesWindowModel;
            if (sdCardDevice == null || wm == null)
                return;

            // An empty error string counts as no failure, as does a missing task.
            if (sdCardDevice.Task == null || sdCardDevice.Task.Error == "")
            {
                // Checking the class before removing or adding keeps "failed" present at most
                // once.
                if (progressBar.Classes.Contains("failed"))
                    progressBar.Classes.Remove("failed");
                activeCheckbox.IsEnabled = wm.IsWaitingForStart;
            }
            else
            {
                if (!progressBar.Classes.Contains("failed"))
                    progressBar.Classes.Add("failed");
                activeCheckbox.IsEnabled = false;
            }
        }

        private void activeCheckbox_Checked(object sender, RoutedEventArgs args)
        {
            ExportingToFilesWindowModel wm;

            using (LockManager.Instance.WriteLock())
            {
                wm = ExportingToFilesWindowModel;

                if (sdCardDevice == null || wm == null)
                    return;

                // While a command is processing, the slot's IsActive is left unchanged.
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                sdCardDevice.IsActive = true;
                // Raising CanExport makes bindings re-read it now that the set of active slots has
                // changed.
                wm.RaisePropertyChanged(nameof(wm.CanExport));
            }
        }

        private void activeCheckbox_Unchecked(object sender, RoutedEventArgs args)
        {
            ExportingToFilesWindowModel wm;

            using (LockManager.Instance.WriteLock())
            {
                wm = ExportingToFilesWindowModel;

                if (sdCardDevice == null || wm == null)
                    return;

                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                // Mirrors the Checked handler, clearing the slot's active flag under the same lock
                // and guards.
                sdCardDevice.IsActive = false;
                wm.RaisePropertyChanged(nameof(wm.CanExport));
            }
        }
    }
}
