/*
 * Shows one color balance preset as a list item and removes it on request. The remove button first
 * checks, under the lock manager's write lock, whether any video scene or scene element refers to
 * the preset's list index. If one does, it asks for confirmation in a modal Yes/No box. Removal
 * builds one composite command that clears references to the preset, runs a ColorBalanceCopy
 * command for its index and moves higher indices down by one. It covers video scenes or output
 * strips, depending on which address the window model holds.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using DynamicData;
using LSS.Data.Scenes.VideoScenes;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

namespace LSS.GUI.VideoScenes;

public partial class CBConfigurationsListItemUC : ChildWidget
{
	public CBConfigurationsListItemUC()
	{
		this.InitializeComponent();
		this.UpdateControls();
	}

	/// <summary>
	/// Writes that come through the property system take the write lock before assigning, and
	/// binding defaults to one-way.
	/// </summary>
	public static readonly DirectProperty<CBConfigurationsListItemUC, ColorBalancePreset> ColorBalanceProperty =
		AvaloniaProperty.RegisterDirect<CBConfigurationsListItemUC, ColorBalancePreset>(
			nameof(ColorBalance),
			o => o.ColorBalance,
			(o, v) =>
			{
				using var l = LockManager.Instance.WriteLock();
				o.ColorBalance = v;
			},
			defaultBindingMode: Avalonia.Data.BindingMode.OneWay  
		);

	private ColorBalancePreset? colorBalance;
	public ColorBalancePreset ColorBalance
	{
		get => colorBalance;
		set
		{
			// An equal value returns early, so no change is raised and UpdateControls is not
			// called.
			if (colorBalance == value)
				return;

			SetAndRaise(ColorBalanceProperty, ref this.colorBalance, value);
			UpdateControls();
		}
	}

	public ColorBalanceWindow? ColorBalanceWindow => ParentWindow as ColorBalanceWindow;
	/// <summary>
	/// Works only when the control sits in a ColorBalanceWindow; otherwise ColorBalanceWindow is
	/// null and this access throws.
	/// </summary>
	public ColorBalanceWindowModel ColorBalanceWindowModel => ColorBalanceWindow.ColorBalanceWindowModel;

	public override void UpdateControls()
	{ }

	private async void removeButton_OnClick(object? sender, RoutedEventArgs args)
	{    
		bool isUsed;
		// The usage check reads shared scene data under the write lock, and the lock is released
		// before the dialog is awaited, so it is not held while the user decides.
		using (var l = LockManager.Instance.WriteLock())
		{
			isUsed = this.IsUsed(colorBalance!);
		}

		if (isUsed)
		{
			var eb = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
			{
				ContentTitle = "",
				ContentMessage = $"Color balance is used in some video element or scene.\nDo you really want to remove it?",
				ButtonDefinitions = ButtonEnum.YesNo,
				Icon = MsBox.Avalonia.Enums.Icon.None,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico"))),
			});

			var result = await eb.ShowWindowDialogAsync(ParentWindow!);

			using (var l = LockManager.Instance.WriteLock())
			{
				if (result == ButtonResult.No)
					return;
			}
		}
			
		// Reached when the preset is unused or the user answered Yes.
		using var l1 = LockManager.Instance.WriteLock();
		RemoveColorBalance(colorBalance!);
	}

	private void RemoveColorBalance(ColorBalancePreset colorBalance)
	{
		// Only one branch runs, and a set video element address takes precedence; with neither
		// address set, nothing is removed.
		if (ColorBalanceWindowModel.VideoElementAddr != VideoElementRef.Unset)
		{
			var cm = new CompositeCommand(true, "Change video color balance");

			var index = ColorBalanceWindowModel.ColorBalances.Items.IndexOf(colorBalance);

			cm.Commands.Add(new ColorBalanceSelectCommand((ColorBalancePreset.RgbColor)(-1)));

			var scenes = new List<VideoScene>();

			foreach (var bank in AppContext.WEBanks.Banks)
				foreach (var scene in bank.Scenes)
				{
					if (scene is not VideoScene)
						continue;

					scenes.Add(scene as VideoScene);
				}

			// Maps each reference above the removed index to its new value; Dictionary.Add throws
			// if the same VCS is reached twice.
			var dict = new Dictionary<ColorAdjustment, int>();

			foreach (var scene in scenes)
			{
				if (scene.VCS.ColorBalanceIndex == index)
				{
					cm.Commands.Add(new SetColorBalanceAction(AppContext.Workspace.GetVCSAddr(scene.VCS), 0));
				}
				else if (index < scene.VCS.ColorBalanceIndex)
				{
					dict.Add(scene.VCS, scene.VCS.ColorBalanceIndex - 1);
					// Example: when index 2 is removed, a VCS at 4 is set to 0 here and, after the
					// ColorBalanceCopy command, to 3. One at 2 stays at 0, and one at 1 is left
					// alone.
					cm.Commands.Add(new SetColorBalanceAction(AppContext.Workspace.GetVCSAddr(scene.VCS), 0));
				}

				foreach (var element in scene.Elements)
				{
					if (element.VCS.ColorBalanceIndex == index)
					{
						cm.Commands.Add(new SetColorBalanceAction(AppContext.Workspace.GetVCSAddr(element.VCS), 0));
					}
					else if (index < element.VCS.ColorBalanceIndex)
					{
						dict.Add(element.VCS, element.VCS.ColorBalanceIndex - 1);
						cm.Commands.Add(new SetColorBalanceAction(AppContext.Workspace.GetVCSAddr(element.VCS), 0));
					}
				}
			}

			cm.Commands.Add(new ColorBalanceCopy(ColorBalanceWindowModel.ColorBalances, index));

			// The moved-down indices are applied only after the ColorBalanceCopy command, so they
			// match the list as it stands after that step.
			foreach (var kv in dict)
				cm.Commands.Add(new SetColorBalanceAction(AppContext.Workspace.GetVCSAddr(kv.Key), kv.Value));


			WindowContext.ExecuteCommand(cm, true);
		}
		else if (ColorBalanceWindowModel.OutputStripAddr != ElementKey.Empty())
		{
			var cm = new CompositeCommand(true, "Change color balance");

			var index = ColorBalanceWindowModel.ColorBalances.Items.IndexOf(colorBalance);

			cm.Commands.Add(new ColorBalanceSelectCommand((ColorBalancePreset.RgbColor)(-1)));

			// Collects a ref for every strip of each Ethernet output and every DMX item in all net
			// mappings, then follows the same zero-then-shift pattern as the video branch.
			var strips = new List<ColorBalanceRef>();

			foreach (var net in AppContext.WEMapping.NetMappings)
			{
				foreach (var output in net.Ethernet.Outputs)
				{
					foreach (var strip in output.Strips)
						strips.Add(new ColorBalanceRef(strip));
				}

				foreach (var sector in net.DMX.Items)
					strips.Add(new ColorBalanceRef(sector));
			}

			var dict = new Dictionary<ColorBalanceRef, int>();

			foreach (var strip in strips)
			{
				if (strip.GetColorBalanceIndex() == index)
				{
					cm.Commands.Add(new SetColorBalanceAction(AppContext.Workspace.FindLocation(strip), 0));
				}
				else if (index < strip.GetColorBalanceIndex())
				{
					dict.Add(strip, strip.GetColorBalanceIndex() - 1);
					cm.Commands.Add(new SetColorBalanceAction(AppContext.Workspace.FindLocation(strip), 0));
				}
			}

			cm.Commands.Add(new ColorBalanceCopy(ColorBalanceWindowModel.ColorBalances, index));

			foreach (var kv in dict)
				cm.Commands.Add(new SetColorBalanceAction(AppContext.Workspace.FindLocation(kv.Key), kv.Value));


			WindowContext.ExecuteCommand(cm, true);
		}
	}

	private bool IsUsed(ColorBalancePreset colorBalance)
	{
		// Usage is judged by list position, not by the preset object, and only video scenes and
		// their elements are checked, not output strips.
		int index = ColorBalanceWindowModel.ColorBalances.Items.IndexOf(colorBalance);
	
		var scenes = new List<VideoScene>();

		foreach (var bank in AppContext.WEBanks.Banks)
			foreach (var scene in bank.Scenes)
			{
				if (scene is not VideoScene)
					continue;

				scenes.Add(scene as VideoScene);
			}

		foreach (var scene in scenes)
		{
			// Returns at the first match, so the rest of the scenes are not scanned.
			if (scene.VCS.ColorBalanceIndex == index)
				return true;

			foreach (var element in scene.Elements)
			{
				if (element.VCS.ColorBalanceIndex == index)
					return true;
			}
		}

		return false;
	}

}
