/*
 * Undoable command that unselects one SD card file by index and reselects it on undo. It acts on
 * the new shell's SDCardView when that window exists, or else on an open legacy SDCardWindow.
 * ExecuteCore refreshes the main window controls and the preview time.
 */
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.SDCards;


public sealed class UnselectSdCardAction : CommandBase2
{
    /// <summary>
    /// Index of the file in the card's file list; it is -1 until set by the constructor or Copy,
    /// and again after Clear.
    /// </summary>
    int file = -1;

    public UnselectSdCardAction() {
        this.IncludeInStatistics = false;
    }

    public UnselectSdCardAction(int file)
    {
        this.IncludeInStatistics = false;
        this.file = file;
    }
    
	public override string TypeName { get { return "UnselectSDCardFile"; } }
	public override string DisplayName { get { return "Unselect SD card"; } }
    public override ActionKind ActionType { get { return ActionKind.Select; } }

    public override void Clear()
	{
		base.Clear();

        file = -1;
    }

	/// <summary>
	/// The action must be an UnselectSdCardAction, since its file index is read through the cast.
	/// </summary>
	public override void Copy( CommandBase2 action )
	{
        UnselectSdCardAction c = action as UnselectSdCardAction;

        base.Copy(action);

        this.file = c.file;
    }

	public override CommandBase2 Clone( ) 
	{
		var action = new UnselectSdCardAction( );
		action.Copy( this );
		return action;
	}

	/// <summary>
	/// The title comes from the first card only, so file must index an entry of its Files.
	/// </summary>
	public override string GenerateDescription(MainViewModel win)
	{
        ExportSettings card = win.WESDCards.FirstCard;
        return card.Files[file].Title;
	}

	public override void Execute(MainViewModel win)
	{
		// With the new shell open, nothing happens unless its active view is an SDCardView, and
		// the legacy window is not tried.
		if( win.NewShellWindow != null)
        {
            SDCardView view = win.NewShellWindow?.ActiveView as SDCardView;
            if (view != null)
                view.ViewModel.UnselectFile(file);
        }
		else if( win.LastOpenedWindow is SDCardWindow )
        {
            SDCardWindow window = (SDCardWindow)win.LastOpenedWindow;
            window.SDCardWindowModel.UnselectFile(file);
        }
    }

	public override void InvExecute( MainViewModel win )
	{
        if (win.NewShellWindow != null)
        {
            SDCardView view = win.NewShellWindow?.ActiveView as SDCardView;
            if (view != null)
                view.ViewModel.SelectFile(file);
        }
        else if (win.LastOpenedWindow is SDCardWindow)
        {
            SDCardWindow window = (SDCardWindow)win.LastOpenedWindow;
            window.SDCardWindowModel.SelectFile(file);
        }
    }

    public override void ExecuteCore(MainViewModel win)
	{
		if( win.MainOpenedWindow != null)
			win.MainOpenedWindow.UpdateControls();
        if (win.NewMainWindow != null)
            win.NewMainWindow.MainWindowModel.PreviewTime = win.RenderingContext.GetMasterCamera().GetPassedTime();
    }

	/// <summary>
	/// Any two actions of this type compare equal, whatever their file index.
	/// </summary>
	public override bool CompareProperty(CommandBase2 action)
	{
        return this.TypeName == action.TypeName;
	}
}
