/*
 * Undoable edit that overwrites the entry at a fixed index of context.WEExamples.ExampleList with
 * a copy held by the command. Execute and InvExecute write into the existing list entry in place
 * through CopyFrom, so the list keeps the same object references. InvExecute needs
 * RememberOrigValue to have stored the current entry first.
 */
#nullable enable

public sealed class ChangeExampleObjectCommand : IEditCommand
{
	private ExampleWorkspaceItem _Value = null!;
	private ExampleWorkspaceItem _OrigValue = null!;
	/// <summary>
	/// Index into ExampleList; it stays -1 until the two-argument constructor or Copy sets it.
	/// </summary>
	private int _ListPosition = -1;

	public ChangeExampleObjectCommand() { }
	public ChangeExampleObjectCommand(int listPosition, ExampleWorkspaceItem value)
	{
		_ListPosition = listPosition;
		_Value = value.Duplicate();
	}

	public override string TypeName => "ChangeExampleWorkspaceObject";
	public override ActionKind ActionType => ActionKind.Edit;
	public override string GenerateDescription(ActionContext context)
	{
		return "Change object";
	}

	public override void Clear()
	{
		_Value = null!;
		_OrigValue = null!;
	}
	public override void Copy(IEditCommand actionObj)
	{
		Clear();
		var obj = (ChangeExampleObjectCommand)actionObj;
		_ListPosition = obj._ListPosition;
		_Value = obj._Value.Duplicate();
		// _OrigValue stays null until RememberOrigValue runs, and a null source is carried over as
		// null.
		_OrigValue = obj._OrigValue != null ? obj._OrigValue.Duplicate() : null!;
	}
	public override IEditCommand Clone()
	{
		var obj = new ChangeExampleObjectCommand();
		obj.Copy(this);
		return obj;
	}
	public override void Execute(ActionContext context)
	{
		context.WEExamples.ExampleList[_ListPosition].CopyFrom(_Value);
	}
	public override void InvExecute(ActionContext context)
	{
		context.WEExamples.ExampleList[_ListPosition].CopyFrom(_OrigValue);
	}

	public override void RememberOrigValue(ActionContext context)
	{
		_OrigValue = context.WEExamples.ExampleList[_ListPosition].Duplicate();
	}
	public override bool CopyOrigValue(IEditCommand actionObj)
	{
		var obj = (ChangeExampleObjectCommand)actionObj;
		_OrigValue = obj._OrigValue != null ? obj._OrigValue.Duplicate() : null!;
		return true;
	}

	public override bool CompareProperty(IEditCommand actionObj)
	{
		// Any command with the same TypeName matches; list position and values are not compared.
		if (actionObj.TypeName != TypeName)
			return false;
		return true;
	}
}
