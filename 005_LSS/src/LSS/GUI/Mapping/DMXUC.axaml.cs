/*
 * Edits a mapping's DMX channel list: inserts the selected strip at the next free address, removes
 * the selected item, opens a colour balance dialog, and moves an item when its address spinner
 * changes. Each handler takes the global write lock before reading the AppContext selection and
 * sends its change through WindowContext.ExecuteCommand instead of editing the mapping directly.
 * UpdateControls redraws the channel view.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using LSS.GUI.VideoScenes;
using FenbeRa;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Mapping;

public partial class DMXUC : ChildWidget
{
    public DMXUC()
    {
        InitializeComponent();
    }

    public override void UpdateControls()
    {
        dmxChannelsUC.Draw();
    }

    private void insertDMXUC_OnClick(object sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            DmxMapping? dmx = AppContext.SelectedMapping.DMX;
            ChannelSlot2? prevItem = AppContext.SelDMXItem;
            // The search starts just past the selected item, or at 0 when nothing is selected; an
            // item at address 10 with size 3 starts it at 13.
            int slotNumber = prevItem == null ? 0 : prevItem.Address + prevItem.Size;

            // Steps up one address at a time until a free three-channel range is found.
            while (slotNumber < 512 && !dmx.IsAddressRangeFree(slotNumber, 3, null))
                slotNumber++;

            // Gives up when the range would reach 512, so a search ending at 509 inserts nothing.
            if (512 <= slotNumber + 3)
                return;

            ChannelSlot2? newItem = new(AppContext.SelectedStrip.Id, 0) { Address = slotNumber };

            WindowContext.ExecuteCommand(new MultiCommand2(
                new CommandIndex(-1),
                new InsertDmxItemAction(newItem),
                new CommandIndex(dmx.Items.Count),
                true,
                $"Insert {AppContext.SelectedStrip.Name} to DMX"
            ), false);
        }
    }

    private void removeDMXUC_OnClick(object sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            // The selected item's address and the cleared point, segment and strip selections go
            // in one command.
            WindowContext.ExecuteCommand(new MultiCommand2(
                new CommandIndex(-1),
                new RemoveDmxItemCommand(AppContext.SelDMXItem.Address),
                new SelectStripPointsAction(-1),
                new SelectStripSegmentAction(BezierPointRef.Invalid()),
                new UnselectAllStripsAction(),
                true,
                "Remove DMX item"
            ), false);
        }
    }

    private void colorBalanceButton_OnClick(object sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            ColorBalanceList? colorBalance = AppContext.WEMapping.ColorBalances;
            ColorBalanceWindow? colorBalanceWindow = new ColorBalanceWindow(colorBalance,
                AppContext.Workspace.FindLocation(new ColorBalanceRef(AppContext.SelDMXItem)));
            // The dialog reports its edits as a command, which the handler below runs under the
            // lock.
            colorBalanceWindow.Saved += colorBalancesWindow_Saved;
            colorBalanceWindow.OpenDialog(ApplicationHost.GetInstance().Context.PrevLastOpenedWindow, true);

            CenterDialogInParent(colorBalanceWindow);
        }
    }

    private void colorBalancesWindow_Saved(CommandBase2 cmd)
    {
        using (LockManager.Instance.WriteLock())
        {
            WindowContext.ExecuteCommand(cmd, true);
        }
    }

    private void dmxAddrNumUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            ChannelSlot2? dmxItem = AppContext.SelDMXItem;
            if (dmxItem == null)
                return;

            if (e.NewValue == null)
                return;

            DmxMapping dmx = AppContext.SelectedMapping.DMX;

            // The spinner shows 1-based addresses while items store 0-based ones.
            int newAddrValue = (int)e.NewValue.Value - 1;
            // Clamps so every channel of the item fits below 512; with 4 channels, a spinner value
            // of 600 becomes 508.
            MathUtils.PutToRange(ref newAddrValue, 0, 512 - dmxItem.OutputChannels.Channels.Count);

            if (!dmx.IsAddressRangeFree(newAddrValue, dmxItem.OutputChannels.Channels.Count, dmxItem))
                return;

            // An unchanged address issues no command.
            if (dmxItem.Address == newAddrValue)
                return;

            WindowContext.ExecuteCommand(new MoveDmxItemCommand(dmxItem.Address, newAddrValue), false);
        }
    }
}
