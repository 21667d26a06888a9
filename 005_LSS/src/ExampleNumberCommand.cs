/*
 * Undoable edit of the example workspace's double number. RememberOrigValue stores the current
 * value in fPrevNumber; Execute then writes fNewNumber, and InvExecute writes fPrevNumber back.
 * Both refresh the example panel only when a MappingWindow is open. CopyOrigValue takes the
 * previous value from another instance, and CompareProperty matches on type name alone.
 */
global using ExampleDoubleNumberAction = ExampleNumberCommand;
using LSS.GUI.Mapping;
using LSS.DevExamples.GUI.Examples;

public sealed partial class ExampleNumberCommand : IEditCommand
{
	double fNewNumber;
	/// <summary>
	/// Stays 0 until RememberOrigValue runs, so undoing without that call restores 0.
	/// </summary>
	double fPrevNumber;

	public ExampleNumberCommand()
	{
	}

	public ExampleNumberCommand( double newNumber)
	{
		fNewNumber = newNumber;
	}
	public override string TypeName { get { return "ChangeExampleDoubleNumber"; } }

	public override ActionKind ActionType { get { return ActionKind.Edit; } }


	public override string GenerateDescription( ActionContext context)
	{
		return $"Set example double number \"{fNewNumber}\"";
	}

	public override void Clear()
	{
		fNewNumber = 0;
		fPrevNumber = 0;
	}

	public override void Copy( IEditCommand pAction)
	{
		Clear();
		ExampleNumberCommand otherTyped = (ExampleNumberCommand)pAction;
		fNewNumber = otherTyped.fNewNumber;
		fPrevNumber = otherTyped.fPrevNumber;
	}

	/// <summary>
	/// Create a copy of this object.
	/// </summary>
	/// <returns></returns>
	public override IEditCommand Clone()
	{
		ExampleNumberCommand result = new ExampleNumberCommand();
		result.Copy(this);
		return result;
	}

	public override void Execute( ActionContext context)
	{
		context.WEExamples.ExampleWorkspaceObject.ExampleDoubleNumber = fNewNumber;
		// The workspace value is already set at this point, so with no MappingWindow open only the
		// panel refresh is skipped.
		if ( context.FindOpenedWindowByType( typeof( MappingWindow)) is MappingWindow mapWnd)
		{
			ExampleUC uc = mapWnd.ExampleDockWindow.UC;
			uc.UpdateControls();
		}
	}

	/// <summary>
	/// Execute the reverse action.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void InvExecute( ActionContext context)
	{
		context.WEExamples.ExampleWorkspaceObject.ExampleDoubleNumber = fPrevNumber;
		if ( context.FindOpenedWindowByType( typeof( MappingWindow)) is MappingWindow mapWnd)
		{
			ExampleUC uc = mapWnd.ExampleDockWindow.UC;
			uc.UpdateControls();
		}

	}

	public override void RememberOrigValue( ActionContext context)
	{
		fPrevNumber = context.WEExamples.ExampleWorkspaceObject.ExampleDoubleNumber;
	}
	public override bool CopyOrigValue( IEditCommand pAction)
	{
		ExampleNumberCommand otherTyped = (ExampleNumberCommand)pAction;
		fPrevNumber = otherTyped.fPrevNumber;
		return true;
	}

	public override bool CompareProperty( IEditCommand pAction)
	{
		// Any command reporting "ChangeExampleDoubleNumber" matches, whatever its new number is.
		return pAction.TypeName == TypeName;
	}

}
