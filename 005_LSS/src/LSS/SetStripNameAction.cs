/*
 * Undoable rename of the LED strip at stripIndex in the workspace strip list. RememberOrigValue
 * saves the current name into oldName, Execute writes newName, and InvExecute writes oldName back.
 * Both Execute and InvExecute refresh the mapping view when it is the new shell window's active
 * view. CompareProperty matches commands of the same type and strip index.
 */
global using RenameStripCommand = LSS.SetStripNameAction;
global using SetStripNameAction = LSS.SetStripNameAction;
using System.Collections.Generic;


namespace LSS;

/// <summary>
/// Provides undo and redo for renaming a LED strip.
/// </summary>
[ByteMarker(1)]
[ByteTag(0)]
public sealed class SetStripNameAction : CommandBase2
{
	private int stripIndex;

	private string newName;

	private string oldName;

	/// <summary>
	/// Leaves stripIndex at 0 and both names null until Copy sets them.
	/// </summary>
	public SetStripNameAction() { }

	public SetStripNameAction(int stripIndex, string newName)
	{
		this.stripIndex = stripIndex;
		this.newName = newName;
	}

	public override string TypeName => "SetStripName";

	public override ActionKind ActionType { get; } = ActionKind.Edit;

	public override string GenerateDescription(MainViewModel mainViewModel)
	{
		return "Set strip name " + newName;
	}

	public override void Clear()
	{
		stripIndex = -1;
		newName = "";
		oldName = "";
	}

	public override void Copy(CommandBase2 rAction)
	{
		Clear();
		SetStripNameAction other = (SetStripNameAction)rAction;
		stripIndex = other.stripIndex;
		newName = other.newName;
		oldName = other.oldName;
	}

	public override CommandBase2 Clone()
	{
		SetStripNameAction copy = new SetStripNameAction();
		copy.Copy(this);
		return copy;
	}

	public override void Execute(MainViewModel mainViewModel)
	{
		IList<LedStrip> lEDStrips = mainViewModel.WEStrips.LEDStrips;
		lEDStrips[stripIndex].Name = newName;
		// Nothing is refreshed when there is no new shell window or when another view is active.
		if (mainViewModel.NewShellWindow != null)
		{
			LSS.GUI.NewDesign.Mapping.MappingView mappingView = mainViewModel.NewShellWindow.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
			if (mappingView != null)
			{
				mappingView.Refresh();
			}
		}
	}

	public override void InvExecute(MainViewModel mainViewModel)
	{
		IList<LedStrip> lEDStrips = mainViewModel.WEStrips.LEDStrips;
		lEDStrips[stripIndex].Name = oldName;
		if (mainViewModel.NewShellWindow != null)
		{
			LSS.GUI.NewDesign.Mapping.MappingView mappingView = mainViewModel.NewShellWindow.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
			if (mappingView != null)
			{
				mappingView.Refresh();
			}
		}
	}

	public override bool CompareProperty(CommandBase2 rAction)
	{
		if (rAction.TypeName != TypeName)
		{
			return false;
		}
		SetStripNameAction other = (SetStripNameAction)rAction;
		if (other.stripIndex != stripIndex)
		{
			return false;
		}
		return true;
	}

	public override void RememberOrigValue(MainViewModel mainViewModel)
	{
		IList<LedStrip> lEDStrips = mainViewModel.WEStrips.LEDStrips;
		oldName = lEDStrips[stripIndex].Name;
	}

	public override bool CopyOrigValue(CommandBase2 rAction)
	{
		// Unlike CompareProperty, this makes no type or index check, so the argument must be a
		// SetStripNameAction or the cast throws.
		SetStripNameAction other = (SetStripNameAction)rAction;
		oldName = other.oldName;
		return true;
	}
}
