/*
 * Undoable command that turns the grid display off and restores its earlier on/off state on undo.
 * RememberOrigValue records GridsEnabled, Execute sets it to false, and InvExecute writes the
 * recorded value back. That value is false if nothing was recorded or after Clear. In both
 * directions, the new-shell mapping view is refreshed when it is active; otherwise the open legacy
 * mapping window is updated and redrawn.
 */
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed class TurnOffGridsAction : CommandBase2
{
	private bool wasGridsEnabled;

	public override string TypeName => "TurnOffGrids";

	public override ActionKind ActionType => ActionKind.Edit;

	public override string GenerateDescription(MainViewModel acontext)
	{
		return "Turn Off grids";
	}

	public override void Clear()
	{
		wasGridsEnabled = false;
	}

	public override void Copy(CommandBase2 aaction)
	{
		Clear();
		TurnOffGridsAction source = (TurnOffGridsAction)aaction;
		wasGridsEnabled = source.wasGridsEnabled;
	}

	/// <summary>
	/// Copy carries wasGridsEnabled over, so the clone undoes to the same state.
	/// </summary>
	public override CommandBase2 Clone()
	{
		TurnOffGridsAction clone = new TurnOffGridsAction();
		clone.Copy(this);
		return clone;
	}

	public override void Execute(MainViewModel acontext)
	{
		ShellWindow newShellWindow = acontext.NewShellWindow;
		if (newShellWindow != null)
		{
			MappingView mappingView = newShellWindow.ActiveView as MappingView;
			if (mappingView != null)
			{
				acontext.WEGrids.GridsEnabled = false;
				mappingView.Refresh();
				return;
			}
		}
		// On this path the flag changes even when no legacy mapping window is open; only the
		// redraw depends on finding one.
		acontext.WEGrids.GridsEnabled = false;
		LSS.GUI.Mapping.MappingWindow mappingWindow = acontext.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
		if (mappingWindow != null)
		{
			LSS.GUI.Mapping.StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;
			mappingWindow.UpdateControls();
			stripEditor.Redraw();
		}
	}

	public override void InvExecute(MainViewModel acontext)
	{
		ShellWindow newShellWindow = acontext.NewShellWindow;
		if (newShellWindow != null)
		{
			MappingView mappingView = newShellWindow.ActiveView as MappingView;
			if (mappingView != null)
			{
				acontext.WEGrids.GridsEnabled = wasGridsEnabled;
				mappingView.Refresh();
				return;
			}
		}
		// Same fallback as Execute: the recorded state is restored whether or not a legacy mapping
		// window is found.
		acontext.WEGrids.GridsEnabled = wasGridsEnabled;
		LSS.GUI.Mapping.MappingWindow mappingWindow = acontext.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
		if (mappingWindow != null)
		{
			LSS.GUI.Mapping.StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;
			mappingWindow.UpdateControls();
			stripEditor.Redraw();
		}
	}

	public override void RememberOrigValue(MainViewModel acontext)
	{
		wasGridsEnabled = acontext.WEGrids.GridsEnabled;
	}
}
