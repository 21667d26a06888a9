/*
 * Clears the scene selection in whichever SD card view is current, and can put it back as an
 * undoable command. Each method finds its target the same way: the active view of the new shell
 * window when that window exists, otherwise the last opened SD card window. If neither matches,
 * nothing happens. InvExecute reselects whatever RememberOrigValue last captured, so the capture
 * has to happen before Execute clears the selection.
 */
using Avalonia.Collections;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.SDCards;
using FenbeRa.Xml;

public sealed class UnselectAllScenesAction : CommandBase2
{
	/// <summary>
	/// Holds the selection captured by RememberOrigValue, which InvExecute hands back to
	/// SelectScenes.
	/// </summary>
	private readonly AvaloniaList<Scene> _selectedScenes = new AvaloniaList<Scene>();

	public UnselectAllScenesAction()
	{
		base.IncludeInStatistics = false;
	}

	public override string TypeName => "UnselectSDCardAllScenes";

	public override string DisplayName => "Unselect scenes";

	public override ActionKind ActionType => ActionKind.Select;

	public override CommandBase2 Clone()
	{
		UnselectAllScenesAction action = new UnselectAllScenesAction();
		action.Copy(this);
		return action;
	}

	public override string GenerateDescription(MainViewModel ctx)
	{
		return "Unselect all scenes";
	}

	public override void Execute(MainViewModel renderingContext)
	{
		ShellWindow newShellWindow = renderingContext.NewShellWindow;
		if (newShellWindow != null)
		{
			// If a shell window exists but its active view is not an SD card view, the else branch
			// is skipped, so the older window is not tried.
			if (((newShellWindow != null) ? newShellWindow.ActiveView : null) is LSS.GUI.NewDesign.SDCards.SDCardView sDCardView)
			{
				sDCardView.ViewModel.UnselectAllScenes();
			}
		}
		else if (renderingContext.LastOpenedWindow is SDCardWindow sDCardWindow)
		{
			sDCardWindow.SDCardWindowModel.UnselectAllScenes();
		}
	}

	public override void InvExecute(MainViewModel renderingContext)
	{
		ShellWindow newShellWindow = renderingContext.NewShellWindow;
		if (newShellWindow != null)
		{
			if (((newShellWindow != null) ? newShellWindow.ActiveView : null) is LSS.GUI.NewDesign.SDCards.SDCardView sDCardView)
			{
				sDCardView.ViewModel?.SelectScenes(_selectedScenes);
			}
		}
		else if (renderingContext.LastOpenedWindow is SDCardWindow sDCardWindow)
		{
			sDCardWindow.SDCardWindowModel.SelectScenes(_selectedScenes);
		}
	}

	public override void RememberOrigValue(MainViewModel ctx)
	{
		// Cleared first so that capturing again replaces the earlier snapshot instead of adding to
		// it.
		_selectedScenes.Clear();
		ShellWindow newShellWindow = ctx.NewShellWindow;
		if (newShellWindow != null)
		{
			if (((newShellWindow != null) ? newShellWindow.ActiveView : null) is LSS.GUI.NewDesign.SDCards.SDCardView sDCardView)
			{
				if (sDCardView.ViewModel != null)
				{
					foreach (Scene scene in sDCardView.ViewModel.SelectedScenes)
					{
						_selectedScenes.Add(scene);
					}
				}
			}
		}
		else if (ctx.LastOpenedWindow is SDCardWindow sDCardWindow)
		{
			foreach (Scene scene in sDCardWindow.SDCardWindowModel.SelectedScenes)
			{
				_selectedScenes.Add(scene);
			}
		}
	}

	public override bool CompareProperty(CommandBase2 a)
	{
		// Any command with the same type name counts as equal, whatever scenes either one
		// captured.
		return a.TypeName == TypeName;
	}
}
