global using SelectSdCardFileAction = RefreshItemCommand;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.SDCards;
using System.Collections.Generic;

/// <summary>
/// Select SD card file
/// </summary>
public sealed class RefreshItemCommand : IEditCommand
{
	List<int> indexes = new List<int>();

	/// <summary>
	/// Only this constructor turns off IncludeInStatistics; the index constructors leave the base
	/// default. Clone goes through this one.
	/// </summary>
	public RefreshItemCommand()
	{
        IncludeInStatistics = false;
    }

    public RefreshItemCommand(int index)
	{
		indexes.Add(index);
	}

	public RefreshItemCommand(List<int> indexes)
	{
		foreach (int i in indexes)
			this.indexes.Add(i);
	}

	public override string TypeName
	{
		get { return "SelectSDCardFile"; }
	}

	public override string DisplayName
	{
		get { return "Select SD card file"; }
	}

	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.Edit;
		}
	}

	/// <summary>
	/// Set to non-selected all properties
	/// </summary>
	public override void Clear()
	{
		base.Clear();

		indexes.Clear();
	}

	/// <summary>
	/// Copy properties from source
	/// </summary>
	public override void Copy(IEditCommand a)
	{
		base.Copy(a);
		// The list is cleared first so a copy replaces the indexes instead of appending. A source
		// of another type leaves the list empty.
		indexes.Clear();
		RefreshItemCommand source = a as RefreshItemCommand;
		if (source != null)
			foreach (int i in source.indexes)
				indexes.Add(i);
	}

	/// <summary>
	/// Create clone
	/// </summary>
	public override IEditCommand Clone()
	{
		RefreshItemCommand a = new RefreshItemCommand();
		a.Copy(this);
		return a;
	}

	/// <summary>
	/// Generate action description
	/// </summary>
	/// <remarks>Should be fast so it can be used all over the program like in action list</remarks>
	public override string GenerateDescription(ActionContext actionData)
	{
		SdCard sel = actionData.WESDCards.FirstCard;
        var ret = "Select files";
        // A title is shown only for exactly one index, which must be valid in the first card's
        // Files. No indexes or several give the generic text.
        if (indexes.Count == 1)
        {
            int index = indexes[0];
            var title = sel.Files[index].Title;
            
            ret = "Select " + title;
		}
		return ret;
	}

	/// <summary>
	/// Execute action (ignores ts)
	/// </summary>
	public override void Execute(ActionContext actionData)
	{
        ShellWindow sw = actionData.NewShellWindow;
        if (sw != null)
        {
            SDCardView sdw = sw.ActiveView as SDCardView;
            if (sdw != null)
            {
                sdw.ViewModel?.SelectFiles(indexes);
            }

        }
        else
        {
            SDCardWindow sdw = actionData.LastOpenedWindow as SDCardWindow;
            sdw.SDCardWindowModel.SelectFiles(indexes);
        }
    }

	/// <summary>
	/// Inverse execute action
	/// </summary>
	public override void InvExecute(ActionContext actionData)
	{
		// Undo unselects the same indexes. It does not restore whatever selection existed before.
		ShellWindow sw = actionData.NewShellWindow;
		if (sw != null)
		{
			SDCardView sdw = sw.ActiveView as SDCardView;
			if (sdw != null)
			{
                sdw.ViewModel?.UnselectFiles(indexes);
			}

		}
		else
		{
			SDCardWindow sdw = actionData.LastOpenedWindow as SDCardWindow;
			sdw.SDCardWindowModel.UnselectFiles(indexes);
		}
	}

	/// <summary>
	/// Compare class properties with another object but ignoring TS property
	/// </summary>
	public override bool CompareProperty(IEditCommand a)
	{
		// Any two commands of this type compare equal whatever their indexes.
		return
			a.TypeName == TypeName
			;
	}
}
