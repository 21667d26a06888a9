/*
 * Undoable edit that inserts one DMX output into the selected mapping's DMX list and removes it
 * again on undo. Both directions recompute the mapping's maximum sizes and then refresh whichever
 * mapping view is showing.
 */
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

/// <summary>
/// macroaction of inserting DMX-item
/// </summary>
public sealed partial class InsertDmxItemAction : IEditCommand
{
	public override string TypeName => "InsertDMXItem";
	public override ActionKind ActionType => ActionKind.Edit;
	private DmxOutput _newItem = null;

	public InsertDmxItemAction()
	{
	}

	public InsertDmxItemAction( DmxOutput newItem )
	{
		// Copy and Clone pass this same DmxOutput reference on, so each clone inserts and removes
		// one shared item.
		_newItem = newItem;
	}

	public override void Clear()
	{
		_newItem = null;
	}

	public override void Copy( IEditCommand otherM )
	{
		Clear();
		InsertDmxItemAction ma = (InsertDmxItemAction)otherM;
		_newItem = ma._newItem;
	}

	public override IEditCommand Clone()
	{
		InsertDmxItemAction ma = new InsertDmxItemAction();
		ma.Copy( this );
		return ma;
	}

	public override void Execute( ActionContext d )
	{
		DmxMapping dmxMapping = d.SelectedMapping.DMX;

		// Insertion keeps the list sorted, and UpdateMaxSizes runs after the change so the sizes
		// include the new item.
		dmxMapping.InsertItemSorted( _newItem );
		dmxMapping.UpdateMaxSizes();

		// mapping changed!
		{
			ShellWindow nsw = d.NewShellWindow;
			// An active MappingView in the new shell is refreshed and the method returns.
			// Otherwise LastOpenedWindow is cast to MappingWindow, and that cast throws if the
			// window is another type.
			if (nsw != null) {
				if (nsw.ActiveView is MappingView mappingView) {
					mappingView.Refresh();
					return;
				}
			}
			var lastOpenedWindow = d.LastOpenedWindow;
			var mappingWindow = (LSS.GUI.Mapping.MappingWindow)lastOpenedWindow;
			mappingWindow.MappingDockWindow.UC.UpdateControls();
		}
	}

	public override void InvExecute( ActionContext d )
	{
		DmxMapping dmxMapping = d.SelectedMapping.DMX;

		dmxMapping.RemoveItem( _newItem );
		dmxMapping.UpdateMaxSizes();
		
		// mapping changed!
		{
			ShellWindow nsw = d.NewShellWindow;
			if (nsw != null) {
				if (nsw.ActiveView is MappingView mappingView) {
					mappingView.Refresh();
					return;
				}
			}
			var lastOpenedWindow = d.LastOpenedWindow;
			var mappingWindow = (LSS.GUI.Mapping.MappingWindow)lastOpenedWindow;
			mappingWindow.MappingDockWindow.UC.UpdateControls();
		}
	}
}
