/*
 * Two click handlers of an Art-Net mapping control open modal dialogs: one asks for a new IP
 * address for the selected device, the other edits the settings of the strip behind a clicked list
 * item. Both clear selectionFireEnabled while their dialog is open and set it back afterwards.
 * Each looks up the device or strip path in AppContext.WEArtNet.Mapping and applies the change as
 * a command through WindowContext.ExecuteCommand while holding the LockManager write lock.
 */
using Avalonia.Controls;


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
using System.Timers;
using Newtonsoft.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

using System.Runtime.CompilerServices;
using DynamicData;
using LSS2022;

namespace LSS.GUI.Mapping
{
    public partial class ArtNetMappingUC : DockWidget
    {
        private async void MappingTree_OnClickAxis(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {

            // Without a sender or a selected device there is nothing to edit, so the handler
            // returns before any dialog opens.
            if (sender == null || SelectedDevice == null)
                return;

            LSSWindow wnd = AppContext.LastOpenedWindow;

            // A clone of the current address is kept so the command can carry it as OldIP.
            IPAddress oldIP = FenbeRa.Ethernet.IPExtension.Clone(SelectedDevice.IP);

            EditIPAddressDialog dlg = new EditIPAddressDialog(SelectedDevice.IP);
            dlg.WindowName = "New Art-Net Device IP Address";

            try
            {
                // The finally block turns selection events back on whether the dialog confirms,
                // returns null or throws.
                selectionFireEnabled = false;

                IPAddress ip = await dlg.ShowDialogCentered<IPAddress>(wnd);

                // A null result leaves the mapping unchanged and runs no command.
                if (ip == null)
                    return;

                DeviceList mapping = AppContext.WEArtNet.Mapping;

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



        async void EditStrip_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {

            if (sender == null)
                return;

            LSSWindow wnd = AppContext.LastOpenedWindow;

            // The strip is found through the ListBoxItem that contains the clicked control, whose
            // DataContext is cast to ArtNetStripVM.
            Avalonia.Controls.ListBoxItem listItem = (Avalonia.Controls.ListBoxItem)DockWidget.FindParenByType((Avalonia.Controls.Control)sender, typeof(Avalonia.Controls.ListBoxItem));

            ArtNetStripVM aStrip = ((StyledElement)listItem).DataContext as ArtNetStripVM;

            ArtNetDevStripPath aStripAdd = ArtNetDevStripPath.NotSet;

            using (LockManager.Instance.WriteLock())
            {

                DeviceList mapping = AppContext.WEArtNet.Mapping;

                aStripAdd = mapping.PathOfStrip(aStrip.Model);
            }

            ArtNetStripSettings sSetDlg = new ArtNetStripSettings()
            {
                AStrip = aStrip,
                AStripAdd = aStripAdd,
                EditFinished = (cmd) =>
                {

                    using (LockManager.Instance.WriteLock())
                    {
                        WindowContext.ExecuteCommand(cmd, true);
                    }
                    listItem.InvalidateVisual();

                }
            };

            // Selection events stay off while the strip dialog is open.
            selectionFireEnabled = false;

            await sSetDlg.ShowDialog(wnd);

            selectionFireEnabled = true;

        }
    }
}
