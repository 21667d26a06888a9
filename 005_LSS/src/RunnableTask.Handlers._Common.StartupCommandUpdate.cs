using LSS;
using LSS.GUI;
using LSS.GUI.Tools;
using FenbeRa.Xml;
using System;
using System.Xml;

public sealed class StartupCommandUpdate : IEditCommand
{
	private int mIndex = -1;

	private StartupCommandModel mCurrentValue;

	public StartupCommandUpdate()
	{
	}

	public StartupCommandUpdate(int aIndex, StartupCommandModel aCurrentValue)
	{
		mIndex = aIndex;
		mCurrentValue = aCurrentValue;
	}

	public override string TypeName => "ChangeStartupCommand";

	public override ActionKind ActionType => ActionKind.Edit;

	public override void Clear()
	{
		mIndex = -1;
		mCurrentValue = null;
	}

	public override void Copy(IEditCommand action)
	{
		Clear();
		StartupCommandUpdate startupCommandUpdate = (StartupCommandUpdate)action;
		mIndex = startupCommandUpdate.mIndex;
		// A deep clone keeps copies from sharing one StartupCommandModel.
		mCurrentValue = (startupCommandUpdate.mCurrentValue != null) ? startupCommandUpdate.mCurrentValue.Clone() : null;
	}

	public override IEditCommand Clone()
	{
		StartupCommandUpdate startupCommandUpdate = new StartupCommandUpdate();
		startupCommandUpdate.Copy(this);
		return startupCommandUpdate;
	}

	public override void Execute(ActionContext aAppManager)
	{
		// mIndex must be a valid command index; the default -1 would throw.
		aAppManager.WEStartupCommands.Commands[mIndex].CopyFrom(mCurrentValue);
		LSSWindow lSSWindow = aAppManager.FindOpenedWindowByType(typeof(LSS.GUI.Controls.ControlsWindow));
		if (lSSWindow != null)
		{
			lSSWindow.UpdateControls();
		}
		// Dock widgets are refreshed only when the main view is hosted in a ShellWindow.
		if (aAppManager.NewMainWindow is LSS.GUI.NewDesign.MainWindow.MainView mainView && mainView.OwnerWindow is LSS.GUI.NewDesign.Shell.ShellWindow shellWindow)
		{
			shellWindow.ActiveView?.RefreshAllDockWidgets();
		}
	}
}
