/*
 * An undoable edit command that moves one LED output of the selected Ethernet mapping from one
 * index to another. Execute blacks out every LED of the output, moves it, asks rendering to jump
 * and refreshes an open mapping view. InvExecute works out where the output ended up and moves it
 * back the same way. Copy and Clone carry over only the two indices.
 */
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed class MoveOutputCommand : CommandBase2
{
	/// <summary>
	/// -1 marks an index that is not set; Clear brings both back to it.
	/// </summary>
	private int mOutputFrom = -1;
	private int mOutputTo = -1;

	public MoveOutputCommand()
	{
	}
	public MoveOutputCommand(int aFrom, int aTo)
	{
		mOutputFrom = aFrom;
		mOutputTo = aTo;
	}

	public override string TypeName => "MoveMEOutput";

	public override ActionKind ActionType => ActionKind.Edit;

	public override string GenerateDescription(MainViewModel aSender)
	{
		EthernetMapping? selectedMapping = aSender.SelectedMapping.Ethernet;
		LedOutput? output = selectedMapping.Outputs[mOutputFrom];
		return $"Move {output.Title}";

	}

	public override void Clear()
	{
		mOutputFrom = -1;
		mOutputTo = -1;
	}

	public override void Copy(CommandBase2 aFrom)
	{
		Clear();

		MoveOutputCommand? from = (MoveOutputCommand)aFrom;
		mOutputFrom = from.mOutputFrom;
		mOutputTo = from.mOutputTo;
	}

	public override CommandBase2 Clone()
	{
		var cmd = new MoveOutputCommand();
		cmd.Copy(this);
		return cmd;
	}


	public override void Execute(MainViewModel aSender)
	{
		EthernetMapping? selectedMapping = aSender.SelectedMapping.Ethernet;
		var j = 0;
		LedOutput? output = selectedMapping.Outputs[mOutputFrom];
		// The LED counts of all strips are added up, so the blackout covers the whole output from
		// LED 0 to j.
		foreach (var strip in output.Strips)
			j += strip.LEDsCount;
		selectedMapping.QueueBlackout(mOutputFrom, 0, j);
		selectedMapping.MoveOutput(output, mOutputTo);
		aSender.RenderingMachine.JumpIfNeeded(450);

		ShellWindow? m = aSender.NewShellWindow;
		if (m != null)
		{
			if (m.ActiveView is MappingView view)
			{
				view.Refresh();
			}
		}
	}

	public override void InvExecute(MainViewModel aSender)
	{
		EthernetMapping? selectedMapping = aSender.SelectedMapping.Ethernet;
		// A forward move leaves the output one slot before mOutputTo, and a backward move needs a
		// target one past mOutputFrom: from 2 to 5 is undone as 4 to 2, and from 5 to 2 as 2 to 6.
		var oldPos = mOutputFrom < mOutputTo ? mOutputTo - 1 : mOutputTo;
		var newPos = oldPos < mOutputFrom ? mOutputFrom + 1 : mOutputFrom;
		LedOutput? output = selectedMapping.Outputs[oldPos];
		var j = 0;
		foreach (OutputStrip? strip in output.Strips)
			j += strip.LEDsCount;
		selectedMapping.QueueBlackout(oldPos, 0, j);
		selectedMapping.MoveOutput(output, newPos);
		aSender.RenderingMachine.JumpIfNeeded(450);

		ShellWindow? m = aSender.NewShellWindow;
		if (m != null)
		{
			if (m.ActiveView is MappingView view)
			{
				view.Refresh();
			}
		}
	}

	/// <summary>
	/// This command never reports a match with another command.
	/// </summary>
	public override bool CompareProperty(CommandBase2 aCmd)
	{
		return false;
	}
}
