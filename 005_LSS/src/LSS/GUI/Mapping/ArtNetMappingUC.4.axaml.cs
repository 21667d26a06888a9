using Avalonia.Controls;

using FenbeRa.ArtNet.Poll;

using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net;
using LSS;
using FenbeRa;
using Avalonia;
using Avalonia.Controls.Primitives;
using FenbeRa.ArtNet;
using Avalonia.Markup.Xaml;
using FenbeRa.Ethernet;
using FenbeRa.GUIUtils;
using LSS.GUI.Tools;
using Avalonia.Controls.ApplicationLifetimes;
using LSS.GUI.Tools.Misc;
using System.Timers;
using FenbeRa.Common;
using Newtonsoft.Json;
using static FenbeRa.LSSConstants;
using static FenbeRa.ArtNet.ZeroLine;
using FenbeRa.ArtNet.Deltas;
using static FenbeRa.ArtNet.Zones;
using System.Text.Json;
using System.Text.Json.Serialization;
using FenbeRa.Video.xNDI;

using System.Runtime.CompilerServices;
using LSS.GUI.Ticks;
using LSS.GUI.Mapping.Strip;
using DynamicData;
using FenbeRa.ArtNet.Strip;
using LSS2022;

namespace LSS.GUI.Mapping
{
    public partial class ArtNetMappingUC : DockWidget
    {
        private async void AddArtNetDevice_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {

            EZLogger.Info("AddArtNetDevice_Click");
            IPAddress ip = null;
            LSSWindow wnd = AppContext.LastOpenedWindow;

            EditIPAddressDialog dlg = new EditIPAddressDialog(LastUsedIP);
            dlg.WindowName = "New Art-Net Device IP Address";

            ip = await dlg.ShowDialogCentered<IPAddress>(wnd);
            if (ip == null)
                return;


            ControllerSettings dev = new ControllerSettings();

            dev.SetIpAddress(ip);


            // Remembered only after a non-null address was chosen, so a cancelled dialog leaves
            // the last used address unchanged.
            LastUsedIP = ip;

            using (LockManager.Instance.WriteLock())
            {
                // Reading the mapping under the write lock makes sure it exists before the command
                // is built against it.
                _ = AppContext.WEArtNet.Mapping;
                AddDevicesChange cmd = new AddDevicesChange();
                cmd.NewDevices = new List<ControllerSettings>() { dev };

                cmd.hyf(AppContext.WEArtNet);


                WindowContext.ExecuteCommand(new CompositeCommand(cmd, true, $"Add new Art-Net device on IP {ip}"), false);
                // Assumes the executed command appended the new device as the last entry of
                // DevicesVM, so it becomes the selection.
                SelectedDevice = DevicesVM.Last();
            }
        }
        private async void MappingTree_OnClickAxis(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {

            if (sender == null || SelectedDevice == null)
                return;

            LSSWindow wnd = AppContext.LastOpenedWindow;

            // The old address is cloned before the dialog opens so the undo command keeps the
            // value from before the edit, even if the device's address object changes later.
            IPAddress oldIP = FenbeRa.Ethernet.IPExtension.Clone(SelectedDevice.IP);

            EditIPAddressDialog dlg = new EditIPAddressDialog(SelectedDevice.IP);
            dlg.WindowName = "New Art-Net Device IP Address";

            try
            {
                // Suppressed while the dialog is open and the command runs, so selection changes
                // from the rebuilt device list are not handled as user picks; the finally restores
                // it even on cancel or exception.
                selectionFireEnabled = false;

                IPAddress ip = await dlg.ShowDialogCentered<IPAddress>(wnd);

                if (ip == null)
                    return;

                DeviceList mapping = AppContext.WEArtNet.Mapping;

                // The device is addressed by its path in the mapping, not by the view model, so
                // the command can find it again on undo and redo.
                ArtNetDevStripPath path = mapping.PathOfDevice(SelectedDevice.Model);

                using (LockManager.Instance.WriteLock())
                {
                    WindowContext.ExecuteCommand(new CompositeCommand(new ChangeIpCommand
                    {
                        Path = path,
                        NewIP = ip,
                        OldIP = oldIP
                    }, true, $"Change IP address of {oldIP} to {ip}"), false);
                }
            }
            finally
            {
                selectionFireEnabled = true;
            }

        }


        private async void ActivateButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {

            EZLogger.LogFunctionNameInfo();

            ActivationKeyWindow wnd = new ActivationKeyWindow();

            bool ok = await wnd.ShowDialog<bool>(AppContext.LastOpenedWindow);

            if (!ok || wnd.Code == null)
                return;

            EZLogger.Info("ActivateButton_Click code entered: " + wnd.Code);
            // If an earlier licence is still registered, the user must confirm first, because
            // activating the new key replaces it.
            if (Loader.QueryDefault())
            {
                bool ret = await MessageBoxUtils.ShowYesNoQuestion(AppContext.LastOpenedWindow,
                    "An expired license is still activated on this computer. Activating a new key will deactivate it first. Continue?",
                    "ArtNet Activation");

                if (!ret)
                    return;
            }

            // On failure the loader's tag text becomes the error message, and the panel state
            // stays unchanged.
            if (!Loader.QueryWithText(wnd.Code))
            {
                await MessageBoxUtils.ShowErrorInfo(AppContext.LastOpenedWindow, "Error: " + Loader.GetTag(), "Activation Failed");
                return;
            }

            await MessageBoxUtils.ShowOKInfo(AppContext.LastOpenedWindow, "Thank you for using LED Strip Studio!", "Activation Success");
            // Activation state is reloaded and the panel refreshed only after success.
            InitActivation();
            DataChanged(null);
        }

        private async void DeactivateButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            EZLogger.LogFunctionNameInfo();

            if (!await MessageBoxUtils.ShowYesNoQuestion(ParentWindow, "Are you sure you want to deactivate LED Strip Studio ArtNet license on this computer?", "ArtNet Deactivation"))
                return;


            // On a failed deactivation the panel is not refreshed and the current licence state
            // stays shown.
            if (!Loader.QueryWithToggle(true))
            {
                await MessageBoxUtils.ShowErrorInfo(ParentWindow, "Could not deactivate: " + Loader.GetTag(), "Deactivation");
                return;
            }

            await MessageBoxUtils.ShowOKInfo(ParentWindow, "Your ArtNet license is deactivated, you can now activate it on other computer.", "Deactivation");
            InitActivation();
            DataChanged(null);
        }



        async void EditStrip_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {

            if (sender == null)
                return;

            LSSWindow wnd = AppContext.LastOpenedWindow;

            // The clicked button sits inside a list item template; the enclosing ListBoxItem
            // supplies the strip view model and is redrawn after the edit.
            Avalonia.Controls.ListBoxItem listItem = (Avalonia.Controls.ListBoxItem)DockWidget.FindParenByType((Avalonia.Controls.Control)sender, typeof(Avalonia.Controls.ListBoxItem));

            ArtNetStripVM aStrip = ((StyledElement)listItem).DataContext as ArtNetStripVM;

            ArtNetDevStripPath aStripAdd = ArtNetDevStripPath.NotSet;

            using (LockManager.Instance.WriteLock())
            {

                DeviceList mapping = AppContext.WEArtNet.Mapping;

                // The strip path is resolved under the lock, and the dialog later gets this path
                // rather than live mapping objects.
                aStripAdd = mapping.PathOfStrip(aStrip.Model);
            }

            ArtNetStripSettings sSetDlg = new ArtNetStripSettings()
            {
                AStrip = aStrip,
                AStripAdd = aStripAdd,
                EditFinished = (cmd) =>
                {

                    // Invoked by the settings dialog with its finished command; it runs under the
                    // write lock like the other edits, then the item is redrawn.
                    using (LockManager.Instance.WriteLock())
                    {
                        WindowContext.ExecuteCommand(cmd, true);
                    }
                    listItem.InvalidateVisual();

                }
            };

            // Not restored in a finally block, so an exception from the dialog leaves selection
            // events disabled.
            selectionFireEnabled = false;

            await sSetDlg.ShowDialog(wnd);

            selectionFireEnabled = true;

        }
    }
}
