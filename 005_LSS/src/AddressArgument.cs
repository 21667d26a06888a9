/*
 * Implements an undoable selection of Ethernet mapping outputs. `_indexes` holds the selection to
 * apply, and `_origIndexes` holds the selection captured by `RememberOrigValue` or taken from
 * another command by `CopyOrigValue`. `Execute` applies `_indexes` and `InvExecute` applies
 * `_origIndexes`, both through `SetSelectedMeOutputs`. Each then refreshes either the active
 * new-design `MappingView` or, when the shell window has no such view, the controls of the older
 * `MappingWindow`. `RememberOrigValue` has to run before `InvExecute`, or undo applies an empty
 * selection.
 */
using System.Collections.Generic;
using LSS.GUI.NewDesign.Mapping;

public sealed class AddressArgument : IEditCommand
{
	private readonly List<int> _indexes = new List<int>();
	private readonly List<int> _origIndexes = new List<int>();


	public AddressArgument()
	{
	}

	public AddressArgument(int distributorIndex)
	{
		// -1 stands for "no output", so it leaves the list empty and the command then clears the
		// selection.
		if(distributorIndex != -1)
			_indexes.Add(distributorIndex);
	}

	public AddressArgument(IList<int> indexes)
	{
		foreach(int index in indexes)
			_indexes.Add(index);
	}

	public override string TypeName => "SelectDistributor";
	public override ActionKind ActionType => ActionKind.Select;

	public override string GenerateDescription(ActionContext mCapsule)
	{
		if (_indexes.Count == 0)
			return "Unselect outputs";
		if (_indexes.Count == 1)
		{
			// Only the single-index case looks up an output, so that index must be valid for
			// `eth.Outputs` or the indexer fails.
			EthernetMapping eth = mCapsule.SelectedMapping.Ethernet;
			int oIndex = _indexes[0];
			EthernetOutput2 output = eth.Outputs[oIndex];
			return $"Select output {output.Title}";
		}
		else
		{
			return $"Unselect outputs";
		}
	}

	public override void Clear()
	{
		_indexes.Clear();
		_origIndexes.Clear();
	}

	public override void Copy(IEditCommand aRhs)
	{
		Clear();
		AddressArgument rhs = (AddressArgument)aRhs;
		foreach (int index in rhs._indexes)
			_indexes.Add(index);
		foreach (int index in rhs._origIndexes)
			_origIndexes.Add(index);
	}

	public override IEditCommand Clone()
	{
		DeviceRemoveCommand newAction = new DeviceRemoveCommand();
		newAction.Copy(this);
		return newAction;
	}

	public override void Execute(ActionContext mCapsule)
	{
		var shellWin = mCapsule.NewShellWindow;
		if (shellWin != null)
		{
			if (shellWin.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView view)
			{
				mCapsule.SetSelectedMeOutputs(_indexes);
				view.Refresh();
				return;
			}
		}
		
		mCapsule.SetSelectedMeOutputs(_indexes);
        // If no `MappingView` is active, `LastOpenedWindow` must be a `MappingWindow`, otherwise
        // this cast throws `InvalidCastException`.
        LSS.GUI.LSSWindow window = mCapsule.LastOpenedWindow;
        LSS.GUI.Mapping.MappingWindow mappingWindow = (LSS.GUI.Mapping.MappingWindow)window;
        mappingWindow.MappingDockWindow.UC.UpdateControls();
	}

	public override void InvExecute(ActionContext mCapsule)
	{
		var shellWin = mCapsule.NewShellWindow;
		if (shellWin != null)
		{
			if (shellWin.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView view)
			{
				mCapsule.SetSelectedMeOutputs(_origIndexes);
				view.Refresh();
				return;
			}
		}
		
        mCapsule.SetSelectedMeOutputs(_origIndexes);
        LSS.GUI.LSSWindow window = mCapsule.LastOpenedWindow;
        LSS.GUI.Mapping.MappingWindow mappingWindow = (LSS.GUI.Mapping.MappingWindow)window;
        mappingWindow.MappingDockWindow.UC.UpdateControls();
	}

	public override bool CompareProperty(IEditCommand aRhs)
	{
		// Matches any command with the same type name, whatever indexes either one holds.
		return aRhs.TypeName == TypeName;
	}

	public override void RememberOrigValue(ActionContext mCapsule)
	{
		_origIndexes.Clear();
		// Snapshots the current selection into `_origIndexes`, so undo restores what was selected
		// before `Execute` ran.
		foreach(int index in (IEnumerable<int>)mCapsule.SelMEOutputIndexes)
			_origIndexes.Add(index);
	}

	public override bool CopyOrigValue(IEditCommand aRhs)
	{
		// Takes only the other command's original selection and keeps this command's own target
		// `_indexes`; the cast throws if `aRhs` is another command type.
		var rhs = (AddressArgument)aRhs;

		_origIndexes.Clear();
		foreach (int index in rhs._origIndexes)
			_origIndexes.Add(index);

		return true;
	}
}
