/*
 * Undoable command that turns off grids and redraws the mapping display. RememberOrigValue must
 * run before Execute so that InvExecute can restore the earlier setting, and Clone copies only
 * that stored flag.
 */
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed class TurnOffGridsAction : IEditCommand
{
	private bool originalGridsEnabled;

	public override string TypeName => "TurnOffGrids";

	public override ActionKind ActionType => ActionKind.Edit;

	public override string GenerateDescription(ActionContext stateController)
	{
		return "Turn Off grids";
	}

	public override void Clear()
	{
		originalGridsEnabled = false;
	}

	public override void Copy(IEditCommand fromObject)
	{
		Clear();
		TurnOffGridsAction action = (TurnOffGridsAction)fromObject;
		originalGridsEnabled = action.originalGridsEnabled;
	}

	public override IEditCommand Clone()
	{
		TurnOffGridsAction action = new TurnOffGridsAction();
		action.Copy(this);
		return action;
	}

	/// <summary>
	/// If the new shell's active view is a MappingView, only that view is refreshed. Otherwise an
	/// open MappingWindow is looked up, its controls are updated and its strip editor is redrawn.
	/// </summary>
	public override void Execute(ActionContext stateController)
	{
		ShellWindow newShellWindow = stateController.NewShellWindow;
		if (newShellWindow != null)
		{
			MappingView mappingView = newShellWindow.ActiveView as MappingView;
			if (mappingView != null)
			{
				stateController.WEGrids.GridsEnabled = false;
				mappingView.Refresh();
				return;
			}
		}
		stateController.WEGrids.GridsEnabled = false;
		MappingWindow mappingWindow = stateController.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
		StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;
		mappingWindow.UpdateControls();
		stripEditor.Redraw();
	}

	/// <summary>
	/// Restores the flag that RememberOrigValue stored, then refreshes the display the same way
	/// Execute does.
	/// </summary>
	public override void InvExecute(ActionContext stateController)
	{
		ShellWindow newShellWindow = stateController.NewShellWindow;
		if (newShellWindow != null)
		{
			MappingView mappingView = newShellWindow.ActiveView as MappingView;
			if (mappingView != null)
			{
				stateController.WEGrids.GridsEnabled = originalGridsEnabled;
				mappingView.Refresh();
				return;
			}
		}
		stateController.WEGrids.GridsEnabled = originalGridsEnabled;
		MappingWindow mappingWindow = stateController.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
		StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;
		mappingWindow.UpdateControls();
		stripEditor.Redraw();
	}

	public override void RememberOrigValue(ActionContext stateController)
	{
		originalGridsEnabled = stateController.WEGrids.GridsEnabled;
	}
}
