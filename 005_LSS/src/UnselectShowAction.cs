/*
 * Select-kind command, excluded from statistics, that unselects the show at a stored index in the
 * SD card view and selects it again on undo. Execute and InvExecute route through the shell's
 * active SDCardView when a shell window exists. Otherwise they go through the last opened window,
 * treated as an SDCardWindow. ExecuteCore updates the main opened window's controls and sets the
 * new main window's preview time. CompareProperty treats any two commands with the same TypeName
 * as equal.
 */
global using UnselectSdCardShowAction = UnselectShowAction;
global using UnSelectShow = UnselectShowAction;
using System;
using System.ComponentModel;
using LSS.GUI;
using FenbeRa.Xml;
using System.Collections.Generic;
using LSS.Data;
using LSS.GUI.SDCards;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.NewDesign.Shell;
using ReactiveUI;

// ==============================================================================
/// <summary>
/// Action for unselecting a show.
/// </summary>
[ByteMarker((byte)1)]
[ByteTag((byte)0)]
public sealed class UnselectShowAction :
	CommandBase2
{
	// ==============================================================================
	int _ShowIndex = -1;

	// ==============================================================================
	#region Constructors
	// ==============================================================================
	public UnselectShowAction()
	{
		IncludeInStatistics = false;
	}

	// ==============================================================================
	public UnselectShowAction(int showIndex)
	{
		IncludeInStatistics = false;
		_ShowIndex = showIndex;
	}

	// ==============================================================================
	#endregion


	// ==============================================================================
	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.Select;
		}
	}

	// ==============================================================================
	public override string TypeName
	{
		get
		{
			// The persisted type name differs from the class name; it matches the global alias
			// UnselectSdCardShowAction.
			return "UnselectSDCardShow";
		}
	}

	// ==============================================================================
	public override string DisplayName
	{
		get
		{
			return "Unselect show";
		}
	}

	// ==============================================================================
	public int ShowIndex
	{
		get { return this._ShowIndex; }
		set
		{
			// An unchanged value raises nothing. A change raises both properties because
			// ShowIndexReadonly is derived from the index.
			if (_ShowIndex == value)
				return;

			_ShowIndex = value;
			this.RaisePropertyChanged(nameof(ShowIndex));
			this.RaisePropertyChanged(nameof(ShowIndexReadonly));
		}
	}


	// ==============================================================================
	public int ShowIndexReadonly
	{
		// This is the one-based form of the index, so index 0 reads as 1 and the unset -1 reads as
		// 0.
		get { return _ShowIndex + 1; }
	}

	// ==============================================================================
	#region Generic Undo Methods
	// ==============================================================================
	public override void Clear()
	{
		base.Clear();

		_ShowIndex = -1;
	}


	// ==============================================================================
	public override void Copy(CommandBase2 srcObj)
	{
		// Base state is copied first, then the index. The source must be an UnselectShowAction,
		// since the as cast yields null otherwise.
		base.Copy(srcObj);

		UnselectShowAction src = srcObj as UnselectShowAction;

		this._ShowIndex = src._ShowIndex;
	}


	// ==============================================================================
	public override CommandBase2 Clone()
	{
		UnselectShowAction cmdUndo = new UnselectShowAction();
		cmdUndo.Copy(this);
		return cmdUndo;
	}


	// ==============================================================================
	public override string GenerateDescription(MainViewModel wEditor)
	{
		WEShows weShows = wEditor.WEShows;

		// The cast exposes the indexer. An index outside Shows throws ArgumentOutOfRangeException.
		return ((IReadOnlyList<ScenePreview>)weShows.Shows)[this._ShowIndex].Name;
	}
	
	// ==============================================================================
	public override void Execute(MainViewModel wEditor)
	{
		var shellWindow = wEditor.NewShellWindow;

		if (shellWindow != null)
		{
			// If the shell's active view is not an SDCardView, nothing is unselected and the
			// legacy window is not tried.
			var sdCardView = shellWindow?.ActiveView as SDCardView;

			if (sdCardView != null)
				sdCardView.ViewModel.UnselectShow(((IReadOnlyList<ScenePreview>)wEditor.WEShows.Shows)[_ShowIndex]);
		}
		else
		{
			// This requires the last opened window to be an SDCardWindow; otherwise the as cast
			// gives null.
			SDCardWindow sdCardWindow = wEditor.LastOpenedWindow as SDCardWindow;

			WEShows weShows = wEditor.WEShows;
			sdCardWindow.SDCardWindowModel.UnselectShow(((IReadOnlyList<ScenePreview>)weShows.Shows)[_ShowIndex]);
		}
	}


	// ==============================================================================
	public override void InvExecute(MainViewModel wEditor)
	{
		// Undo mirrors Execute, calling SelectShow on the same show and taking the same route.
		var shellWindow = wEditor.NewShellWindow;

		if (shellWindow != null)
		{
			var sdCardView = shellWindow?.ActiveView as SDCardView;

			if (sdCardView != null)
				sdCardView.ViewModel.SelectShow(((IReadOnlyList<ScenePreview>)wEditor.WEShows.Shows)[_ShowIndex]);
		}
		else
		{
			SDCardWindow sdCardWindow = wEditor.LastOpenedWindow as SDCardWindow;

			WEShows weShows = wEditor.WEShows;
			sdCardWindow.SDCardWindowModel.SelectShow(((IReadOnlyList<ScenePreview>)weShows.Shows)[_ShowIndex]);
		}
	}

	public override void ExecuteCore(MainViewModel wEditor)
	{
		if (wEditor.MainOpenedWindow is not null)
			wEditor.MainOpenedWindow.UpdateControls();

		var mainWindow = wEditor.NewMainWindow;

		if (mainWindow is not null)
		{
			// PreviewTime is set from RenderingContext.guv().mwh() only when a new-design main
			// window exists. The legacy main window only updates its controls.
			mainWindow.MainWindowModel.PreviewTime = wEditor.RenderingContext.guv().mwh();
		}
	}

	public override bool CompareProperty(CommandBase2 checkedObj)
	{
		CommandBase2 rhs = checkedObj;
		// The show index is not compared, so unselect commands for different shows compare equal.
		return
			rhs.TypeName == this.TypeName;
	}
	// ==============================================================================
	#endregion
}
