/*
 * Shows the Art-Net mapping as a list of device rows, each holding its strips, and keeps that list
 * and the selected device and strip in step with the mapping in AppContext. DataChanged rebuilds
 * or refreshes the view models under the write lock and restores the selection by device and strip
 * index, while selectionFireEnabled mutes the selection handlers. Adding, removing, editing and
 * dropping strips all run through WindowContext.ExecuteCommand as composite commands rather than
 * changing the mapping here. Device search polls over UDP from the first operational, non-loopback
 * IPv4 card and hands the replying nodes to the Art-Net hub. Drag-over and drop hit-test the list
 * items to find the target device or strip.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using NP.Ava.UniDock;
using NP.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace LSS.GUI.Mapping
{
    public partial class ArtNetMappingUC : DockWidget
    {
        /// <summary>
        /// Backing property for DevicesVM; UpdateDevicesVM replaces the whole list when the device
        /// count changes and otherwise reuses it.
        /// </summary>
        public static readonly StyledProperty<AvaloniaList<ArtNetDeviceVM>> DevicesVMProperty =
            AvaloniaProperty.Register<ArtNetMappingUC, AvaloniaList<ArtNetDeviceVM>>(nameof(DevicesVM));

        /// <summary>
        /// Backing property for SelectedDevice; DataChanged and the device selection handler set it
        /// to null before choosing again.
        /// </summary>
        public static readonly StyledProperty<ArtNetDeviceVM> SelectedDeviceProperty =
            AvaloniaProperty.Register<ArtNetMappingUC, ArtNetDeviceVM>(nameof(SelectedDevice));

        public override bool IsHelpVisible => true;
        public override void OnHelp() => GUIUtils.OpenUrl("docs/mapping/artnet/index.html", this.ParentWindow);


        public AvaloniaList<ArtNetDeviceVM> DevicesVM
        {
            get => GetValue(DevicesVMProperty);
            set => SetValue(DevicesVMProperty, value);
        }

        public ArtNetDeviceVM SelectedDevice
        {
            get => GetValue(SelectedDeviceProperty);
            set => SetValue(SelectedDeviceProperty, value);
        }

        /// <summary>
        /// Passed to each DevSeeker and incremented on every Add click, so each seeker opened from
        /// this panel gets a different number.
        /// </summary>
        int counter = 0;
        /// <summary>
        /// False while DataChanged reassigns the selection, so the list-box selection handlers
        /// ignore the events that reassignment raises.
        /// </summary>
        bool selectionFireEnabled = true;

        /// <summary>
        /// Static, so it is shared by every panel; it seeds the IP offered by the edit-device form
        /// and is overwritten by the form's chosen IP on accept.
        /// </summary>
        static System.Net.IPAddress LastUsedIP = System.Net.IPAddress.Parse("192.168.1.66");

        // Where the panel's dialogs show: null opens each in a window of its own.
        Action<Control>? _onPanelShowRequested;

        // The network card the search polls from.
        static readonly NetworkCard device_list = new NetworkCard();

        /// <summary>
        /// A network card, by its address: the first IPv4 address of an operational card that is
        /// not the loopback one, or null when the machine has none.
        /// </summary>
        sealed class NetworkCard
        {
            /// <summary>
            /// The initializer runs once, when the static instance is built, so a card that comes
            /// up later is not seen unless IpAddress is assigned again.
            /// </summary>
            public IPAddress? IpAddress { get; set; } = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
                         && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
        }


        /// <summary>
        /// DataChanged runs before InitializeComponent so DevicesVM is filled before bindings
        /// attach; at that point tbUniWarrning is still null, so the activation labels are skipped.
        /// The second call fills them once the controls exist.
        /// </summary>
        public ArtNetMappingUC()
        {
            DataChanged();
            this.InitializeComponent();
            DataChanged();

            // Drag events are wired with AddHandler here, after InitializeComponent has created
            // lbDevices.
            lbDevices.AddHandler(DragDrop.DragOverEvent, lbDevices_DragOver);
            lbDevices.AddHandler(DragDrop.DropEvent, lbDevices_Drop);

            InitActivation();
        }

        public override void UpdateControls()
        {
        }

        /// <summary>
        /// When no selection is passed, the current one is turned into a device/strip path first,
        /// so the same indexes are selected again after the rebuild. For example, strip 1 of device
        /// 2 gives path (2,1), and DevicesVM[2].AStrips[1] is selected afterwards.
        /// </summary>
        public void DataChanged(ArtNetDevStripPath selection = null)
        {
            selectionFireEnabled = false;

            var mapping = AppContext.WEArtNet.Mapping;
            var devStripPath = new ArtNetDevStripPath();

            // A selected strip gives a path to that strip; with only a device selected, the path
            // points to the device alone.
            if (SelectedDevice != null)
            {
                if (SelectedDevice.SelectedStrip != null)
                    devStripPath = mapping.PathOfStrip(SelectedDevice.SelectedStrip.Model);
                else
                    devStripPath = mapping.PathOfDevice(SelectedDevice.Model);
            }

            selection ??= devStripPath;

            //ALWAYS reset strip and dev selection 
            SelectedDevice = null;

            // The view models and the activation summary are built under the write lock, so they
            // see one consistent mapping.
            using (LockManager.Instance.WriteLock())
            {
                UpdateDevicesVM();
                var activateState = new ActivationSummary()
                {
                    DevicesVM = this.DevicesVM,
                    ASis = AppContext.WEStrips
                };
                // The summary counts activated against possible instances; for example, 3 of 4
                // gives the label "Activation (3/4) ▼", and the warning shows when the instance
                // check fails.
                activateState.UpdateStateInfo();

                if (tbUniWarrning != null)
                {
                    tbUniWarrning.IsVisible = !activateState.IsInstancesOk;
                    lActivation.Content = $"Activation ({activateState.ActivatedInstances}/{activateState.PossibleInstances}) ▼";
                }
            }

            // If the path's indexes fall outside the rebuilt lists, such as after a device was
            // removed, nothing is selected.
            if (selection.devIndex.IsInArrayRange(DevicesVM))
            {
                SelectedDevice = DevicesVM[selection.devIndex];
                if (selection.stripIndex.IsInArrayRange(SelectedDevice.AStrips))
                    SelectedDevice.SelectedStrip = SelectedDevice.AStrips[selection.stripIndex];
            }

            selectionFireEnabled = true;
        }

        /// <summary>
        /// Reuses the existing view models and only swaps their Model when the device count
        /// matches, so the list keeps its items. With 3 devices before and after, each DevicesVM[i]
        /// gets ADevices[i]; going from 3 to 4 builds a new list.
        /// </summary>
        void UpdateDevicesVM()
        {
            var mapping = AppContext.WEArtNet.Mapping;
            if (DevicesVM == null || DevicesVM.Count != mapping.ADevices.Count)
            {
                DevicesVM = new AvaloniaList<ArtNetDeviceVM>(mapping.ADevices.Select(x => new ArtNetDeviceVM(x)));
            }
            else
            {
                for (int i = 0; i < mapping.ADevices.Count; i++)
                    DevicesVM[i].Model = mapping.ADevices[i];
            }
        }

        /// <summary>
        /// The seeker dialog is non-modal: refusing it cancels the search, and accepting it passes
        /// the seeker to DialogResult.
        /// </summary>
        async void AddArtNetDevice_Click(object sender, RoutedEventArgs e)
        {
            var seeker = new DevSeeker(ActionOnFound.AddToMapping, ActionOnCancel.Nothing, "", counter++);
            EZDialogController.ShowNonModal(this._onPanelShowRequested, seeker, onRefuse: () => DialogResultCancel(seeker), onAccepted: () => DialogResult(seeker));
        }

        /// <summary>
        /// Nothing happens when the seeker has no IP. Otherwise the node goes to the hub first, so
        /// AddDeviceWithExpName can find it again by IP and MAC.
        /// </summary>
        void DialogResult(DevSeeker seeker)
        {
            if (seeker.IP != null)
            {
                // The node the seeker found is known to the hub the device is added from.
                AppContext.ArtNetHub.AddFoundNode(seeker.SelectedNode!);
                Dispatcher.UIThread.Invoke(() =>
                {
                    AddDeviceWithExpName(seeker.Name, seeker.IP, seeker.MAC);
                });
            }
        }

        void DialogResultCancel(DevSeeker seeker)
        {
            seeker.CancelSearching();
        }

        /// <summary>
        /// Stops without a change when the hub does not know a node with this IP and MAC. The name
        /// only goes into the command's description.
        /// </summary>
        void AddDeviceWithExpName(string expName, IPAddress ip, MACAddress mac)
        {
            var node = AppContext.ArtNetHub.FindNodeBy(ip, mac);
            if (node == null)
                return;
            var name = expName;

            // Device creation goes through the add-device command (as the MCP's add_artnet_device
            // runs it) instead of changing the mapping directly.
            var device = new ControllerConfig();
            device.SetIpAddress(node.IPAddress);
            var cmd = new AddArtNetDeviceAction { NewDevices = { device } };
            // The mapping is captured into the command before it is executed.
            cmd.CaptureMapping(AppContext.WEArtNet);
            WindowContext.ExecuteCommand(new CompositeCommand(cmd, true, $"Add new Art-Net device {name} on IP {node.IPAddress}"), false);
        }

        /// <summary>
        /// Without a card address, a message box is shown (not awaited) and no poll is sent.
        /// </summary>
        void SearchArtNetDevices_Click(object sender, RoutedEventArgs e)
        {
            if(device_list.IpAddress == null)
            {
                MessageBoxManager.GetMessageBoxStandard("Warrning","No network card selected. Go to File->Settings.", ButtonEnum.OkAbort).ShowAsync();
                return;
            }


            ArtNetNode[] results = new ArtNetNode[0];
            {
                // Only the first entry of the returned list is used; an empty list ends the search
                // without polling.
                var result = device_list.IpAddress.GetAAddress();
                if (result.Count > 0)
                {
                    var o = result[0];
                    var uview = new Art_Net.Nodes.UdpView();
                    var socket = uview.Open(o, 6454);
                    Art_Net.Protocols.Receiver receiver = new Art_Net.Protocols.Receiver(socket, true);
                    using (receiver)
                    {
                        // Each receive call overwrites results, so only the replies read in the
                        // last window, after the second poll, are kept.
                        receiver.ReceivePollReply(1000, out results);
                        receiver.SendPoll(new Art_Net.Nodes.OpPoll() { });
                        receiver.ReceivePollReply(1000, out results);
                        receiver.SendPoll(new Art_Net.Nodes.OpPoll() { });
                        int error = receiver.ReceivePollReply(1000, out results);

                        if (results != null)
                        {
                            for (int i = 0; i < results.Length; i++)
                            {
                                // Replies from the receiver's own local address are skipped, so
                                // the machine does not list itself as a node.
                                if (!results[i].IPAddress.Equals(receiver.LocalIP))
                                {
                                    // Each found node is added to the hub through the
                                    // housekeeper's SafeInvoke, not directly on this thread.
                                    AGUILauncher.HouseKeeper.SafeInvoke(() =>
                                    {
                                        AppContext.ArtNetHub.AddFoundNode(results[i]);
                                    });
                                }
                            }
                        }

                        // Disconnect runs before the using block disposes the receiver.
                        receiver.Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// SelectedDevice is cleared before any check, so an event that is rejected (a command
        /// still processing, several added items, or a non-device item) leaves no device selected.
        /// </summary>
        void lbDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Design.IsDesignMode || !selectionFireEnabled)
                return;

            SelectedDevice = null;
            using (LockManager.Instance.WriteLock())
            {
                // Selection changes raised while a command is processing are ignored.
                if (WindowContext.IsCommandProcessing())
                    return;

                if (e.AddedItems.Count != 1)
                    return;

                if (e.AddedItems[0] is not ArtNetDeviceVM lbItem)
                    return;

                SelectedDevice = lbItem;
            }
        }

        /// <summary>
        /// Makes the clicked strip the only selected strip, selects its device, and runs one
        /// command that resets strip index, segment, selection and address before adding the
        /// strip's indexes.
        /// </summary>
        void lbStrips_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Design.IsDesignMode || !selectionFireEnabled)
                return;

            using (LockManager.Instance.WriteLock())
            {
                if (WindowContext.IsCommandProcessing())
                    return;

                if (e.AddedItems.Count != 1)
                    return;

                if (e.AddedItems[0] is not ArtNetStripVM lbItem)
                    return;

                SelectSingleOrNoStrip(lbItem);
                WindowContext.ExecuteCommand(new CompositeCommand(
                    new StripIndexArg(-1),
                    new SelectSegmentCommand(GridCell.Invalid()),
                    new ClearSelectionCommand(),
                    new AddressArgument(-1),
                    new AddStripOperation(AppContext.WEStrips.GetStripIndexes(lbItem.StripID)),
                    true, $"Select \"{lbItem.Title}\""),
                    false);

                // Marking the event handled stops it from bubbling up to lbDevices, which contains
                // the strip lists, so the device handler does not run for it.
                e.Handled = true;
            }
        }

        /// <summary>
        /// The row's device is found from the clicked control. On accept, under the lock, the short
        /// name and LastUsedIP are stored. Action 0 reloads the panel with this device selected,
        /// action 1 sends an ArtPoll to the device, and any other value does nothing more.
        /// </summary>
        async void OnEditDevice(object sender, RoutedEventArgs e)
        {
            int selectedIndex = GetDevSelecIndexFromSender(sender);
            var dev = DevicesVM[selectedIndex];
            if (dev == null)
                return;
            var device = dev.Model;
            string? xmlLine = LastUsedIP.GetStableXmlLine();
            var form = new OnDevExistNewOpen(new SetArtNetIpArgs(device.GetDeviceOnlyXmlLine(), device.NameShort.AsString(), xmlLine));
            await EZDialogController.ShowDialog(this._onPanelShowRequested, form);
            if (!form.IsAccepted)
                return;

            using (LockManager.Instance.WriteLock())
            {
                device.SetNameShort(form.ANName);
                LastUsedIP = form.SelectedIp;
                int actions = form.SelectedAction;
                var me = this;
                Art_Net.Nodes.OpPoll ANslot = new Art_Net.Nodes.OpPoll();
                // With no card, the inner call returns 0, which the outer call then returns as its
                // fallback.
                Int32 ipadd = me.GetLocalIP(me.GetLocalIP());
                // BitConverter.ToInt32 followed by GetBytes gives back the four address bytes in
                // their original order on the same machine.
                ANslot.ArtPollReply.IPAddress = BitConverter.GetBytes(ipadd);

                switch (actions)
                {
                    case 0:
                        me.DoNewOpening(me, device);
                        break;

                    case 1:
                        me.SendArtNetCommand(device, ANslot);
                        break;

                }
            }
        }

        /// <summary>
        /// Removes the device in SelectedDevice, not the row the sender belongs to, and does
        /// nothing when no device is selected.
        /// </summary>
        private void OnRemoveDevice(object sender, RoutedEventArgs e)
        {
            if (sender == null || SelectedDevice == null)
                return;

            using (LockManager.Instance.WriteLock())
            {
                var mapping = AppContext.WEArtNet.Mapping;
                ArtNetDevStripPath add = mapping.PathOfDevice(SelectedDevice.Model);

                // The payload carries the device's current index in the mapping, which is looked
                // up just before the command is built.
                var macro = new CompositeCommand(
                    new DeviceRemoveCommand(GridCell.None()),
                    new DeviceRemovePayload() { DeviceIndex = add.devIndex },
                    true, $"Remove Art-Net device {SelectedDevice.Model}");
                this.WindowContext.ExecuteCommand(macro, false);

                // Clears the strip selection on every device after the removal command runs.
                SelectSingleOrNoStrip(null);
            }
        }

        /// <summary>
        /// Edits the strip that is selected in the device row holding the clicked control; a row
        /// with no selected strip does nothing.
        /// </summary>
        async void OnEditStrip(object sender, RoutedEventArgs e)
        {
            int selectedIndex = GetDevSelecIndexFromSender(sender);
            ArtNetStripVM? item = DevicesVM[selectedIndex].SelectedStrip;
            if (item == null)
                return;
            await ShowAddElementWindow(item, item.ToString());
        }

        /// <summary>
        /// The network card's IPv4 address as the four bytes of an Int32 (BitConverter's order),
        /// or the fallback when the machine has none.
        /// </summary>
        int GetLocalIP(int fallback = 0)
        {
            var ip = device_list.IpAddress;
            // For a card address, ToInt32 reads its four bytes in the machine's byte order.
            return ip == null ? fallback : BitConverter.ToInt32(ip.GetAddressBytes(), 0);
        }

        /// <summary>
        /// Opens the device again in the panel: the list is rebuilt with the device selected.
        /// </summary>
        void DoNewOpening(ArtNetMappingUC panel, ControllerConfig device) =>
            panel.DataChanged(AppContext.WEArtNet.Mapping.PathOfDevice(device));

        /// <summary>
        /// Sends the Art-Net packet to the device on the Art-Net port.
        /// </summary>
        void SendArtNetCommand(ControllerConfig device, Art_Net.Nodes.OpPoll poll)
        {
            // A new UdpClient is made for each send and is disposed when the method returns.
            using var udp = new System.Net.Sockets.UdpClient();
            udp.Send(poll.ToBytes(), new IPEndPoint(device.GetIpAddress(), 6454));
        }

        /// <summary>
        /// The index in DevicesVM of the device whose row holds the clicked control, or -1.
        /// </summary>
        int GetDevSelecIndexFromSender(object sender)
        {
            // Walks up the Parent chain from the clicked control, past strip-level data contexts,
            // to the first element bound to a device view model.
            for (var element = sender as StyledElement; element != null; element = element.Parent)
                if (element.DataContext is ArtNetDeviceVM device)
                    return DevicesVM.IndexOf(device);
            return -1;
        }

        /// <summary>
        /// Opens the strip's settings (titled with its line) and applies what they return as one
        /// command.
        /// </summary>
        async System.Threading.Tasks.Task ShowAddElementWindow(ArtNetStripVM strip, string line)
        {
            // The dialog's EditFinished callback runs the returned command under the write lock.
            // The dialog's owner is AppContext.LastOpenedWindow rather than the panel's show
            // callback.
            var settings = new ArtNetStripSettings
            {
                AStrip = strip,
                AStripAdd = AppContext.WEArtNet.Mapping.PathOfStrip(strip.Model),
                Title = line,
                EditFinished = cmd =>
                {
                    using (LockManager.Instance.WriteLock())
                        WindowContext.ExecuteCommand(cmd, true);
                }
            };
            await settings.ShowDialog(AppContext.LastOpenedWindow);
        }

        /// <summary>
        /// The strip comes from the DataContext of the ListBoxItem that holds the clicked control.
        /// A null path, or one that points only at a device, removes nothing.
        /// </summary>
        void OnRemoveStrip(object sender, RoutedEventArgs e)
        {
            if (sender == null)
                return;

            ArtNetStripVM strip;
            using (LockManager.Instance.WriteLock())
            {
                var lbox = (ListBoxItem)DockWidget.FindParenByType((Control)sender, typeof(ListBoxItem));
                strip = lbox.DataContext as ArtNetStripVM;
                var mapping = AppContext.WEArtNet.Mapping;
                var add = mapping.PathOfStrip(strip.Model);
                if (add == null || add.IsJustDevice)
                    return;

                // Removal and the reset of strip index, segment and selection run as one command
                // with an empty description.
                WindowContext.ExecuteCommand(new CompositeCommand(
                    new DeviceRemoveCommand(GridCell.None()),
                    new StripRemovePayload() { Path = add, ArtNetStrip = strip.Model },
                    new StripIndexArg(-1),
                    new SelectSegmentCommand(GridCell.Invalid()),
                    new ClearSelectionCommand(),
                    true, ""), false);
            }
        }

        /// <summary>
        /// Accepts only text holding DraggedStrips JSON. Digital and analog indexes are dropped
        /// separately, so a mixed drag runs two commands against the same target.
        /// </summary>
        void lbDevices_Drop(object sender, DragEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (!e.Data.Contains(DataFormats.Text))
                    return;

                var jsonStr = e.Data.GetText();
                if (jsonStr == null)
                    return;

                var obj = GUIUtils.DeserializeJson(jsonStr, typeof(DraggedStrips));
                if (obj == null)
                    return;
                var draggedStrips = (DraggedStrips)obj;


                if (draggedStrips.DigitalStripIndexes.Count > 0)
                    DropStrip(e, draggedStrips.DigitalStripIndexes);
                if (draggedStrips.AnalogStripIndexes.Count > 0)
                    DropStrip(e, draggedStrips.AnalogStripIndexes);

            }
        }

        /// <summary>
        /// Inserts go to the target's device index; if the pointer is over a strip, only that
        /// strip's device is used. Indexes outside LEDStrips get no insert, but the full list still
        /// goes to AddStripOperation.
        /// </summary>
        void DropStrip(DragEventArgs e, List<int> draggedStripsIndexes)
        {
            ClearDragOverStyles();
            ArtNetDevStripPath devAdd = GetStripDestinationAdd(e);
            if (!devAdd.IsSet)
                return;

            CompositeCommand insertStrips = new CompositeCommand();
            var Strips = AppContext.WEStrips.LEDStrips;
            foreach (var i in draggedStripsIndexes)
            {
                if (!i.IsInArrayRange(Strips))
                    continue;
                insertStrips.AddCommand(new StripInsertPayload()
                {
                    DeviceIndex = devAdd.devIndex,
                    StripID = Strips[i].Id,
                });
            }

            this.WindowContext.ExecuteCommand(new CompositeCommand(
                new StripIndexArg(-1),
                new SelectSegmentCommand(GridCell.Invalid()),
                new ClearSelectionCommand(),
                new DeviceRemoveCommand(GridCell.None()),
                insertStrips,
                new AddStripOperation(draggedStripsIndexes),
                true, "Insert strips to ArtNet mapping"), false);
        }

        /// <summary>
        /// The effect starts as None, so data that is not text, not valid JSON or empty is refused;
        /// any strip index turns it into Copy and highlights the target.
        /// </summary>
        void lbDevices_DragOver(object sender, DragEventArgs e)
        {
            e.DragEffects = DragDropEffects.None;
            using (LockManager.Instance.WriteLock())
            {
                if (!e.Data.Contains(DataFormats.Text))
                    return;

                var jsonStr = e.Data.GetText();
                if (jsonStr == null)
                    return;

                var obj = GUIUtils.DeserializeJson(jsonStr, typeof(DraggedStrips));
                if (obj == null)
                    return;

                var draggedStrips = (DraggedStrips)obj;
                if (draggedStrips.DigitalStripIndexes.Count > 0 || draggedStrips.AnalogStripIndexes.Count > 0)
                {
                    e.DragEffects = DragDropEffects.Copy;
                    ClearDragOverStyles();
                    DragOverDevOrStrip(e);
                }
            }
        }

        /// <summary>
        /// Classes are cleared before one is added, so the target row carries only dragOver when it
        /// is a device or dragOverStrip when it is a strip.
        /// </summary>
        void DragOverDevOrStrip(DragEventArgs e)
        {
            ArtNetDevStripPath add = GetStripDestinationAdd(e);
            if (!add.IsSet)
                return;

            ListBoxItem? item = GetLBItemAt(add);
            if (item == null)
                return;

            if (add.IsJustDevice)
            {
                item?.Classes.Clear();
                item?.Classes.Add("dragOver");
            }
            else
            {
                item?.Classes.Clear();
                item?.Classes.Add("dragOverStrip");
            }
        }

        /// <summary>
        /// Strip rows are tested before device rows because a strip row lies inside its device row,
        /// so a point over a strip hits both; the first hit wins. Only the vertical position is
        /// compared, and only strip rows must be visible.
        /// </summary>
        ArtNetDevStripPath GetStripDestinationAdd(DragEventArgs e)
        {
            var items = GetAllLBItems();
            var mapping = AppContext.WEArtNet.Mapping;

            using (LockManager.Instance.WriteLock())
            {
                var ms = this.WindowContext.MouseSensitivity;

                foreach (ListBoxItem item in items)
                {
                    if (item.DataContext is not ArtNetStripVM strip)
                        continue;
                    var mp = GUIUtils.GetPosition(e, item);
                    if (item.IsVisible && 0 <= mp.Y && mp.Y < item.Bounds.Height)
                    {
                        return mapping.PathOfStrip(strip.Model);
                    }
                }

                foreach (ListBoxItem item in items)
                {
                    if (item.DataContext is not ArtNetDeviceVM dev)
                        continue;
                    var mp = GUIUtils.GetPosition(e, item);
                    if (0 <= mp.Y && mp.Y < item.Bounds.Height)
                    {
                        return mapping.PathOfDevice(dev.Model);
                    }
                }
            }
            return new ArtNetDevStripPath();
        }

        /// <summary>
        /// Removes every class from all list items and from lbDevices, not only the drag-over ones.
        /// </summary>
        void ClearDragOverStyles()
        {
            var allLBItems = GetAllLBItems();
            foreach (var item in allLBItems)
                item.Classes.Clear();
            lbDevices.Classes.Clear();
        }

        void bActivation_Click(object sender, RoutedEventArgs e)
        {
            menuActivation.Open(this.bActivation);
        }

        /// <summary>
        /// Maps the path to a model with FindByPath under the lock, then finds the view model with
        /// that same Model reference among the devices and their strips, and finally the
        /// ListBoxItem bound to that view model.
        /// </summary>
        ListBoxItem? GetLBItemAt(ArtNetDevStripPath add)
        {
            if (!add.IsSet)
                return null;


            var allLBItems = GetAllLBItems();
            object? itemToFind = null;
            using (LockManager.Instance.WriteLock())
            {
                var mapping = AppContext.WEArtNet.Mapping;
                itemToFind = mapping.FindByPath(add);
            }

            if (itemToFind == null)
                return null;

            object? itemToFindVM = null;
            foreach (var dev in DevicesVM!)
            {
                if (dev.Model == itemToFind)
                {
                    itemToFindVM = dev;
                    break;
                }
                foreach (var strip in dev.AStrips!)
                {
                    if (strip.Model == itemToFind)
                    {
                        itemToFindVM = strip;
                        break;
                    }
                }
                if (itemToFindVM != null)
                    break;
            }
            if (itemToFindVM == null)
                return null;

            return allLBItems.FirstOrDefault(item => item.DataContext == itemToFindVM);
        }

        /// <summary>
        /// An insertion sort by Bounds.Y; since the loop breaks only on a strictly smaller Y, items
        /// with equal Y keep the order they were found in. Bounds are relative to each item's
        /// parent, so strip rows are ordered by their offsets within their own list.
        /// </summary>
        List<ListBoxItem> GetAllLBItems()
        {
            List<ListBoxItem> ordered = new List<ListBoxItem>();
            var siblings = lbDevices.GetLogicalDescendants();
            foreach (var sibling in siblings)
            {
                if (sibling is ListBoxItem)
                {
                    var sibl = sibling as ListBoxItem;
                    if (sibl == null)
                        continue;

                    int i;
                    for (i = 0; i < ordered.Count; i++)
                    {
                        var cmpItem = ordered[i];
                        if (sibl.Bounds.Y < cmpItem.Bounds.Y)
                            break;
                    }
                    ordered.Insert(i, sibl);
                }
            }
            return ordered;
        }


        /// <summary>
        /// With null, every device's strip selection is cleared. Otherwise only the owning device
        /// keeps the strip and becomes SelectedDevice, and values are assigned only when they
        /// differ from the current ones.
        /// </summary>
        void SelectSingleOrNoStrip(ArtNetStripVM? aStrip = null)
        {
            FenbeRa.SystemUtils.EZLogger.Info($"SelectSingleOrNoStrip: {aStrip}");
            foreach (var dev in DevicesVM!)
            {
                if (aStrip == null)
                {
                    dev.SelectedStrip = null;
                }
                else if (dev.AStrips.Contains(aStrip))
                {
                    if (dev.SelectedStrip != aStrip)
                        dev.SelectedStrip = aStrip;
                    if (SelectedDevice != dev)
                        SelectedDevice = dev;
                }
                else
                {
                    dev.SelectedStrip = null;
                }
            }
        }
    }
}
