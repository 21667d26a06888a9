/*
 * Records a change of the selected ME output strip address as an undoable select command.
 * RememberOrigValue captures the current address from the MainViewModel, Execute writes the new
 * address, and InvExecute writes the captured one back. Each then refreshes whichever mapping view
 * is showing. The global alias gives the class a second project-wide name.
 */
global using DeviceRemoveCommand = SelectMEOutputStripAction;
using LSS.GUI;
using FenbeRa;


public sealed class SelectMEOutputStripAction:CommandBase2
{
	#region Private Data
	private GridCell m_newValue=GridCell.CreateEmpty();
	/// <summary>
	/// Stays empty until RememberOrigValue or CopyOrigValue fills it, so an undo before either call
	/// writes an empty cell.
	/// </summary>
	private GridCell m_oldValue=GridCell.CreateEmpty();
	#endregion
	#region Constructors
	public SelectMEOutputStripAction():base()
	{
	}
	public SelectMEOutputStripAction(GridCell val):base()
	{
		m_newValue=val;
	}
	#endregion
	#region Public Properties
	public override string TypeName
	{
		get { return "SelectMEObject"; }
	}
	public override ActionKind ActionType
	{
		get { return ActionKind.Select; }
	}
	#endregion
	#region Public Methods
	public override void Clear()
	{
		m_newValue.Reset();
		m_oldValue.Reset();
	}
	
	public override void Copy(CommandBase2 actToCopy)
	{
		Clear();
		SelectMEOutputStripAction o=(SelectMEOutputStripAction)actToCopy;
		m_newValue=o.m_newValue;
		m_oldValue=o.m_oldValue;
	}
	public override CommandBase2 Clone()
	{
		SelectMEOutputStripAction act=new SelectMEOutputStripAction();
		act.Copy(this);
		return act;
	}
	
	public override void Execute(MainViewModel context)
	{
		var nmw = context.NewShellWindow;
		// The new-design mapping view takes precedence: when it is active, only it is refreshed
		// and the legacy window is skipped.
		if (nmw is not null && nmw.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mv)
		{
			context.SelMEOutputStripAddr=m_newValue;
			mv.Refresh();
			return;
		}
		context.SelMEOutputStripAddr=m_newValue;
		
		// The fallback path requires LastOpenedWindow to be a legacy MappingWindow, because any
		// other window type makes this cast throw.
		var mw=(LSS.GUI.Mapping.MappingWindow)context.LastOpenedWindow;
		mw.MappingDockWindow.UC.UpdateControls();
	}
    public override void InvExecute(MainViewModel context)
    {
        var nmw = context.NewShellWindow;
        if (nmw is not null && nmw.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mv)
        {
	        context.SelMEOutputStripAddr=m_oldValue;
	        mv.Refresh();
	        return;
        }

        context.SelMEOutputStripAddr=m_oldValue;
        
		var mw=(LSS.GUI.Mapping.MappingWindow)context.LastOpenedWindow;
		mw.MappingDockWindow.UC.UpdateControls();
     }
    public override bool CompareProperty(CommandBase2 act)
	{
		var sa=act;
		// Matching is by TypeName string, which is constant here, so any two instances of this
		// class match.
		return sa.TypeName==TypeName;
	}
	public override void RememberOrigValue(MainViewModel context)
	{
		m_oldValue=context.SelMEOutputStripAddr;
	}
	public override bool CopyOrigValue(CommandBase2 actToCopy)
	{
		SelectMEOutputStripAction o=(SelectMEOutputStripAction)actToCopy;
		m_oldValue=o.m_oldValue;
		return true;
	}
	#endregion
}
