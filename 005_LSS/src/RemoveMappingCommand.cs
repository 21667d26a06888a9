/*
 * Undoable command that deletes one strip, addressed by a row/column GridCell, from an Ethernet
 * mapping's outputs and can put it back. RememberOrigValue has to run before Execute so that a
 * clone of the strip is stored for InvExecute. GetMapping resolves the target mapping again on
 * each call. Both directions refresh the active MappingView when the shell window shows one.
 */
global using RemoveStripCommand = RemoveMappingCommand;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed class RemoveMappingCommand : CommandBase2
{
	private OutputStrip removedStrip;

	/// <summary>
	/// -1 selects the currently selected mapping in GetMapping; any other value indexes
	/// WEMapping.NetMappings.
	/// </summary>
	private int netMappingIndex = -1;

	private GridCell cell = GridCell.CreateEmpty();

	public RemoveMappingCommand()
	{
	}

	public RemoveMappingCommand(GridCell _cell)
	{
		cell = _cell;
	}

	public RemoveMappingCommand(int _netMappingIndex, GridCell _cell)
	{
		netMappingIndex = _netMappingIndex;
		cell = _cell;
	}

	public override string TypeName
	{
		get
		{
			return "RemoveMEObject";
		}
	}

	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.Edit;
		}
	}

	/// <summary>
	/// Reads the strip at cell, so it only works while that strip is still in place, that is before
	/// Execute.
	/// </summary>
	public override string GenerateDescription(MainViewModel viewModel)
	{
		EthernetMapping mapping = GetMapping(viewModel);
		OutputStrip strip = mapping.StripAt(cell);
		string title = strip.Title;
		return "Remove " + title;
	}

	public override void Clear()
	{
		netMappingIndex = -1;
		cell.Reset();
		removedStrip = null;
	}

	public override void Copy(CommandBase2 source)
	{
		Clear();
		RemoveMappingCommand other = (RemoveMappingCommand)source;
		netMappingIndex = other.netMappingIndex;
		cell = other.cell;
		removedStrip = other.removedStrip;
	}

	public override CommandBase2 Clone()
	{
		RemoveMappingCommand command = new RemoveMappingCommand();
		command.Copy(this);
		return command;
	}

	public override void Execute(MainViewModel viewModel)
	{
		EthernetMapping mapping = GetMapping(viewModel);
		LedOutput output = mapping.Outputs[cell.Row];
		OutputStrip strip = output.Strips[cell.Column];
		// Sums the LED counts of all strips on this output. With strips of 10, 20 and 30 LEDs and
		// the 20 being removed, total is 60 and the blackout range passed is 40 to 60, the tail
		// past the new combined length of 40.
		int total = 0;
		foreach (OutputStrip item in output.Strips)
		{
			total += item.LEDsCount;
		}
		mapping.QueueBlackout(cell.Row, total - strip.LEDsCount, total);
		output.RemoveStrip(cell.Column);
		viewModel.RenderingMachine.kap(450);
		ShellWindow shellWindow = viewModel.NewShellWindow;
		if (shellWindow != null)
		{
			MappingView mappingView = shellWindow.ActiveView as MappingView;
			if (mappingView != null)
			{
				mappingView.Refresh();
			}
		}
	}

	public override void InvExecute(MainViewModel viewModel)
	{
		EthernetMapping mapping = GetMapping(viewModel);
		LedOutput output = mapping.Outputs[cell.Row];
		// Inserts a clone rather than removedStrip itself, so the stored copy stays unchanged and
		// can be inserted again on a later undo; removedStrip is only set by RememberOrigValue.
		OutputStrip strip = removedStrip.Clone();
		output.InsertStrip(cell.Column, strip);
		ShellWindow shellWindow = viewModel.NewShellWindow;
		if (shellWindow != null)
		{
			MappingView mappingView = shellWindow.ActiveView as MappingView;
			if (mappingView != null)
			{
				mappingView.Refresh();
			}
		}
	}

	public override void RememberOrigValue(MainViewModel viewModel)
	{
		EthernetMapping mapping = GetMapping(viewModel);
		removedStrip = mapping.StripAt(cell).Clone();
	}

	private EthernetMapping GetMapping(MainViewModel viewModel)
	{
		if (netMappingIndex == -1)
		{
			return viewModel.SelectedMapping.Ethernet;
		}
		return viewModel.WEMapping.NetMappings[netMappingIndex].Ethernet;
	}
}
