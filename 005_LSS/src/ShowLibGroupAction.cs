global using MoveGroupDownCommand = ShowLibGroupAction;
using LSS.ExceptionHandler;
using LSS.GUI.NewDesign.Shell;

// Show library group : show one group in the preset library view.
public sealed class ShowLibGroupAction : CommandBase2
{
	/* index of the preset library group that has to be */
	/* auto shown in the preset library view */
	private int FGroupID = -1;

	public ShowLibGroupAction()
	{
	}

	public ShowLibGroupAction(int value)
	{
		FGroupID = value;
	}

	public override string TypeName
	{
		get
		{
			return "ShowLibGroup";
		}
	}

	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.EditLibrary;
		}
	}

	/// <summary>
	/// -1 means no group is selected.
	/// </summary>
	public override void Clear()
	{
		FGroupID = -1;
	}

	public override void Copy(CommandBase2 src)
	{
		Clear();
		var action = (ShowLibGroupAction)src;
		FGroupID = action.FGroupID;
	}

	public override CommandBase2 Clone()
	{
		var clone = new ShowLibGroupAction();
		clone.Copy(this);
		return clone;
	}

	/// <summary>
	/// FGroupID must be a valid index into library.Groups. The group is only marked as expanded
	/// here.
	/// </summary>
	public override void Execute(MainViewModel context)
	{
		AnimationLibrary2 library = context.Library;
		library.Groups[FGroupID].IsExpandedControl = true;

		var shell = context.NewShellWindow;
		// The new shell refreshes just its active view. Without it, the last opened old-style
		// window updates its controls.
		if (shell != null)
		{
			shell.ActiveView?.Refresh();
		}
		else
		{
			var window = context.LastOpenedWindow;
			window?.UpdateControls();
		}
	}
}
