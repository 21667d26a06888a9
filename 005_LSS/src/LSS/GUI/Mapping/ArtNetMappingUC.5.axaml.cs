/*
 * Handles the Art-Net search button by showing a progress bar, running a periodic poll for four
 * seconds, then stopping it and hiding the bar. With no replies it shows an error dialog and
 * returns. Otherwise, under a write lock, it takes the distinct reply IPs and adds each one not
 * already in the mapping as a new controller device, through one history-recorded command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Timers;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using LSS.GUI.Tools;
using LSS.ViewModels;
using FenbeRa.ArtNet;
using FenbeRa.ArtNet.Poll;
using FenbeRa.SystemUtils;
using FenbeRa.WindowAdapter;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Newtonsoft.Json;
using NP.Utilities;

namespace LSS.GUI.Mapping
{
    public partial class ArtNetMappingUC : DockWidget
    {
        private async void SearchArtNetDevices_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            EZLogger.Info("SearchArtNetDevices_Click");
            LSS.GUI.Tools.ProgressBar pbSett = new();
            pbSett.Title = "Searching for Art-Net devices...";
            pgbSearch.ProgressBar = pbSett;
            pgbSearch.IsVisible = true;
            List<ArtNetPoll.ArtNetPollReply> replies = new();
            ArtNetPeriodicPoll artnetPoll = new();
            // The awaited delay yields the UI thread while the poll runs, and the poll is stopped
            // once the delay ends.
            artnetPoll.Start();
            // wait 4 seconds
            await Task.Run(async () => await Task.Delay(4000));
            artnetPoll.Stop();
            EZLogger.Info($"SearchArtNetDevices_Click found {replies.Count} devices");
            pgbSearch.IsVisible = false;
            // Returning here leaves the mapping untouched and skips taking the lock.
            if (replies.Count == 0)
            {
                await MessageBoxManager.GetMessageBoxStandard("Art-Net Device Search", "No Art-Net device found!", icon:MsBox.Avalonia.Enums.Icon.Error).ShowWindowDialogAsync(AppContext.LastOpenedWindow);
                return;
            }
            // The lock is held until the method returns, so it covers both reading the mapping and
            // executing the command.
            using var l = LockManager.Instance.WriteLock();
            // IPAddress list is from replies
            var ips = replies.Select(r => r.IP).Distinct().ToList();
            // order them by the list value ascending
            ips = ips.OrderBy(ip => ip.ToString()).ToList();
            var cmd = new AddDevicesChange();
            var m = AppContext.WEArtNet.Mapping;
            cmd.Init(AppContext.WEArtNet);
            foreach (var ip in ips)
            {
                // check if it exists in the mapping's devices
                if (!m.ADevices.Any(d => ip.ToString() == d.IP))
                {
                    // A device is created only when no existing device IP string equals this one.
                    var device = new ControllerSettings();
                    device.SetIpAddress(ip);
                    cmd.NewDevices.Add(device);
                }
            }
            // This runs even when no device is new, giving a label such as "(0)".
            WindowContext.ExecuteCommand(new CompositeCommand(cmd, recordInCollectionHistory:true, $"Add new Art-Net devices ({cmd.NewDevices.Count})"), false);
        }
    }
}
