/*
 * Handles a panel that edits the DMX outputs of the selected mapping. It can insert a
 * three-channel output for the selected strip at the first free address after the current
 * selection, remove the selected item, move it when the address spinner changes, and open a color
 * balance dialog and run the command it saves. Each handler works under the LockManager write lock
 * and applies its edits through WindowContext.ExecuteCommand. UpdateControls only redraws the
 * channel view.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Logging;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using LSS.GUI.VideoScenes;
using ReactiveUI;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Mapping;

public partial class DMXUC : ChildWidget
{
	public DMXUC()
	{
		InitializeComponent();
	}


	public override void
	UpdateControls()
	{
		dmxChannelsUC.Draw();
	}

	private void
	insertDMXUC_OnClick(object? sender, RoutedEventArgs args)
	{
		DmxMapping dmxItemsList = null;
		int addr;
		using (LockManager.Instance.WriteLock())
		{
			dmxItemsList = AppContext.SelectedMapping.DMX;

			// The search starts just past the selected item, or at 0 with no selection; for
			// example, an item at 10 with size 3 gives 13.
			if (AppContext.SelDMXItem == null)
				addr = 0;
			else
				addr = AppContext.SelDMXItem.Address + AppContext.SelDMXItem.Size;

			// Scans upward for the first address where three channels are free; if none is found,
			// addr ends at 512.
			for (; addr < 512; addr++)
			{
				if (dmxItemsList.IsAddressRangeFree(addr, 3, null))
					break;
			}

			// Returns without inserting when the scan reached 509 or beyond, including when it
			// found nothing.
			if(addr >= (512 - 3))
				return;


			var dmxItemToAdd = new DmxOutput(AppContext.SelectedStrip.Id, 0)
				               {
					               Address = addr
				               };

			// Clears the selection, inserts, then selects the index equal to the item count read
			// before the insert runs, which is the new item's index if it lands at the end.
			WindowContext.ExecuteCommand(
			                             new CompositeCommand(
			                                                  new SelectDmxItemAction(-1),
			                                                  new InsertDmxItemAction(
			                                                   dmxItemToAdd),
			                                                  new SelectDmxItemAction(
			                                                                          dmxItemsList.Items
				                                                                          .Count),
			                                                  true,
			                                                  "Insert " + AppContext.SelectedStrip.Name + " to DMX"),
			                             false);
		}
	}

	private void
	removeDMXUC_OnClick(object? sender, RoutedEventArgs args)
	{
		using (LockManager.Instance.WriteLock())
		{
			// Removal, together with clearing the DMX, strip, segment and general selection, runs
			// as one composite command.
			WindowContext.ExecuteCommand(
			                             new CompositeCommand(
			                                                  new SelectDmxItemAction(
				                                                   -1),
			                                                  new RemoveDmxItemCommand(
			                                                   AppContext.SelDMXItem.Address),
			                                                  new StripIndexArg(-1),
			                                                  new SelectSegmentCommand(GridCell.Invalid()),
			                                                  new ClearSelectionCommand(),
			                                                  true,
			                                                  "Remove DMX item"),
			                             false);
		}
	}

	private void
	colorBalanceButton_OnClick(
		object? sender,
		RoutedEventArgs args)
	{
		ColorBalanceSet cbMapping;
		ColorBalanceWindow cbWindow;

		using (LockManager.Instance.WriteLock())
		{
			cbMapping = AppContext.WEMapping.ColorBalances;

			cbWindow = new ColorBalanceWindow(
			                                  cbMapping,
			                                  AppContext.Workspace.GetColorPalette(
			                                   new ColorBalanceRef(AppContext.SelDMXItem)));

			// The dialog's edit is not applied here; colorBalancesWindow_Saved runs the saved
			// command under the write lock.
			cbWindow.Saved += colorBalancesWindow_Saved;

			cbWindow.OpenDialog(ApplicationController.GetInstance().Context.PrevLastOpenedWindow, true);
			CenterDialogInParent(cbWindow);
		}
	}


	private void
	colorBalancesWindow_Saved(IEditCommand cmd)
	{
		using (LockManager.Instance.WriteLock())
		{
			WindowContext.ExecuteCommand(cmd, true);
		}
	}


	private void
	dmxAddrNumUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
	{
		DmxOutput dmxItem;
		DmxMapping dmxItemsList;
		using (LockManager.Instance.WriteLock())
		{
			dmxItem = AppContext.SelDMXItem;

			if (dmxItem == null)
				return;

			dmxItemsList = AppContext.SelectedMapping.DMX;

			if (e.NewValue == null)
				return;

			// The spinner value is one-based, so 1 maps to address 0.
			int dmxAddr = (int)e.NewValue.Value - 1;

			// Clamps the address so all channels fit below 512; for example, 4 channels limit it
			// to 508.
			MathUtils.PutToRange(ref dmxAddr, 0, 512 - dmxItem.OutputChannels.Channels.Count);

			// Passing the item itself keeps its own current range from counting as occupied.
			if (!dmxItemsList.IsAddressRangeFree(dmxAddr, dmxItem.OutputChannels.Channels.Count, dmxItem))
				return;

			// An unchanged address issues no move command.
			if (dmxItem.Address == dmxAddr)
				return;

			WindowContext.ExecuteCommand(new MoveDmxItemAction(dmxItem.Address, dmxAddr), false);
		}
	}
}
