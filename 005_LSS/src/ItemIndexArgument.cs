/// <summary>
/// Undoable command that removes one example from the workspace example list at a stored index.
/// `Execute` keeps the removed example so that `InvExecute` can insert it back at the same index.
/// `Copy` duplicates that kept example instead of sharing it. `_index` is -1 after the
/// parameterless constructor or `Clear`, so it must be set through the int constructor or `Copy`
/// before `Execute`, which indexes `ExampleList` directly.
/// </summary>
public sealed class ItemIndexArgument : IEditCommand
{
	#region Private Members
	private ExampleWorkspaceItem _example;
	private int _index = -1;
	#endregion

	#region Constructors
	public ItemIndexArgument()
	{
	}

	public ItemIndexArgument(int index)
	{
		_index = index;
	}
	#endregion

	#region Properties
	public override string TypeName
	{
		get { return "RemoveExampleListItem"; }
	}

	public override ActionKind ActionType
	{
		get { return ActionKind.Edit; }
	}
	#endregion

	public override string GenerateDescription(ActionContext mCapsule)
	{
		return "Remove example list item";
	}
		
	#region Methods

	public override void Clear()
	{
		 _index = -1;
		 _example = null;
	}

	public override void Copy(IEditCommand aRhs)
	{
		Clear();
		ItemIndexArgument rhs = (ItemIndexArgument)aRhs;
		 _index = rhs._index;
		 _example = (rhs._example != null) ? rhs._example.Duplicate() : null;
	}

	public override IEditCommand Clone()
	{
		ItemIndexArgument newAction = new ItemIndexArgument();
		newAction.Copy(this);
		return newAction;
	}

	public override void Execute(ActionContext mCapsule)
	{
		_example = mCapsule.WEExamples.ExampleList[_index];
		mCapsule.WEExamples.RemoveExampleAt(_index);
	}

	public override void InvExecute(ActionContext mCapsule)
	{
		mCapsule.WEExamples.InsertExample(_index, _example);
	}
	#endregion
}
