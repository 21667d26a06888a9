/// <summary>
/// Undoable edit that inserts one NetworkDevice into the workspace's WEMapping at a stored index
/// and, on undo, removes that same device again. Copy and Clone carry over the index and the device
/// reference, and Clear returns index to -1 and device to null.
/// </summary>
public sealed class InsertMappingCommand : CommandBase2
{
	private NetworkDevice device;

	private int index = -1;

	public InsertMappingCommand()
	{
	}

	public InsertMappingCommand(int _index, NetworkDevice _device)
	{
		index = _index;
		device = _device;
	}

	public override string TypeName => "InsertMapping";

	public override ActionKind ActionType => ActionKind.Edit;

	public override string GenerateDescription(MainViewModel _Context)
	{
		return "Insert Net Mapping";
	}

	public override void Clear()
	{
		index = -1;
		device = null;
	}

	public override void Copy(CommandBase2 _other)
	{
		Clear();
		// The cast throws InvalidCastException if _other is a different command type.
		InsertMappingCommand insertMapping = (InsertMappingCommand)_other;
		index = insertMapping.index;
		device = insertMapping.device;
	}

	public override CommandBase2 Clone()
	{
		InsertMappingCommand obj = new InsertMappingCommand();
		obj.Copy(this);
		return obj;
	}

	/// <summary>
	/// Puts the device into the workspace's mappings at the index.
	/// </summary>
	public override void Execute(MainViewModel context)
	{
		context.Workspace.WEMapping.InsertMapping(index, device);
	}

	public override void InvExecute(MainViewModel context)
	{
		// Undo removes by device rather than by index, so it relies on the same device object
		// still being in the mapping.
		context.Workspace.WEMapping.RemoveMapping(device);
	}
}
